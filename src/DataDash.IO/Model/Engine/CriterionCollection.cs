using System;
using System.Collections;

namespace DataDash.IO.Model.Engine
{
    /// <summary>
    ///     Represents a strongly typed list of Criterion that can be accessed by index.
    /// </summary>
    [Serializable]
    public class CriterionCollection : CollectionBase
    {
        /// <summary>
        ///     Gets or sets the element at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the element to get or set.</param>
        /// <returns>The element at the specified index.</returns>
        public virtual Criterion this[int index]
        {
            // The cast throws if a non-Criterion object reached the underlying list.
            get => (Criterion)List[index];
            set => List[index] = value;
        }

        /// <summary>
        /// Returns the index at which the item was stored.
        /// </summary>
        public virtual int Add(Criterion value)
        {
            return List.Add(value);
        }

        /// <summary>
        /// CollectionBase throws ArgumentException when the item is not in the list. Matching uses
        /// Criterion's Equals.
        /// </summary>
        public void Remove(Criterion item)
        {
            List.Remove(item);
        }

        public bool Contains(Criterion item)
        {
            return List.Contains(item);
        }
    }
}
