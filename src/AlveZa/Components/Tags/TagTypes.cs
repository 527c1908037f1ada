/*
 * Models tags as named, typed values grouped for polling. A Tag coerces each value assigned to it
 * toward the CLR type of its Tag_Type and raises one static ValueChanged event when the stored
 * value changes. A TagCollection is an ordered, name-keyed store of tags. Each TagGroup owns one
 * TagCollection plus its source and poll settings, and a TagGroupCollection holds the groups,
 * looked up by index or by name. Data enters through DataRow or argument constructors; the two
 * collections each guard some operations with their own private lock, while Tag itself takes no
 * lock.
 */
using Microsoft.VisualBasic;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;

namespace AlveZa.Components.Tags
{
    /// <summary>
    /// Keyed by tag name and kept in insertion order, so the int indexer returns tags in the order
    /// they were added.
    /// </summary>
    [Serializable()]
    public class TagCollection : OrderedDictionary
    {
        #region Constructors
        public TagCollection() : base()
        {
            
        }

        /// <summary>
        /// OrderedDictionary implements ISerializable, so deserialization calls this constructor
        /// and the base restores the entries.
        /// </summary>
        public TagCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        {

        }

        #endregion

        #region Operators

        /// <summary>
        /// Only Add(Tag) and Get take this lock; base members called directly, such as Remove or
        /// enumeration, do not.
        /// </summary>
        private object ObjSyncLock = new object();
        /// <summary>
        /// Overloads the base Add so that callers passing a Tag are keyed by its Name. A duplicate name
        /// is silently ignored and the first tag is kept, not replaced.
        /// </summary>
        public virtual void Add(Tag value)
        {
            // The lock spans both the existence check and the insert, so two threads adding the
            // same name cannot both pass the check.
            lock (ObjSyncLock)
            {
                if (this.Contains(value.Name))
                {
                }
                else
                {
                    // With two arguments this resolves to OrderedDictionary.Add(object, object),
                    // not back to this overload.
                    this.Add(value.Name, value);
                }
            }
        }

        /// <summary>
        /// Goes through Get, so a leading "TAG::" is stripped and an unknown name yields null.
        /// </summary>
        public virtual Tag this[string str]
        {
            get
            {
                return this.Get(str);
            }
        }

        /// <summary>
        /// Hides the base int indexer to return a typed Tag; an entry that is not a Tag comes back
        /// as null, and an out-of-range index throws from the base.
        /// </summary>
        public virtual new Tag this[int idx]
        {
            get
            {
                return base[idx] as Tag;
            }
        }
        #endregion

        #region Additional Functions

        public Tag Get(string name)
        {
            //Strip away TAG:: if it's included... 
            if (name.StartsWith("TAG::", StringComparison.OrdinalIgnoreCase))
            {
                // Start 1, count 1 and CompareMethod.Text remove only the first prefix, matched
                // case-insensitively: "tag::SPEED" becomes "SPEED".
                name = Strings.Replace(name, "TAG::", "", 1, 1, CompareMethod.Text);
            }
            lock (ObjSyncLock)
            {
                if (name != null)
                {
                    // Key lookup uses the dictionary's default string equality, so it is
                    // case-sensitive even though the prefix strip above is not: "speed" does not
                    // find "SPEED".
                    if (this.Contains(name))
                    {
                        return base[name] as Tag;
                    }
                }
            }
            return null;
        }

        #endregion
    }

    [Serializable()]
    public class Tag
    {

        /// <summary>
        /// DataRow-built tags cast the stored TagType number to this enum, so members map by
        /// position (Raw is 0, Bool is 1, and so on); reordering them changes the meaning of stored
        /// rows.
        /// </summary>
        public enum Tag_Type
        {
            Raw,
            Bool,
            SInt,
            Int,
            DInt,
            LInt,
            Real,
            STR,
            Lookup,
            BitPos,
            Composite,
            SubString,
            Special,
        }

        #region Instance Variables

        /// <summary>
        /// Null means no value has been stored yet; the Value getter then substitutes the type's
        /// default.
        /// </summary>
        object oValue = null;
        public object InitialValue { get; set; } = null;
        string sName;
        string sAlias = "N/A";
        string sSource;
        string sGroupName;
        Tag_Type tTagType = Tag_Type.Raw;
        /// <summary>
        /// TagUtils passes the bit number here for BitPos tags and the structure member index for
        /// dotted Logix names.
        /// </summary>
        int iBitPosition;

        /// <summary>
        /// Milliseconds since the Unix epoch of the last assignment; not serialized, so it reads 0
        /// after deserialization.
        /// </summary>
        [NonSerialized()]
        public long LastUpdateTime = 0;

