/*
 * Static helpers that test and convert Items by first checking whether they are Scalars.
 * Non-scalars get neutral results (empty text, int.MinValue, false) rather than errors.
 * CheckVariableType is the exception: it throws.
 */
namespace till.runtime
{
    internal class ItemChecks
    {
        /// <summary>
        /// Null, the default item, and a scalar whose type is None all count as empty.
        /// </summary>
        internal static bool IsEmptyItem(Item item)
            => item == null
            || item.IsDefault
            || item == Item.Default
            || item is Scalar scalar && scalar.ScalarType == Phase.None;

        internal static string ItemToText(Item item)
            => item is Scalar scalar ? ScalarFactory.ScalarToText(scalar) : "";

        internal static int ItemToInt(Item item)
            => item is Scalar scalar ? ScalarFactory.ScalarToInt(scalar) : int.MinValue;

        internal static bool ItemIsTruthy(Item item)
            => item is Scalar scalar && ScalarFactory.ScalarIsTruthy(scalar);

        /// <summary>
        /// Bool scalars give their value. String scalars count only when bool.TryParse accepts
        /// them, so "True" gives true. An Int 1 gives false with found false.
        /// </summary>
        internal static bool TryItemToBool(Item item, out bool result)
        {
            bool found = false;
            result = false;
            if (item is Scalar scalar)
            {
                if (ScalarFactory.IsBoolScalar(scalar))
                {
                    found = true;
                    result = scalar.BoolValue;
                }
                else if (ScalarFactory.IsStringScalar(scalar) && bool.TryParse(scalar.StringValue, out result))
                    found = true;
            }

            return found;
        }

        /// <summary>
        /// Returns true for an unlocked Item and throws otherwise, so it never returns false.
        /// </summary>
        internal static bool CheckVariableType(Expression t)
        {
            if ((t is Item item && !item.IsLocked))
                return true;
            else
                throw ScriptException.CreateVariableError("variable type not applicable!", t);
        }
    }
}
