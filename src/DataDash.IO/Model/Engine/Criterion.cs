/*
 * Holds one filter condition: a field configuration, a comparison type and up to two operands,
 * with no evaluation of its own. It is marked Serializable, so field-based serializers write its
 * four private fields.
 */
using System;

namespace DataDash.IO.Model.Engine
{
    [Serializable]
    public class Criterion
    {
        private FieldConfiguration _fFieldConfiguration;
        private CompareType ctRelation;
        private object oOperand;
        private object oOperand2;

        /// <summary>
        /// Assigns through the public properties; the operands are untyped objects, so nothing here
        /// checks them against the field's DataType or the chosen operator.
        /// </summary>
        public Criterion(FieldConfiguration newFieldConfiguration, CompareType newOperator, object newOperand, object newOperand2)
        {
            Operator = newOperator;
            FieldConfiguration = newFieldConfiguration;
            Operand = newOperand;
            Operand2 = newOperand2;
        }

        public FieldConfiguration FieldConfiguration
        {
            get { return _fFieldConfiguration; }
            set { _fFieldConfiguration = value; }
        }

        public CompareType Operator
        {
            get { return ctRelation; }
            set { ctRelation = value; }
        }

        public object Operand
        {
            get { return oOperand; }
            set { oOperand = value; }
        }

        public object Operand2
        {
            get { return oOperand2; }
            set { oOperand2 = value; }
        }

        /// <summary>
        /// Nested, so outside code names it Criterion.CompareType; members take implicit values 0
        /// to 8 in declared order.
        /// </summary>
        public enum CompareType
        {
            Equal,
            NotEqual,
            Contains,
            Between,
            GreaterThan,
            LessThan,
            StartsWith,
            EndsWith,
            In
        }
    }
}