        #endregion

        #region Converter

        /// <summary>
        /// BitPos has no case here and falls through to object, which routes its assignments into
        /// the second branch of the Value setter.
        /// </summary>
        public static Type GetSystemTypeFromTagType(Tag_Type tt)
        {
            switch (tt)
            {
                case Tag_Type.Raw:
                    return typeof(object);
                case Tag_Type.Special:
                    return typeof(object);
                case Tag_Type.Bool:
                    return typeof(Boolean);
                case Tag_Type.SInt:
                    return typeof(System.SByte);
                case Tag_Type.Int:
                    return typeof(System.Int16);
                case Tag_Type.DInt:
                    return typeof(System.Int32);
                case Tag_Type.LInt:
                    return typeof(System.Int64);
                case Tag_Type.Real:
                    return typeof(float);
                case Tag_Type.STR:
                    return typeof(System.String);
                case Tag_Type.Lookup:
                    return typeof(System.String);
                case Tag_Type.SubString:
                    return typeof(System.String);
                case Tag_Type.Composite:
                    return typeof(System.String);
            }
            return typeof(object);
        }
        #endregion

        #region Constructors

        /// <summary>
        /// The direct casts need Name, GroupName and Source as strings and BitPos as an int; a
        /// DBNull in any of them throws InvalidCastException.
        /// </summary>
        public Tag(DataRow dr)
        {
            //Build a tag from a row in the database.
            if (dr == null) { throw new NoNullAllowedException("Null DataRow is not allowed for a Tag!"); }
            this.sName = (string)dr["Name"];
            this.sGroupName = (string)dr["GroupName"];
            this.sSource = (string)dr["Source"];
            this.tTagType = (Tag_Type)dr["TagType"];
            this.iBitPosition = (int)dr["BitPos"];

            if (dr["Alias"] != DBNull.Value)
            {
                sAlias = (string)dr["Alias"];
            }

            // Assigning through Value applies the type conversion, stamps LastUpdateTime and,
            // since the old value is null, raises ValueChanged during construction.
            if (dr["InitialValue"] != DBNull.Value)
            {
                InitialValue = dr["InitialValue"];
                Value = InitialValue;
            }
        }

        /// <summary>
        /// Unlike the DataRow path, alias is always overwritten here, so passing "" replaces the
        /// "N/A" default.
        /// </summary>
        public Tag(string name, string groupname, string sourcename, Tag_Type type, int bitpos, string alias, Object initialValue = null)
        {
            this.sName = name;
            this.sGroupName = groupname;
            this.sSource = sourcename;
            this.tTagType = type;
            this.iBitPosition = bitpos;
            this.sAlias = alias;

            // A null initialValue leaves the tag unset, so Value reads the type default.
            if (initialValue != null)
            {
                InitialValue = initialValue;
                Value = InitialValue;
            }
        }

        
        
        #endregion



        #region Calculated Properties

        /// <summary>
        /// 
        /// Name for the Tag.  Example:  "SPEED"
        /// </summary>
        public string Alias
        {
            get
            {
                return sAlias;
            }
            set
            {
                sAlias = value;
            }
        }

        public string Name
        {
            get
            {
                return sName;
            }
            set
            {
                sName = value;
            }
        }

        public string GroupName
        {
            get
            {
                return sGroupName;
            }
            set
            {
                sGroupName = value;
            }
        }

        /// <summary>
        /// This is the format TagList.Tag(string) parses: group "CONVERSION" and name "N7_0" give
        /// "TAGGROUP::CONVERSION::TAG::N7_0".
        /// </summary>
        public string FullName
        {
            get
            {
                return "TAGGROUP::" + this.GroupName + "::TAG::" + this.Name;
            }
        }

        public string Source
        {
            get
            {
                return sSource;
            }
            set
            {
                sSource = value;
            }
        }
        #endregion

        #region Others Friend Variables
        #region GenericAssignment

        private T ConvertValue<T>(object value)
        {
            // Convert.ChangeType uses the current culture and throws on unparsable or out-of-range
            // input; the setter's last branch turns such failures into InvalidCastException.
            return (T)System.Convert.ChangeType(value, typeof(T));
        }

        /// <summary>
        /// Static, so one subscriber list serves every tag; handlers tell tags apart by the sender
        /// or TagEventArgs.Tag.
        /// </summary>
        public static event EventHandler ValueChanged;

        #endregion

