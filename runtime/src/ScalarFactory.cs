/*
 * Builds scalars from doubles, strings, objects and parsed text, tests their kind, and converts
 * them to text, int, BigInteger, double and truth values. Parsing prefers Int, then BigInteger,
 * then Double. The Set methods write a value field and ScalarType together and leave the other
 * fields as they were. CopyScalarValue uses the same pairing to update a shared scalar in place
 * for map merges and slot fills.
 */
using System;
using System.Numerics;

namespace till.runtime
{
    internal class ScalarFactory
    {
        /// <summary>
        /// The double's own text decides: whole values that fit become Int. Exponent text is
        /// expanded into digits, so 1.5E+20 gives digits 15, exponent 20 and dot index 1, and gets
        /// 20 - 2 + 1 = 19 zeros, which makes BigInt 1.5×10^20. A leading minus sign is counted in
        /// both the length and the dot index, so the zero count stays the same. Other text becomes
        /// a BigInt when it parses, or a Double otherwise.
        /// </summary>
        internal static Scalar ScalarFromDouble(double number)
        {
            string text = number.ToString();

            if (int.TryParse(text, out int intValue))
                return IntScalar(intValue);
            else
            {
                if (text.Contains("E+"))
                {
                    int exponentIndex = text.IndexOf("E");
                    string digits = text.Remove(exponentIndex);
                    int exponent = int.Parse(text.Substring(exponentIndex + 2));

                    int dotIndex = digits.IndexOf(".");
                    if (dotIndex >= 0)
                    {
                        digits = digits.Remove(dotIndex) + digits.Substring(dotIndex + 1);
                        for (int count = exponent - digits.Length + dotIndex, i = 0; i < count; i++)
                            digits += "0";
                    }
                    else
                    {
                        // Without a dot, the exponent is the number of zeros to add, so 1E+25
                        // gives a 1 followed by 25 zeros.
                        for (int i = 0; i < exponent; i++)
                            digits += "0";
                    }

                    return BigIntScalar(BigInteger.Parse(digits));
                }
                else
                    return (BigInteger.TryParse(text, out BigInteger bigValue)) ? BigIntScalar(bigValue) : DoubleScalar(number);
            }
        }

