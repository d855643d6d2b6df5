using System.Numerics;

namespace till.runtime
{
    /// <summary>The condition of an if or of a conditional value.</summary>
    internal abstract class Condition : Expression
    {
        internal abstract bool IsSatisfied();
    }

    /// <summary>
    /// Compares two values: numbers by value, texts by ordinal order, booleans for equality.
    /// With no operator (ALSO) the values are tested for equality.
    /// </summary>
    internal class CompareExpression : Condition
    {
        internal Expression Left;
        internal Expression Right;
        internal Pane Operator;

        internal CompareExpression(Expression left) => Left = left;

        internal override bool IsSatisfied()
        {
            if (!(Left?.ResolveSelf() is Scalar left) || !(Right?.ResolveSelf() is Scalar right)
                || left.IsDefault || right.IsDefault) return false;
            int order;
            if (ScalarFactory.IsIntegral(left) && ScalarFactory.IsIntegral(right))
                order = ScalarFactory.ScalarToBigInt(left).CompareTo(ScalarFactory.ScalarToBigInt(right));
            else if (ScalarFactory.IsNumeric(left) && ScalarFactory.IsNumeric(right))
                order = ScalarFactory.ScalarToDouble(left).CompareTo(ScalarFactory.ScalarToDouble(right));
            else if (ScalarFactory.IsStringScalar(left) && ScalarFactory.IsStringScalar(right))
                order = string.CompareOrdinal(left.StringValue, right.StringValue);
            else if (ScalarFactory.IsBoolScalar(left) && ScalarFactory.IsBoolScalar(right))
                return (Operator == Pane.Equal || Operator == Pane.ALSO) && left.BoolValue == right.BoolValue;
            else return false;

            switch (Operator)
            {
                case Pane.Greater: return order > 0;
                case Pane.GreaterOrEqual: return order >= 0;
                case Pane.LessOrEqual: return order <= 0;
                case Pane.Less: return order < 0;
                default: return order == 0;
            }
        }
    }

    /// <summary>
    /// True for a scalar that is true (text, a number other than zero, true), a list with
    /// elements, or a map.
    /// </summary>
    internal class TruthTest : Condition
    {
        internal Expression Operand;

        internal TruthTest(Expression operand) => Operand = operand;

        internal override bool IsSatisfied()
        {
            switch (Operand?.ResolveSelf())
            {
                case Scalar scalar: return !scalar.IsDefault && ScalarFactory.ScalarIsTrue(scalar);
                case GroupItem list: return list.Children.Count > 0;
                case MapValue map: return !map.IsDefault;
                default: return false;
            }
        }
    }
}