        public object Value
        {
            get
            {
                object oldValue = oValue;
                if (oldValue != null)
                {
                    return oldValue;
                }
                else
                {
                    // An unset Real tag reads -999.9f; an unset Raw, BitPos or Lookup tag reads
                    // null, since GetDefaultValue has no case for them.
                    return Tag.GetDefaultValue(this.Type);
                }
            }
            set
            {
                object oldValue = oValue;

                System.Type systemType = GetSystemTypeFromTagType(Type);

                // Stamped before any branch, so a null assignment or a failed conversion still
                // updates the time.
                LastUpdateTime = (long)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
                // A null assignment leaves the stored value unchanged and raises no event.
                if (value == null)
                {

                }
                else if (value.GetType() == systemType)
                {
                    //If they give something that exactly matches the tag type.. then store that..
                    oValue = value;
                    // Boxed Equals compares type as well as value, so a stored short 5 and a new
                    // int 5 count as different.
                    if (!oValue.Equals(oldValue))
                    {
                        //Fire a value changed..
                        ValueChanged?.Invoke(this, new TagEventArgs(this, oldValue));
                    }
                }
                else if (systemType.IsInstanceOfType(value))
                {
                    // The mapped types other than object are sealed value types or String, so
                    // IsInstanceOfType only matches them when the first branch already did; in
                    // practice this branch handles Raw, Special and BitPos, whose system type is
                    // object.
                    switch (Type)
                    {
                        case Tag_Type.Bool:
                            oValue = ConvertValue<Boolean>(value);
                            break;
                        case Tag_Type.BitPos:
                            // A BitPos tag given 1 or "True" stores true; a value
                            // Convert.ChangeType cannot turn into Boolean throws directly here,
                            // not the wrapped InvalidCastException.
                            oValue = ConvertValue<Boolean>(value);
                            break;
                        case Tag_Type.SInt:
                            oValue = ConvertValue<System.Byte>(value);
                            break;
                        case Tag_Type.Int:
                            oValue = ConvertValue<System.Int16>(value); // Int16
                            break;
                        case Tag_Type.DInt:
                            oValue = ConvertValue<System.Int32>(value); // Int32
                            break;
                        case Tag_Type.LInt:
                            oValue = ConvertValue<System.Int64>(value);
                            break;
                        case Tag_Type.Real:
                            oValue = ConvertValue<System.Single>(value);
                            break;
                        case Tag_Type.STR:
                        case Tag_Type.Lookup:
                        case Tag_Type.Composite:
                        case Tag_Type.SubString:
                            oValue = ConvertValue<System.String>(value);
                            break;
                        case Tag_Type.Raw:
                        case Tag_Type.Special:
                            oValue = value;
                            break;
                        default:
                            throw new NotSupportedException("There's no use-case for '" + this.Type.ToString() + "' setup in the tag class yet.");

                    }
                    if (!oValue.Equals(oldValue))
                    {
                        //Fire a value changed..
                        ValueChanged?.Invoke(this, new TagEventArgs(this, oldValue));
                    }
                }
                //Inconsistent Value storage..  Try to do the actual conversion.. and have it throw InvalidCastException if it can't be done...
                else
                {
                    //Assume you're getting something that's close, like a single passed an int.. 
                    try
                    {
                        // Reached when the value's type differs from the mapped type, for example
                        // a Real tag given int 5 stores 5f.
                        switch (Type)
                        {
                            case Tag_Type.Bool:
                                // Numeric strings count too. Only a value that converts to exactly
                                // 1 gives true: 2 gives false, and 0.6 rounds to 1 and gives true.
                                if (Information.IsNumeric(value))
                                {
                                    oValue = Convert.ToInt16(value) == 1;
                                }
                                else
                                {
                                    oValue = ConvertValue<Boolean>(value);
                                }
                                break;
                            case Tag_Type.SInt:
                                oValue = ConvertValue<System.SByte>(value);
                                break;
                            case Tag_Type.Int:
                                oValue = ConvertValue<System.Int16>(value); // Int16
                                break;
                            case Tag_Type.DInt:
                                oValue = ConvertValue<System.Int32>(value); // Int32
                                break;
                            case Tag_Type.LInt:
                                oValue = ConvertValue<System.Int64>(value);
                                break;
                            case Tag_Type.Real:
                                oValue = ConvertValue<System.Single>(value);
                                break;
                            case Tag_Type.STR:
                            case Tag_Type.Lookup:
                            case Tag_Type.Composite:
                            case Tag_Type.SubString:
                                oValue = ConvertValue<System.String>(value);
                                break;
                            case Tag_Type.Raw:
                            case Tag_Type.Special:
                                oValue = value;
                                break;
                            default:
                                throw new NotSupportedException("There's no use-case for '" + this.Type.ToString() + "' setup in the tag class yet.");

                        }
                        if (!oValue.Equals(oldValue))
                        {
                            //Fire a value changed, if the value's actually changed..
                            ValueChanged?.Invoke(this, new TagEventArgs(this, oldValue));
                        }
                    }
                    catch (Exception)
                    {
                        // Every failure, including NotSupportedException, is rethrown as
                        // InvalidCastException; oValue is assigned only after conversion succeeds,
                        // so the old value survives.
                        throw new InvalidCastException("Value " + value.ToString() + " was not correct type for Tag " + this.Name + "; Expected " + systemType?.ToString() + ".");
                    }
                }
            }
        }

