/*
 * Holds one typed value. ScalarType picks which of five value fields is current, and the others
 * keep whatever they held. Value reads and writes through that choice. The comparison operators
 * order only integral values. ToText quotes strings, and ResolveSelf passes the scalar to
 * Interpreter.EvaluateScalar.
 */
using System.Numerics;

namespace till.runtime
{
    internal class Scalar : Item
    {
        internal Phase ScalarType;
        internal string StringValue;
        internal int IntValue;
        internal BigInteger BigIntValue;
        internal double DoubleValue;
        internal bool BoolValue;
        /// <summary>
        /// Returns null for None or any type outside the five listed.
        /// </summary>
        internal object Value
        {
            get
            {
                switch (ScalarType)
                {
                    case Phase.String:
                        return StringValue;

                    case Phase.Int:
                        return IntValue;

                    case Phase.BigInt:
                        return BigIntValue;

                    case Phase.Double:
                        return DoubleValue;

                    case Phase.Bool:
                        return BoolValue;

                    default:
                        return null;
                }
            }
            // Writes cast or convert by ScalarType, so a value of the wrong type throws. For Int
            // and BigInt, a long below int.MaxValue in size becomes an Int. Any larger long
            // becomes a BigInt. For example, 7L stores Int 7, while 2147483647L becomes a BigInt
            // because the test is strict.
            set
            {
                switch (ScalarType)
                {
                    case Phase.String:
                        StringValue = (string)value;
                        break;

                    case Phase.Int:
                        {
                            if (value.GetType() == typeof(long))
                            {
                                if (System.Math.Abs((long)value) < int.MaxValue)
                                    ScalarFactory.SetIntValue(this, System.Convert.ToInt32((long)value), true);
                                else
                                    ScalarFactory.SetBigIntValue(this, (BigInteger)(long)value);
                            }
                            else
                                IntValue = System.Convert.ToInt32(value);
                            break;
                        }

                    case Phase.BigInt:
                        {
                            if (value.GetType() == typeof(long))
                            {
                                if (System.Math.Abs((long)value) < int.MaxValue)
                                    ScalarFactory.SetIntValue(this, System.Convert.ToInt32((long)value));
                                else
                                    ScalarFactory.SetBigIntValue(this, (BigInteger)(long)value);
                            }
                            else
                                BigIntValue = (BigInteger)value;
                            break;
                        }

                    case Phase.Double:
                        DoubleValue = (double)value;
                        break;

                    case Phase.Bool:
                        BoolValue = (bool)value;
                        break;
                }
            }
        }
        /// <summary>
        /// Defaults to true. Only the Int path of the Value setter and the factory methods
        /// recompute it.
        /// </summary>
        internal bool IsSmallInt = true; // when ScalarType == Phase.Int

        /// <summary>
        /// Only the parameterless constructor sets IsVisible; the named one leaves the base
        /// default.
        /// </summary>
        internal Scalar() : base()
        {
            IsVisible = true;
        }

        internal Scalar(string name) : base(name) { }

        /// <summary>
        /// Two Ints compare directly. Otherwise, any pair of integral values compares as
        /// BigInteger, so Int 3 &lt; BigInt 10^20 is true. When either side is a Double, String or
        /// Bool, both &lt; and &gt; give false.
        /// </summary>
        public static bool operator <(Scalar left, Scalar right)
        {
            if (ScalarFactory.IsIntScalar(left) && ScalarFactory.IsIntScalar(right)
                && ScalarFactory.ScalarToInt(left) < ScalarFactory.ScalarToInt(right))
                return true;
            else
                return ScalarFactory.IsIntegral(left) && ScalarFactory.IsIntegral(right)
                    && ScalarFactory.ScalarToBigInt(left) < ScalarFactory.ScalarToBigInt(right);
        }

        public static bool operator >(Scalar left, Scalar right)
        {
            if (ScalarFactory.IsIntScalar(left) && ScalarFactory.IsIntScalar(right)
                && ScalarFactory.ScalarToInt(left) > ScalarFactory.ScalarToInt(right))
                return true;
            else
                return ScalarFactory.IsIntegral(left) && ScalarFactory.IsIntegral(right)
                    && ScalarFactory.ScalarToBigInt(left) > ScalarFactory.ScalarToBigInt(right);
        }

        /// <summary>
        /// A name takes the place of the value. A string-typed scalar is shown in quotes, for
        /// example 'abc', and so is a named string scalar's name.
        /// </summary>
        internal override string ToText()
        {
            string text = Name ?? ScalarFactory.ScalarToText(this);

            return (ScalarType == Phase.String)
                ? "'" + ValueFormatter.Truncate(text) + "'"
                : ValueFormatter.Truncate(text);
        }

        internal override Item ResolveSelf() => Interpreter.EvaluateScalar(this);
    }
}