        /// <summary>
        /// Tries Int, then the exponent form, then BigInteger, then Double, and returns null when
        /// none parse. With "1.25E+1" the digits are 125 and 1 &lt; 3 - 1, so the result is Double
        /// 12.5. "1.25E+5" gets 5 - 3 + 1 = 3 zeros and gives BigInt 125000. Only an uppercase E+
        /// takes the exponent path, so "1e+5" ends as Double 100000.
        /// </summary>
        internal static Scalar ScalarFromString(string text)
        {
            if (int.TryParse(text, out int intValue))
                return IntScalar(intValue);
            else
            {
                // The exponent form is treated as whole when it is a number; a mantissa with more
                // fractional digits than the exponent keeps its fraction as a double.
                if (text.Contains("E+") && double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double exponentValue))
                {
                    int exponentIndex = text.IndexOf("E");
                    string digits = text.Remove(exponentIndex);
                    int exponent = int.Parse(text.Substring(exponentIndex + 2));

                    int dotIndex = digits.IndexOf(".");
                    if (dotIndex >= 0)
                    {
                        digits = digits.Remove(dotIndex) + digits.Substring(dotIndex + 1);
                        if (exponent < digits.Length - dotIndex) return DoubleScalar(exponentValue);
                        for (int count = exponent - digits.Length + dotIndex, i = 0; i < count; i++)
                            digits += "0";
                    }
                    else
                    {
                        for (int i = 0; i < exponent; i++)
                            digits += "0";
                    }

                    return BigIntScalar(BigInteger.Parse(digits));
                }
                else if (BigInteger.TryParse(text, out BigInteger bigValue))
                    return BigIntScalar(bigValue);
                else return (double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.CurrentCulture, out double doubleValue)) ? DoubleScalar(doubleValue) : null;
            }
        }

        internal static Scalar NewScalar => new Scalar();
        internal static Scalar EmptyStringScalar => StringScalar("");
        internal static Scalar StringScalar(string value) => new Scalar
        {
            StringValue = value,
            ScalarType = Phase.String
        };

        /// <summary>
        /// Works on the object's text, so 42L gives Int 42, and 4.0 gives Int 4 because its text is
        /// "4", while 4.5 gives null. A null object throws.
        /// </summary>
        internal static Scalar ScalarFromObject(object o)
        {
            if (!int.TryParse(o.ToString(), out int intValue))
                return null;

            return new Scalar
            {
                IntValue = intValue,
                ScalarType = Phase.Int,
                IsSmallInt = intValue <= AppSettings.HalfIntMax && intValue >= AppSettings.HalfIntMin
            };
        }

        /// <summary>
        /// IsSmallInt is true only when the value lies between AppSettings.HalfIntMin and
        /// HalfIntMax, inclusive.
        /// </summary>
        internal static Scalar IntScalar(int value) => new Scalar
        {
            IntValue = value,
            ScalarType = Phase.Int,
            IsSmallInt = value <= AppSettings.HalfIntMax && value >= AppSettings.HalfIntMin
        };

        /// <summary>
        /// The same as IntScalar, but the scalar starts hidden (IsVisible false).
        /// </summary>
        internal static Scalar IntScalarNonNull(int value) => new Scalar
        {
            IntValue = value,
            ScalarType = Phase.Int,
            IsSmallInt = value <= AppSettings.HalfIntMax && value >= AppSettings.HalfIntMin,
            IsVisible = false
        };

        internal static Scalar BigIntScalar(BigInteger value) => new Scalar
        {
            BigIntValue = value,
            ScalarType = Phase.BigInt
        };

        internal static Scalar DoubleScalar(double value) => new Scalar
        {
            DoubleValue = value,
            ScalarType = Phase.Double
        };

        /// <summary>
        /// TrueScalar and FalseScalar are properties that build new objects on each read, so
        /// changing one result never changes another.
        /// </summary>
        internal static Scalar BoolScalar(bool value) => value ? TrueScalar : FalseScalar;
        internal static Scalar TrueScalar => new Scalar
        {
            BoolValue = true,
            ScalarType = Phase.Bool
        };

        internal static Scalar FalseScalar => new Scalar
        {
            BoolValue = false,
            ScalarType = Phase.Bool
        };

        /// <summary>
        /// Accepts raw CLR values as well as Scalars. IsItemValue below also accepts locked Items.
        /// </summary>
        internal static bool IsScalarValue(object o) => ((o is string)
            || (o is int)
            || (o is long)
            || (o is BigInteger)
            || (o is float)
            || (o is double)
            || (o is bool)
            || (o is Scalar));

        internal static bool IsItemValue(object o) => ((o is string)
                    || (o is int)
                    || (o is long)
                    || (o is BigInteger)
                    || (o is float)
                    || (o is double)
                    || (o is bool)
                    || (o is Scalar)
                    || (o is Item && ((Item)o).IsLocked));

        /// <summary>
        /// Exact type tests, so a null argument throws and only that exact boxed type matches.
        /// </summary>
        internal static bool IsStringObject(object o) => o.GetType() == typeof(string);
        internal static bool IsIntObject(object o) => o.GetType() == typeof(int);
        internal static bool IsBigIntObject(object o) => o.GetType() == typeof(BigInteger);
        internal static bool IsDoubleObject(object o) => o.GetType() == typeof(double);
        internal static bool IsBoolObject(object o) => o.GetType() == typeof(bool);
        internal static bool IsStringScalar(Scalar scalar) => (scalar.ScalarType == Phase.String);
        internal static bool IsIntScalar(Scalar scalar) => (scalar.ScalarType == Phase.Int);
        internal static bool IsBigIntScalar(Scalar scalar) => (scalar.ScalarType == Phase.BigInt);
        internal static bool IsDoubleScalar(Scalar scalar) => (scalar.ScalarType == Phase.Double);
        internal static bool IsIntegral(Scalar scalar) => IsIntScalar(scalar) || IsBigIntScalar(scalar);
        internal static bool IsNumeric(Scalar scalar) => IsIntegral(scalar) || IsDoubleScalar(scalar);
        internal static bool IsBoolScalar(Scalar scalar) => (scalar.ScalarType == Phase.Bool);

        /// <summary>
        /// Bools become lowercase "true" or "false", and None or unknown types become "NULL".
        /// Numbers use the current culture's formatting.
        /// </summary>
        internal static string ScalarToText(Scalar scalar)
        {
            switch (scalar.ScalarType)
            {
                case Phase.String:
                    return scalar.StringValue;

                case Phase.Int:
                    return scalar.IntValue.ToString();

                case Phase.Double:
                    return scalar.DoubleValue.ToString();

                case Phase.BigInt:
                    return scalar.BigIntValue.ToString();

                case Phase.Bool:
                    return (!scalar.BoolValue) ? "false" : "true";

                default:
                    return "NULL";
            }
        }

        /// <summary>
        /// Unlike ScalarToText, bools and None give the empty string.
        /// </summary>
        internal static string ScalarToRawText(Scalar scalar)
        {
            switch (scalar.ScalarType)
            {
                case Phase.String:
                    return scalar.StringValue;

                case Phase.Int:
                    return scalar.IntValue.ToString();

                case Phase.Double:
                    return scalar.DoubleValue.ToString();

                case Phase.BigInt:
                    return scalar.BigIntValue.ToString();

                default:
                    return "";
            }
        }

        /// <summary>
        /// Strings are true when they have text, numbers when they are nonzero, bools by their
        /// value. None and unknown types are false.
        /// </summary>
        internal static bool ScalarIsTrue(Scalar scalar)
        {
            switch (scalar.ScalarType)
            {
                case Phase.None:
                    return false;

                case Phase.String:
                    return StringHelper.HasText(scalar.StringValue);

                case Phase.Int:
                    return (scalar.IntValue != 0);

                case Phase.BigInt:
                    return (scalar.BigIntValue != 0);

                case Phase.Double:
                    return (scalar.DoubleValue != 0.0);

                case Phase.Bool:
                    return scalar.BoolValue;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Only Int counts: a BigInt holding 5 still throws the non-integral error.
        /// </summary>
        internal static int ScalarToInt(Scalar scalar)
        {
            if (IsIntScalar(scalar))
                return scalar.IntValue;
            else
                throw ScriptException.CreateVariableError("non-integral value!", scalar);
        }

        /// <summary>
        /// On failure r stays 0 and nothing throws.
        /// </summary>
        internal static bool TryScalarToInt(Scalar scalar, out int r)
        {
            r = 0;
            if (IsIntScalar(scalar))
            {
                r = scalar.IntValue;
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Doubles are floored, so -2.5 gives -3. Strings, bools and None give BigInteger.MinusOne,
        /// which looks the same as a real -1. TryScalarToBigInt tells the two apart.
        /// </summary>
        internal static BigInteger ScalarToBigInt(Scalar scalar)
        {
            if (IsBigIntScalar(scalar))
                return scalar.BigIntValue;
            else if (IsIntScalar(scalar))
                return (BigInteger)scalar.IntValue;
            else if (IsDoubleScalar(scalar))
                return (BigInteger)Math.Floor(scalar.DoubleValue);
            else
                return BigInteger.MinusOne;
        }

        /// <summary>
        /// Follows the same order as ScalarToBigInt but reports failure instead of returning -1,
        /// and leaves r at 0.
        /// </summary>
        internal static bool TryScalarToBigInt(Scalar scalar, out BigInteger r)
        {
            r = 0;
            if (IsBigIntScalar(scalar))
            {
                r = scalar.BigIntValue;
                return true;
            }
            else if (IsIntScalar(scalar))
            {
                r = scalar.IntValue;
                return true;
            }
            else if (IsDoubleScalar(scalar))
            {
                double doubleValue = scalar.DoubleValue;
                // This BigInteger constructor throws OverflowException for NaN or infinity, so those
                // fail here.
                if (double.IsNaN(doubleValue) || double.IsInfinity(doubleValue)) return false;
                BigInteger floored = new BigInteger(Math.Floor(doubleValue));
                r = floored;
                return true;
            }
            else return false;
        }

        /// <summary>
        /// BigInt values are cast, so one too large for a double becomes infinity. Strings and
        /// bools throw the non-numeric error.
        /// </summary>
        internal static double ScalarToDouble(Scalar scalar)
        {
            if (IsDoubleScalar(scalar))
                return scalar.DoubleValue;
            else if (IsIntScalar(scalar))
                return scalar.IntValue;
            else if (IsBigIntScalar(scalar))
                return (double)scalar.BigIntValue;
            else
                throw ScriptException.CreateVariableError("non-numeric value!", scalar);
        }

        /// <summary>
        /// Same conversions as ScalarToDouble. Strings, bools and None give false and leave r at 0.
        /// </summary>
        internal static bool TryScalarToDouble(Scalar scalar, out double r)
        {
            r = 0d;
            if (IsBigIntScalar(scalar))
            {
                r = (double)scalar.BigIntValue;
                return true;
            }
            else if (IsIntScalar(scalar))
            {
                r = scalar.IntValue;
                return true;
            }
            else if (IsDoubleScalar(scalar))
            {
                r = scalar.DoubleValue;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Matches ScalarIsTrue, except that a scalar marked IsDefault is false whatever value it
        /// holds.
        /// </summary>
        internal static bool ScalarIsTruthy(Scalar scalar)
        {
            if (scalar.IsDefault)
                return false;
            if (IsStringScalar(scalar))
                return StringHelper.HasText(ScalarToText(scalar));
            else if (IsIntScalar(scalar))
                return scalar.IntValue != 0;
            else if (IsBigIntScalar(scalar))
                return scalar.BigIntValue != 0;
            else if (IsDoubleScalar(scalar))
                return scalar.DoubleValue != 0.0;
            else if (IsBoolScalar(scalar))
                return scalar.BoolValue;
            else
                return false;
        }

        /// <summary>
        /// Numeric input is returned as the same instance, not a copy. Bools map to Int 1 or 0.
        /// Strings go through ScalarFromString and can give null.
        /// </summary>
        internal static Scalar ScalarToNumber(Scalar scalar)
        {
            if (IsNumeric(scalar))
                return scalar;
            else if (IsBoolScalar(scalar))
                return scalar.BoolValue ? IntScalar(1) : IntScalar(0);
            else if (IsStringScalar(scalar))
                return ScalarFromString(scalar.StringValue);
            else
                return null;
        }

        /// <summary>
        /// The Value setter picks the conversion from the type. Any failure, such as "x" given as
        /// Phase.Int, is thrown again as a plain Exception that keeps only the message.
        /// </summary>
        internal static Scalar ScalarFromValue(object value, Phase type)
        {
            Scalar scalar = new Scalar
            {
                ScalarType = type
            };

            try
            {
                scalar.Value = value;
            }
            catch (Exception ex)
            {
                throw new Exception("scalar from obj, type: " + ex.Message);
            }

            return scalar;
        }

        /// <summary>
        /// IsSmallInt is forced to false after the setter, overriding any value the setter worked
        /// out.
        /// </summary>
        internal static Scalar NamedScalarFromValue(string name, object value, Phase type)
        {
            Scalar scalar = ScalarFromValue(value, type);
            scalar.Name = name;
            scalar.IsSmallInt = false;
            return scalar;
        }

        /// <summary>
        /// Tested in order: quoted text, Int, BigInteger, Double, then the two symbol literals, and
        /// otherwise raw text. "'12'" gives String 12, "12" gives Int 12, "1.5" gives Double and
        /// "abc" gives String abc. The Int branch leaves IsSmallInt as it was.
        /// </summary>
        internal static void AssignParsedText(Scalar scalar, string text)
        {
            if (TextRules.StartsWithQuote(text))
                SetStringValue(scalar, TextRules.StripQuotes(text));
            else if (int.TryParse(text, out int intValue))
                SetIntValue(scalar, intValue);
            else if (BigInteger.TryParse(text, out BigInteger bigValue))
                SetBigIntValue(scalar, bigValue);
            else if (double.TryParse(text, out double r))
                SetDoubleValue(scalar, r);
            else
            {
                switch (text)
                {
                    case Operators.TabSymbol:
                        {
                            SetBoolValue(scalar, true);
                            break;
                        }

                    case Operators.FormSymbol:
                        {
                            SetBoolValue(scalar, false);
                            break;
                        }

                    default:
                        {
                            SetStringValue(scalar, text);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Copies the type and the matching value field, plus IsSmallInt for Int. Other fields keep
        /// their old values, and a None source copies only the type.
        /// </summary>
        internal static void CopyScalarValue(Scalar scalar, Scalar source)
        {
            scalar.ScalarType = source.ScalarType;

            switch (source.ScalarType)
            {
                case Phase.String:
                    scalar.StringValue = source.StringValue;
                    break;

                case Phase.Int:
                    scalar.IntValue = source.IntValue;
                    scalar.IsSmallInt = source.IsSmallInt;
                    break;

                case Phase.BigInt:
                    scalar.BigIntValue = source.BigIntValue;
                    break;

                case Phase.Bool:
                    scalar.BoolValue = source.BoolValue;
                    break;

                case Phase.Double:
                    scalar.DoubleValue = source.DoubleValue;
                    break;
            }
        }

        /// <summary>
        /// Gives null when evaluation yields anything other than a Scalar.
        /// </summary>
        internal static Scalar ResolveScalar(Scalar scalar) => Interpreter.EvaluateScalar(scalar) as Scalar;
        internal static Scalar CloneScalarItem(Scalar scalar) => ItemCloner.CloneScalar(scalar) as Scalar;
        /// <summary>
        /// Sets resolved even when the result is false.
        /// </summary>
        internal static bool TryResolveNumeric(Scalar scalar, out Scalar resolved) => IsNumeric(resolved = ResolveScalar(scalar));

        internal static void SetStringValue(Scalar scalar, string value)
        {
            scalar.StringValue = value;
            scalar.ScalarType = Phase.String;
        }

        /// <summary>
        /// IsSmallInt is recomputed only when asked. By default it keeps its previous value.
        /// </summary>
        internal static void SetIntValue(Scalar scalar, int value, bool updateSmallInt = false)
        {
            scalar.IntValue = value;
            scalar.ScalarType = Phase.Int;

            if (updateSmallInt)
                scalar.IsSmallInt = scalar.IntValue <= AppSettings.HalfIntMax && scalar.IntValue >= AppSettings.HalfIntMin;
        }

        internal static void SetBigIntValue(Scalar scalar, BigInteger value)
        {
            scalar.BigIntValue = value;
            scalar.ScalarType = Phase.BigInt;
        }

        internal static void SetDoubleValue(Scalar scalar, double value)
        {
            scalar.DoubleValue = value;
            scalar.ScalarType = Phase.Double;
        }

        internal static void SetBoolValue(Scalar scalar, bool value)
        {
            scalar.BoolValue = value;
            scalar.ScalarType = Phase.Bool;
        }
    }
}