        public Tag_Type Type
        {
            get
            {
                return tTagType;
            }
            set
            {
                tTagType = value;
            }
        }

        public int BitPosition
        {
            get
            {
                return iBitPosition;
            }
            set
            {
                iBitPosition = value;
            }
        }
        #endregion
        #region Type Converters

        /// <summary>
        /// Returns an integer type code per tag type; types without a case, such as Raw or BitPos,
        /// get the fallback code.
        /// </summary>
        public int ToLogixType()
        {
            switch (this.Type)
            {
                case Tag_Type.Bool:
                    return 0;
                case Tag_Type.SInt:
                    return 1;
                case Tag_Type.Int:
                    return 2;
                case Tag_Type.DInt:
                    return 3;
                case Tag_Type.LInt:
                    return 5;
                case Tag_Type.Real:
                    return 4;
                case Tag_Type.STR:
                    return 6;
            }
            return 7;
        }

        /// <summary>
        /// Same mapping idea with its own code table; note the fallback equals the code returned
        /// for Real.
        /// </summary>
        public int ToSiemensS7Type()
        {
            switch (this.Type)
            {
                case Tag_Type.Bool:
                    return 0;
                case Tag_Type.SInt:
                    return 2;
                case Tag_Type.Int:
                    return 3;
                case Tag_Type.DInt:
                    return 5;
                case Tag_Type.LInt:
                    return 8;
                case Tag_Type.Real:
                    return 7;
                case Tag_Type.STR:
                    return 12;
            }
            return 7;
        }

        /// <summary>
        /// Same mapping idea with its own table and a distinct fallback code.
        /// </summary>
        public int ToSLCType()
        {
            switch (this.Type)
            {
                case Tag_Type.Bool:
                    return 0;
                case Tag_Type.SInt:
                    return 7;
                case Tag_Type.Int:
                    return 1;
                case Tag_Type.DInt:
                    return 2;
                case Tag_Type.LInt:
                    return 5;
                case Tag_Type.Real:
                    return 3;
                case Tag_Type.STR:
                    return 4;
            }
            return 17;
        }

        public override string ToString()
        {
            return FullName;
        }

        public string DebugString()
        {

            // Reads Value, so an unset tag shows its type default instead of nothing.
            return "[TAGGROUP::" + this.GroupName + "::TAG::" + this.Name + ",Alias:" + this.sAlias + ",Value:" + this.Value?.ToString() + "]";
        }

        #endregion

        #region Others
        /// <summary>
        /// Fixed negative values for numeric types, false for Bool and "[NULL]" for STR; every
        /// other type returns null.
        /// </summary>
        public static object GetDefaultValue(Tag_Type type)
        {
            object value = null;
            switch (type)
            {
                case Tag_Type.Bool:
                    value = false;
                    break;
                case Tag_Type.SInt:
                    value = SByte.Parse("-99");
                    break;
                case Tag_Type.Int:
                    value = Int16.Parse("-999");
                    break;
                case Tag_Type.DInt:
                    value = Int32.Parse("-999");
                    break;
                case Tag_Type.LInt:
                    value = Int64.Parse("-999");
                    break;
                case Tag_Type.Real:
                    value = float.Parse("-999.9");
                    break;
                case Tag_Type.STR:
                    value = "[NULL]";
                    break;
            }
            return value;
        }

        #endregion

    }

    //Event args to go with it.
    public class TagEventArgs : EventArgs
    {
        public Tag Tag;
        /// <summary>
        /// Holds the raw previously stored value, so it is null on a tag's first assignment rather
        /// than the default the getter reports.
        /// </summary>
        public object Previous;

        public TagEventArgs(Tag tag, object previous) : base()
        {
            Tag = tag;
            Previous = previous;
        }
    }

    /// <summary>
    /// No duplicate-name check: two groups with one name are both kept and the name indexer returns
    /// the earlier. Enumeration through CollectionBase takes no lock.
    /// </summary>
    [Serializable()]
    public class TagGroupCollection : System.Collections.CollectionBase
    {
        private object ObjSyncLock = new object();
        public virtual int Add(TagGroup value)
        {
            lock (ObjSyncLock)
            {
                // Returns the new group's index in the list.
                return  List.Add(value);
            }
        }
        public virtual TagGroup this[int index]
        {
            get
            {
                lock (ObjSyncLock)
                {
                    return (TagGroup)List[index];
                }
            }
            set
            {
                lock (ObjSyncLock)
                {
                    List[index] = value;
                }
            }
        }

        /// <summary>
        /// Works on a snapshot copy, taken under the lock. Returns the first group with that
        /// name, or null if there is none. Group names are compared case-sensitively.
        /// </summary>
        public virtual TagGroup this[string sGroupName]
        {
            get
            {
                TagGroup[] items;
                lock (ObjSyncLock)
                {
                    items = new TagGroup[List.Count];
                    // Copying under the lock lets the name search run outside it while other
                    // threads add groups.
                    List.CopyTo(items, 0);
                }
                return items.FirstOrDefault(taggr => taggr.GroupName == sGroupName);
            }
        }

    }

    [Serializable()]
    public class TagGroup
    {
        public string GroupName { get; set; }
        public string GroupSource { get;set; }
        public long PollFrequency { get; set; } = 150;
        public string DesignatorPrefix { get; set; } = "";

        /// <summary>
        /// Not serialized; after deserialization it holds default(DateTime), which equals the
        /// MinValue it starts with.
        /// </summary>
        [NonSerialized()]
        private DateTime dtLastPollTime = DateTime.MinValue;

        public DateTime LastPollTime
        {
            get
            {
                return dtLastPollTime;
            }
            set
            {
                dtLastPollTime = value;
            }
        }
        /// <summary>
        /// Initialized before any constructor body runs, so the DataRow constructor can add tags
        /// immediately.
        /// </summary>
        public TagCollection Tags { get; set; } = new TagCollection();

        public TagGroup(DataRow dr, DataRow[] drTags)
        {
            this.GroupName = (string)dr["GroupName"];
            this.GroupSource = (string)dr["GroupSource"];
            // The unboxing cast needs the column stored as a 64-bit integer; an Int32 column
            // throws InvalidCastException.
            this.PollFrequency = (Int64)dr["PollFrequency"];

            // Tags are added in drTags order; a repeated name is ignored by TagCollection.Add and
            // keeps the first.
            for (var i = 0; i <= drTags.Length - 1; i++)
            {
                Tags.Add(new Tag(drTags[i]));

                //We have a special case for lookups.. In that we need the tag types to be of a specific type.. 
                if ((Tag.Tag_Type)drTags[i]["TagType"] == Tag.Tag_Type.Lookup)
                {
                    // NewRow gives a detached row with the table's schema that is never added to
                    // the table; its Alias and InitialValue stay at the new row's defaults,
                    // normally DBNull, so the color tags start unset.
                    DataRow forecolor = drTags[i].Table.NewRow();
                    DataRow backcolor = drTags[i].Table.NewRow();
                    // A Lookup tag "STATUS" gets "STATUS_ForegroundColor" and
                    // "STATUS_BackgroundColor", placed right after it in the collection.
                    forecolor["Name"] = drTags[i]["Name"]?.ToString() + "_ForegroundColor";
                    backcolor["Name"] = drTags[i]["Name"]?.ToString() + "_BackgroundColor";
                    forecolor["GroupName"] = drTags[i]["GroupName"];
                    backcolor["GroupName"] = drTags[i]["GroupName"];
                    forecolor["Source"] = "N/A";
                    backcolor["Source"] = "N/A";
                    // Stored as the enum so the cast in the Tag DataRow constructor unboxes it
                    // back.
                    forecolor["TagType"] = Tag.Tag_Type.Raw;
                    backcolor["TagType"] = Tag.Tag_Type.Raw;
                    forecolor["BitPos"] = 0;
                    backcolor["BitPos"] = 0;
                    Tags.Add(new Tag(forecolor));
                    Tags.Add(new Tag(backcolor));
                }
            }

        }

        /// <summary>
        /// Starts with an empty Tags collection; callers add tags afterwards through Tags.Add.
        /// </summary>
        public TagGroup(string sNewGroupName, string sNewGroupSource, long lNewPollFrequency, string sNewDesignatorPrefix)
        {
            this.GroupName = sNewGroupName;
            this.GroupSource = sNewGroupSource;
            this.PollFrequency = lNewPollFrequency;
            this.DesignatorPrefix = sNewDesignatorPrefix;
        }

    }
}
