/*
 * Evaluates each runtime node kind of the script interpreter: arithmetic and compound assignment
 * on scalars, variable and reference lookup, list and dictionary indexing and mutation, property
 * access on map values, function and builtin calls, branches and loops. Most methods get their
 * operands by calling ResolveSelf on child nodes, so evaluation recurses through the node tree and
 * the result flows back as an Item, or as null when a node yields nothing. Variables live in two
 * shared tables. SymbolTable.RuntimeValues is indexed by an atom's Ordinal or a locked item's
 * Width, and SymbolTable.ItemsById is indexed by an item's Height. Loop methods clear their body's
 * KeepLast flag before iterating and stop once it is set or ScriptHost.ExitRequested turns true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace till.runtime
{
    /// <summary>
    /// Holds only static methods and no fields of its own. Everything it reads or changes lives in
    /// the nodes passed in, in SymbolTable and in ScriptHost.
    /// </summary>
    internal class Interpreter // at runtime
    {
        /// <summary>
        /// Reads a variable's current value from RuntimeValues at the atom's Ordinal. A null atom,
        /// or a slot that holds no Item, gives Item.Default instead.
        /// </summary>
        internal static Item ReadVariable(Atom node)
        {
            if (node.IsNull) return Item.Default;

            if (SymbolTable.RuntimeValues[node.Ordinal] is Item value)
                return value;
            else
                return Item.Default;
        }

        /// <summary>
        /// Follows an item to the value it stands for, with the checks in a fixed order. A default
        /// item gives Item.Default, a locked item redirects to RuntimeValues at its Width, and an
        /// item with a positive Height redirects to ItemsById at that Height. Only otherwise is the
        /// node itself returned, so a locked item that also has a Height resolves through Width.
        /// </summary>
        internal static Item ResolveReference(Item node)
        {
            if (node.IsDefault) return Item.Default;
            if (node.IsLocked) return SymbolTable.RuntimeValues[node.Width];
            if (node.Height > 0) return SymbolTable.ItemsById[node.Height];
            return node;
        }


        /// <summary>
        /// Evaluates a binary or compound operator. The operator is chosen by node.Kind: Add to
        /// Divide build and return a new scalar, while AddInPlace to DivideInPlace write the result into the left
        /// scalar and return that same object. Returns null when the left side is not a scalar or
        /// no rule matches the operand types.
        /// </summary>
        internal static Item EvaluateBinary(Assignment node)
        {
            // The left operand is evaluated before the right. A node with no Target takes
            // Item.Default as its right side. For the InPlace kinds this left object is itself
            // changed and then returned.
            Item leftItem = node.Operand.ResolveSelf();
            Item rightItem = node.Target?.ResolveSelf() ?? Item.Default;

            // Only a scalar left operand is handled. Any other left item skips the switch and
            // reaches the null return at the end.
            if (leftItem is Scalar left)
            {
                // right is null whenever the right item is not a Scalar, for example a list or
                // map, and each operator treats that case differently. Add formats the right item
                // as text, Subtract and Multiply give no result, and both Divide forms throw.
                // AddInPlace steps left up by one, SubtractInPlace steps it down by one, and
                // MultiplyInPlace squares it.
                var right = rightItem as Scalar;

                switch (node.Kind)
                {
                    case Group.Add:
                        if (right != null)
                        {
                            // Operands of the same ScalarType are combined directly, while mixed
                            // types go through the promotion rules in the else branch. A same-type
                            // pair whose type has no case here, such as None, drops out of the
                            // switch to the text fallback below.
                            if (left.ScalarType == right.ScalarType) // same type!
                            {
                                switch (left.ScalarType)
                                {
                                    case Phase.String:
                                        return ScalarFactory.StringScalar(left.StringValue + right.StringValue);

                                    case Phase.Int:
                                        // When both ints report IsSmallInt the sum is formed in
                                        // int. Otherwise the left side is widened to BigInteger
                                        // before adding, so the sum is exact and the result is a
                                        // big integer.
                                        if (left.IsSmallInt && right.IsSmallInt)
                                            return ScalarFactory.IntScalar(left.IntValue + right.IntValue);
                                        else
                                            return ScalarFactory.BigIntScalar((BigInteger)left.IntValue
                                                                + right.IntValue);

                                    case Phase.BigInt:
                                        return ScalarFactory.BigIntScalar(left.BigIntValue + right.BigIntValue);

                                    // For booleans, addition means logical OR, so true + false
                                    // gives true.
                                    case Phase.Bool:
                                        return ScalarFactory.BoolScalar(left.BoolValue || right.BoolValue);

                                    case Phase.Double:
                                        return ScalarFactory.DoubleScalar(left.DoubleValue + right.DoubleValue);
                                }
                            }
                            else
                            {
                                // Mixed types are promoted in order. If either side is a string,
                                // the other side's text form is joined on its own side, keeping
                                // operand order. Otherwise an int with a big integer gives a big
                                // integer, and otherwise two numeric types give a double,
                                // converting the side that is not double. A pair that matches none
                                // of these falls through to the text fallback.
                                if (ScalarFactory.IsStringScalar(left) || ScalarFactory.IsStringScalar(right))
                                    return ScalarFactory.IsStringScalar(left) ?
                                        ScalarFactory.StringScalar(left.StringValue + ScalarFactory.ScalarToText(right)) :
                                        ScalarFactory.StringScalar(ScalarFactory.ScalarToText(left) + right.StringValue);
                                else if (ScalarFactory.IsIntegral(left) && ScalarFactory.IsIntegral(right))
                                    return ScalarFactory.IsIntScalar(left) ?
                                        ScalarFactory.BigIntScalar(left.IntValue + right.BigIntValue) :
                                        ScalarFactory.BigIntScalar(left.BigIntValue + right.IntValue);
                                else if (ScalarFactory.IsNumeric(left) && ScalarFactory.IsNumeric(right))
                                    return ScalarFactory.IsDoubleScalar(left) ?
                                        ScalarFactory.DoubleScalar(left.DoubleValue + ScalarFactory.ScalarToDouble(right)) :
                                        ScalarFactory.DoubleScalar(ScalarFactory.ScalarToDouble(left) + right.DoubleValue);
                            }
                        }

                        // Reached when right is not a scalar or no scalar rule matched. The result
                        // is a string made of the left item's text followed by the nested
                        // description of the right item, so adding a list to a scalar yields text
                        // instead of an error.
                        if (rightItem != null)
                            return ScalarFactory.StringScalar(ItemChecks.ItemToText(leftItem) + ValueFormatter.DescribeNested(rightItem));
                        break;

                    // Subtraction has no string rule and no text fallback. A non-scalar right
                    // side, or a pair with no rule, breaks out and the method returns null.
                    case Group.Subtract:
                        if (right == null) break;

                        if (left.ScalarType == right.ScalarType)
                        {
                            switch (left.ScalarType)
                            {
                                case Phase.Int:
                                    // As with addition, only two IsSmallInt values are subtracted
                                    // in int. Otherwise the difference is taken in BigInteger and
                                    // returned as a big integer.
                                    if (left.IsSmallInt && right.IsSmallInt)
                                        return ScalarFactory.IntScalar(left.IntValue - right.IntValue);
                                    else
                                        return ScalarFactory.BigIntScalar((BigInteger)left.IntValue
                                                            - right.IntValue);

                                case Phase.BigInt:
                                    return ScalarFactory.BigIntScalar(left.BigIntValue - right.BigIntValue);

                                case Phase.Bool:
                                    // Boolean subtraction is left OR NOT right, so false - true
                                    // gives false and every other pair gives true.
                                    return ScalarFactory.BoolScalar(left.BoolValue || !right.BoolValue);

                                case Phase.Double:
                                    return ScalarFactory.DoubleScalar(left.DoubleValue - right.DoubleValue);
                            }
                        }
                        else if (ScalarFactory.IsIntegral(left) && ScalarFactory.IsIntegral(right))
                        {
                            // With one side an int and the other a big integer, the result is a
                            // big integer computed against the BigInteger side.
                            return ScalarFactory.IsIntScalar(left) ?
                                ScalarFactory.BigIntScalar(left.IntValue - right.BigIntValue) :
                                ScalarFactory.BigIntScalar(left.BigIntValue - right.IntValue);
                        }
                        else if (ScalarFactory.IsNumeric(left) && ScalarFactory.IsNumeric(right))
                        {
                            // The remaining numeric mixes use double arithmetic, converting the
                            // side that is not double through ScalarToDouble.
                            return ScalarFactory.IsDoubleScalar(left) ?
                               ScalarFactory.DoubleScalar(left.DoubleValue - ScalarFactory.ScalarToDouble(right)) :
                               ScalarFactory.DoubleScalar(ScalarFactory.ScalarToDouble(left) - right.DoubleValue);
                        }
                        break;

                    case Group.Multiply:
                        if (right == null) break;

                        if (left.ScalarType == right.ScalarType)
                        {
                            switch (left.ScalarType)
                            {
                                case Phase.Int:
                                    // A fresh Scalar is filled here instead of calling IntScalar,
                                    // so the product can be stored either as an int or as a big
                                    // integer. For example, -50000 * 50000 gives -2,500,000,000,
                                    // which is below int.MinValue, so it is stored as a big
                                    // integer.
                                    var result = new Scalar();
                                    var product = (BigInteger)left.IntValue * right.IntValue;

                                    // The product is formed as a BigInteger so it cannot wrap; it
                                    // is narrowed back to int only when it fits in an int,
                                    // otherwise it is stored as a big integer.
                                    if (product <= AppSettings.MaxInt && product >= int.MinValue)
                                        ScalarFactory.SetIntValue(result, (int)product, true);
                                    else
                                        ScalarFactory.SetBigIntValue(result, product);

                                    return result;

                                case Phase.BigInt:
                                    return ScalarFactory.BigIntScalar(left.BigIntValue * right.BigIntValue);

                                case Phase.Bool:
                                    // Boolean multiplication is logical AND.
                                    return ScalarFactory.BoolScalar(left.BoolValue && right.BoolValue);

                                case Phase.Double:
                                    return ScalarFactory.DoubleScalar(left.DoubleValue * right.DoubleValue);
                            }
                        }
                        else if (ScalarFactory.IsIntegral(left) && ScalarFactory.IsIntegral(right))
                        {
                            return ScalarFactory.IsIntScalar(left) ?
                                ScalarFactory.BigIntScalar(left.IntValue * right.BigIntValue) :
                                ScalarFactory.BigIntScalar(left.BigIntValue * right.IntValue);
                        }
                        else if (ScalarFactory.IsNumeric(left) && ScalarFactory.IsNumeric(right))
                        {
                            return ScalarFactory.IsDoubleScalar(left) ?
                               ScalarFactory.DoubleScalar(left.DoubleValue * ScalarFactory.ScalarToDouble(right)) :
                               ScalarFactory.DoubleScalar(ScalarFactory.ScalarToDouble(left) * right.DoubleValue);
                        }
                        break;

                    case Group.Divide:
                        // Dividing by a non-scalar right side raises a variable error instead of
                        // returning null, unlike subtraction and multiplication.
                        if (right == null)
                            throw ScriptException.CreateVariableError("division by null variable!", right);

                        if (left.ScalarType == right.ScalarType)
                        {
                            switch (left.ScalarType)
                            {
                                case Phase.Int:
                                    if (right.IntValue == 0)
                                        throw ScriptException.CreateVariableError("division by zero!", right);
                                    else
                                    {
                                        // An int quotient stays an int only when the division is
                                        // exact; otherwise both sides are converted to double. For
                                        // example, 6 / 3 gives the int 2, while 7 / 2 leaves
                                        // remainder 1 and gives the double 3.5.
                                        if (left.IntValue % right.IntValue == 0)
                                            return ScalarFactory.IntScalar(left.IntValue
                                                                / right.IntValue);
                                        else
                                            return ScalarFactory.DoubleScalar(ScalarFactory.ScalarToDouble(left)
                                                                    / ScalarFactory.ScalarToDouble(right));
                                    }

                                case Phase.BigInt:
                                    if (right.BigIntValue == 0L)
                                        throw ScriptException.CreateVariableError("division by zero!", right);
                                    else
                                    {
                                        // Big integers follow the same exactness rule. An exact
                                        // quotient stays a big integer, and any remainder turns
                                        // the result into a double computed from both converted
                                        // sides.
                                        if (left.BigIntValue % right.BigIntValue == 0L)
                                            return ScalarFactory.BigIntScalar(
                                                BigInteger.Divide(left.BigIntValue, right.BigIntValue)
                                            );
                                        else
                                            return ScalarFactory.DoubleScalar(ScalarFactory.ScalarToDouble(left)
                                                                 / ScalarFactory.ScalarToDouble(right));
                                    }

                                case Phase.Bool:
                                    // Boolean division is left AND NOT right, so only true / false
                                    // gives true.
                                    return ScalarFactory.BoolScalar(left.BoolValue && !right.BoolValue);

                                case Phase.Double:
                                    // A zero double divisor is rejected before dividing, so the
                                    // script gets an error instead of an infinite or NaN result.
                                    if (right.DoubleValue == 0f)
                                        throw ScriptException.CreateVariableError("division by zero!", right);
                                    return ScalarFactory.DoubleScalar(left.DoubleValue / right.DoubleValue);
                            }
                        }
                        else if (ScalarFactory.IsNumeric(left) && ScalarFactory.IsNumeric(right))
                        {
                            // Mixed numeric types are divided in double after the divisor is
                            // checked for zero, and ScalarFromDouble builds the result scalar from
                            // that double.
                            if (ScalarFactory.ScalarToDouble(right) == 0f)
                                throw ScriptException.CreateVariableError("division by zero!", right);
                            else return ScalarFactory.ScalarFromDouble(ScalarFactory.ScalarToDouble(left)
                                                      / ScalarFactory.ScalarToDouble(right));
                        }
                        break;

                    case Group.AddInPlace:
                        // With no scalar right side the compound add increments left by one. An
                        // int at AppSettings.MaxInt is not incremented in place but turned into a
                        // big integer holding MaxInt + 1. Strings and booleans are left unchanged
                        // by this branch.
                        if (right == null)
                        {
                            if (ScalarFactory.IsIntScalar(left))
                            {
                                if (left.IntValue < AppSettings.MaxInt) left.IntValue++;
                                else ScalarFactory.SetBigIntValue(left, (BigInteger)AppSettings.MaxInt + 1);
                            }
                            else if (ScalarFactory.IsBigIntScalar(left)) left.BigIntValue += 1;
                            else if (ScalarFactory.IsDoubleScalar(left)) left.DoubleValue++;
                        }
                        else if (left.ScalarType == right.ScalarType)
                        {
                            switch (left.ScalarType)
                            {
                                case Phase.String:
                                    // Strings append the right text in place.
                                    left.StringValue += right.StringValue;
                                    break;

                                case Phase.Int:
                                    // Two IsSmallInt values are added in place as an int.
                                    // Otherwise left is replaced by a big integer holding the
                                    // exact sum.
                                    if (left.IsSmallInt && right.IsSmallInt)
                                        left.IntValue += right.IntValue;
                                    else
                                        ScalarFactory.SetBigIntValue(left, (BigInteger)left.IntValue + right.IntValue);
                                    break;

                                case Phase.BigInt:
                                    left.BigIntValue += right.BigIntValue;
                                    break;

                                case Phase.Bool:
                                    left.BoolValue = left.BoolValue || right.BoolValue;
                                    break;

                                case Phase.Double:
                                    left.DoubleValue += right.DoubleValue;
                                    break;
                            }
                        }
                        else if (ScalarFactory.IsStringScalar(left) || ScalarFactory.IsStringScalar(right))
                        {
                            // When one side is a string the result is text. A string left gets the
                            // right side's text appended. A non-string left is turned into a
                            // string made of its own text followed by the right string, which
                            // changes its type.
                            if (ScalarFactory.IsStringScalar(left))
                                left.StringValue += ScalarFactory.ScalarToText(right);
                            else
                                ScalarFactory.SetStringValue(left, ScalarFactory.ScalarToText(left) + right.StringValue);
                        }
                        else if (ScalarFactory.IsIntegral(left) && ScalarFactory.IsIntegral(right))
                        {
                            // An int left combined with a big integer right is converted to a big
                            // integer holding the exact sum. A big integer left simply adds the
                            // int.
                            if (ScalarFactory.IsIntScalar(left))
                                ScalarFactory.SetBigIntValue(left, (BigInteger)left.IntValue + right.BigIntValue);
                            else
                                left.BigIntValue += right.IntValue;
                        }
                        else if (ScalarFactory.IsNumeric(left) && ScalarFactory.IsNumeric(right))
                        {
                            // For numeric mixes, left becomes or stays a double holding the sum.
                            if (ScalarFactory.IsDoubleScalar(left))
                                left.DoubleValue += ScalarFactory.ScalarToDouble(right);
                            else
                                ScalarFactory.SetDoubleValue(left, ScalarFactory.ScalarToDouble(left) + right.DoubleValue);
                        }
                        // The same left object is returned whether or not a rule applied, so an
                        // unmatched pair leaves left unchanged instead of giving null.
                        return left;

                    case Group.SubtractInPlace:
                        // With no scalar right side the value steps down by one. An int at
                        // int.MinValue becomes a big integer holding int.MinValue - 1 instead of
                        // wrapping.
                        if (right == null)
                        {
                            if (ScalarFactory.IsIntScalar(left))
                            {
                                if (left.IntValue > int.MinValue) left.IntValue--;
                                else ScalarFactory.SetBigIntValue(left, (BigInteger)int.MinValue - 1);
                            }
                            else if (ScalarFactory.IsBigIntScalar(left)) left.BigIntValue -= 1;
                            else if (ScalarFactory.IsDoubleScalar(left)) left.DoubleValue--;
                        }
                        else if (left.ScalarType == right.ScalarType)
                        {
                            switch (left.ScalarType)
                            {
                                case Phase.Int:
                                    // As in the add case, only two IsSmallInt ints subtract in
                                    // int. Otherwise left becomes a big integer holding the exact
                                    // difference.
                                    if (left.IsSmallInt && right.IsSmallInt)
                                        left.IntValue -= right.IntValue;
                                    else
                                        ScalarFactory.SetBigIntValue(left, (BigInteger)left.IntValue - right.IntValue);
                                    break;

                                case Phase.BigInt:
                                    left.BigIntValue -= right.BigIntValue;
                                    break;

                                case Phase.Bool:
                                    // Boolean compound subtraction uses the same left OR NOT right
                                    // rule as the plain form.
                                    left.BoolValue = left.BoolValue || !right.BoolValue;
                                    break;

                                case Phase.Double:
                                    left.DoubleValue -= right.DoubleValue;
                                    break;
                            }
                        }
                        else if (ScalarFactory.IsIntegral(left) && ScalarFactory.IsIntegral(right))
                        {
                            // An int left with a big integer right is replaced by a big integer
                            // difference. A big integer left subtracts the int directly.
                            if (ScalarFactory.IsIntScalar(left))
                                ScalarFactory.SetBigIntValue(left, (BigInteger)left.IntValue - right.BigIntValue);
                            else
                                left.BigIntValue -= right.IntValue;
                        }
                        else if (ScalarFactory.IsNumeric(left) && ScalarFactory.IsNumeric(right))
                        {
                            if (ScalarFactory.IsDoubleScalar(left))
                                left.DoubleValue -= ScalarFactory.ScalarToDouble(right);
                            else
                                ScalarFactory.SetDoubleValue(left, ScalarFactory.ScalarToDouble(left) - right.DoubleValue);
                        }
                        // Returns left even when no rule matched. String operands, for example,
                        // have no subtraction rule and stay unchanged.
                        return left;

                    case Group.MultiplyInPlace:
                        // With no scalar right side the value is squared in place. The int square
                        // is formed as a BigInteger and can never be negative, so only the upper
                        // bound is checked. For example, 50000 squared is 2,500,000,000, and it
                        // stays an int only if it does not exceed AppSettings.MaxInt.
                        if (right == null)
                        {
                            if (ScalarFactory.IsIntScalar(left))
                            {
                                var square = (BigInteger)left.IntValue * left.IntValue;
                                if (square <= AppSettings.MaxInt) ScalarFactory.SetIntValue(left, (int)square, true);
                                else ScalarFactory.SetBigIntValue(left, square);
                            }
                            else if (ScalarFactory.IsBigIntScalar(left)) left.BigIntValue *= left.BigIntValue;
                            else if (ScalarFactory.IsDoubleScalar(left)) left.DoubleValue *= left.DoubleValue;
                        }
                        else if (left.ScalarType == right.ScalarType)
                        {
                            switch (left.ScalarType)
                            {
                                case Phase.Int:
                                    // The product is taken in BigInteger and narrowed into left
                                    // only when it lies between int.MinValue and
                                    // AppSettings.MaxInt. Otherwise left becomes a big integer.
                                    var product = (BigInteger)left.IntValue * right.IntValue;

                                    if (product <= AppSettings.MaxInt && product >= int.MinValue)
                                        ScalarFactory.SetIntValue(left, (int)product, true);
                                    else
                                        ScalarFactory.SetBigIntValue(left, product);
                                    break;

                                case Phase.BigInt:
                                    left.BigIntValue *= right.BigIntValue;
                                    break;

                                case Phase.Bool:
                                    left.BoolValue = left.BoolValue && right.BoolValue;
                                    break;

                                case Phase.Double:
                                    left.DoubleValue *= right.DoubleValue;
                                    break;
                            }
                        }
                        else if (ScalarFactory.IsIntegral(left) && ScalarFactory.IsIntegral(right))
                        {
                            // An int left times a big integer right becomes a big integer. A big
                            // integer left multiplies by the int directly.
                            if (ScalarFactory.IsIntScalar(left))
                                ScalarFactory.SetBigIntValue(left, (BigInteger)left.IntValue * right.BigIntValue);
                            else
                                left.BigIntValue *= right.IntValue;
                        }
                        else if (ScalarFactory.IsNumeric(left) && ScalarFactory.IsNumeric(right))
                        {
                            if (ScalarFactory.IsDoubleScalar(left))
                                left.DoubleValue *= ScalarFactory.ScalarToDouble(right);
                            else
                                ScalarFactory.SetDoubleValue(left, ScalarFactory.ScalarToDouble(left) * right.DoubleValue);
                        }
                        return left;

                    case Group.DivideInPlace:
                        // As with plain division, dividing in place by a non-scalar raises a
                        // variable error.
                        if (right == null)
                            throw ScriptException.CreateVariableError("division by null variable!", right);

                        if (left.ScalarType == right.ScalarType)
                        {
                            switch (left.ScalarType)
                            {
                                case Phase.Int:
                                    if (right.IntValue == 0)
                                        throw ScriptException.CreateVariableError("division by zero!", right);

                                    // Exact int division keeps left an int, so 12 /= 4 gives 3. An
                                    // inexact one such as 12 /= 5 leaves remainder 2 and replaces
                                    // left by the double 2.4.
                                    if (left.IntValue % right.IntValue == 0)
                                        ScalarFactory.SetIntValue(left, left.IntValue / right.IntValue, false);
                                    else
                                        ScalarFactory.SetDoubleValue(left, ScalarFactory.ScalarToDouble(left)
                                                                / ScalarFactory.ScalarToDouble(right));
                                    break;

                                case Phase.BigInt:
                                    if (right.BigIntValue == 0L)
                                        throw ScriptException.CreateVariableError("division by zero!", right);

                                    // Big integers follow the same rule and stay big integers only
                                    // on an exact quotient.
                                    if (left.BigIntValue % right.BigIntValue == 0L)
                                        ScalarFactory.SetBigIntValue(left,
                                            BigInteger.Divide(left.BigIntValue, right.BigIntValue));
                                    else
                                        ScalarFactory.SetDoubleValue(left, ScalarFactory.ScalarToDouble(left)
                                                                / ScalarFactory.ScalarToDouble(right));
                                    break;

                                case Phase.Bool:
                                    // Boolean division in place stores left AND NOT right.
                                    ScalarFactory.SetBoolValue(left, left.BoolValue && !right.BoolValue);
                                    break;

                                case Phase.Double:
                                    if (right.DoubleValue == 0d)
                                        throw ScriptException.CreateVariableError("division by zero!", right);
                                    ScalarFactory.SetDoubleValue(left, left.DoubleValue / right.DoubleValue);
                                    break;
                            }
                        }
                        else if (ScalarFactory.IsNumeric(left) && ScalarFactory.IsNumeric(right))
                        {
                            // Mixed numeric types always leave left as a double holding the
                            // quotient, even when the division is exact.
                            if (ScalarFactory.ScalarToDouble(right) == 0d)
                                throw ScriptException.CreateVariableError("division by zero!", right);
                            ScalarFactory.SetDoubleValue(left, ScalarFactory.ScalarToDouble(left)
                                                    / ScalarFactory.ScalarToDouble(right));
                        }
                        return left;
                }
            }

            // Reached for a non-scalar left operand, for a Kind with no case here, for Subtract,
            // Multiply or Divide when no rule matched, and for Add when no rule matched and
            // rightItem is null.
            return null;
        }

        /// <summary>
        /// Tries to read the node's Engine as a number first and only then as a string, using a
        /// fresh Evaluator for each call. A numeric literal is always built from a double through
        /// ScalarFromDouble. If neither attempt succeeds the result is null.
        /// </summary>
        internal static Item EvaluateLiteral(CalculationNode node)
        {
            var evaluator = new Evaluator();

            if (evaluator.TryResolve(node.Engine))
                return ScalarFactory.ScalarFromDouble(evaluator.PopNumber());

            if (!evaluator.TryBuildString(node.Engine, out string text))
                return null;
            else
                return ScalarFactory.StringScalar(text);
        }

        /// <summary>
        /// A missing subscript resets the variable to the None type; a scalar subscript copies its
        /// value into the variable, and other item kinds leave it unchanged.
        /// </summary>
        internal static Item EvaluateAssignment(VariableReference node)
        {
            try
            {
                var subscript = node.Subscript?.ResolveSelf();

                if (subscript == null)
                    node.Variable.ScalarType = Phase.None;
                else switch (subscript)
                    {
                        case Scalar scalar:
                            ScalarFactory.CopyScalarValue(node.Variable, scalar);
                            break;
                    }
            }
            catch (Exception exception)
            {
                throw exception;
            }

            // The variable node itself is returned in every case, so the caller gets the same
            // object that was updated.
            return node.Variable;
        }

        /// <summary>
        /// Evaluates Parent and uses it in one of two ways. A list parent has its children copied
        /// into node.List, which is then returned. A scalar parent serves as an index, and a valid
        /// index returns that element of node.List. An index that TryGetIndex rejects, or any other
        /// parent kind, returns the list itself.
        /// </summary>
        internal static Item EvaluateListIndex(ListReference node)
        {
            var parent = node.Parent.ResolveSelf();

            if (parent is GroupItem group)
                ListFactory.ReplaceItems(node.List, group.Children, true);
            else if (parent is Scalar scalar)
            {
                if (ListFactory.TryGetIndex(node.List, scalar, out int index))
                    return node.List.Children[index];
            }

            return node.List;
        }

        /// <summary>
        /// Works like the list version but for records. A map parent merges its members into
        /// node.Record. A scalar parent is turned into text and used as a key, returning the member
        /// when present. A missing Parent, a null text key or an absent key all return the record
        /// itself.
        /// </summary>
        internal static Item EvaluateDictionaryIndex(RecordReference node)
        {
            if (node.Parent != null)
            {
                var parent = node.Parent.ResolveSelf();

                if (parent is MapValue map)
                    MapMerger.MergeEntries(node.Record, map.Members, true);
                else if (parent is Scalar scalar)
                {
                    var key = ScalarFactory.ScalarToText(scalar);

                    if (key != null)
                        if (node.Record.Members.ContainsKey(key))
                            return node.Record.Members[key];
                }
            }

            return node.Record;
        }

        /// <summary>
        /// Evaluates Operand only when IsNegated, and does so before any scope marking. Kind
        /// selects which ScopeWalker routine marks Owner. The operand's value is returned when it
        /// was evaluated, and null otherwise.
        /// </summary>
        internal static Item ExecuteOutput(UnaryExpression node)
        {
            Item result = null;
            if (node.IsNegated) result = node.Operand.ResolveSelf();

            switch (node.Kind)
            {
                case Stage.Begin:
                    ScopeWalker.MarkUpward(node.Owner);
                    break;

                case Stage.Middle:
                    ScopeWalker.MarkScope(node.Owner);
                    break;

                case Stage.End:
                    ScopeWalker.MarkToBoundary(node.Owner);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Binds the arguments and then runs the named scope. Each binding writes its evaluated
        /// value into the RuntimeValues slot at the atom's Ordinal. That slot must already hold an
        /// item, because its IsDefault flag is cleared before the value's kind is checked. A value
        /// that is not a scalar, list or map, including a missing one, sets IsDefault back to true
        /// and leaves the slot's content alone.
        /// </summary>
        internal static Item EvaluateFunctionCall(Scope node)
        {
            Sequence sequence;
            foreach (var binding in node.Bindings)
            {
                var atom = binding.Key;
                var value = binding.Value?.ResolveSelf();
                var current = SymbolTable.RuntimeValues[atom.Ordinal];

                SymbolTable.RuntimeValues[atom.Ordinal].IsDefault = false;

                switch (value)
                {
                    // A scalar argument is copied by value. It goes into the existing scalar,
                    // which keeps its identity, or into a new Scalar that replaces a slot of
                    // another kind.
                    case Scalar scalar:
                        switch (current)
                        {
                            case Scalar currentScalar:
                                ScalarFactory.CopyScalarValue(currentScalar, scalar);
                                break;

                            default:
                                var newScalar = new Scalar();
                                ScalarFactory.CopyScalarValue(newScalar, scalar);
                                SymbolTable.RuntimeValues[atom.Ordinal] = newScalar;
                                break;
                        }
                        break;

                    // An existing list slot receives the argument's Children directly. A slot of
                    // another kind is replaced by a new list filled through ReplaceItems.
                    case GroupItem group:
                        switch (current)
                        {
                            case GroupItem currentGroup:
                                currentGroup.Children = group.Children;
                                break;

                            default:
                                var newGroup = new GroupItem();
                                ListFactory.ReplaceItems(newGroup, group.Children, false);
                                SymbolTable.RuntimeValues[atom.Ordinal] = newGroup;
                                break;
                        }
                        break;

                    // Maps follow the same pattern as lists. Members are assigned directly to an
                    // existing map, or merged into a new map that replaces the slot.
                    case MapValue map:
                        switch (current)
                        {
                            case MapValue currentMap:
                                currentMap.Members = map.Members;
                                break;

                            default:
                                var newMap = new MapValue();
                                MapMerger.MergeEntries(newMap, map.Members, false);
                                SymbolTable.RuntimeValues[atom.Ordinal] = newMap;
                                break;
                        }
                        break;

                    default:
                        SymbolTable.RuntimeValues[atom.Ordinal].IsDefault = true;
                        break;
                }
            }

            // The scope is looked up by name only after all bindings are written. Its Lookup is
            // set to this call node before it is evaluated, and its result becomes the call's
            // result.
            sequence = SymbolTable.Executor.Scopes[node.Name].Slot;
            sequence.Lookup = node;

            return sequence.ResolveSelf();
        }

        /// <summary>
        /// Evaluates every argument from left to right, using Item.Default for a null argument
        /// node, and passes the list to the builtin named by the node.
        /// </summary>
        internal static Item EvaluateListLiteral(FunctionCall node)
        {
            var arguments = new List<Item>();

            foreach (var argument in node.Arguments)
                arguments.Add(argument?.ResolveSelf() ?? Item.Default);

            return Builtins.CallBuiltin(node.Name, arguments);
        }

        /// <summary>
        /// An IsArray node gives null without testing Place. Otherwise the condition picks a side,
        /// but that side is evaluated only when its flag allows it: the true side needs IsLocal and
        /// the false side needs IsGlobal. When the chosen side's flag is off, the result is null.
        /// </summary>
        internal static Item EvaluateConditional(AssignStatement node)
        {
            if (node.IsArray) return null;

            var holds = node.Place.IsSatisfied();

            if (holds && node.IsLocal) return node.Left.ResolveSelf(); // true
            else if (!holds && node.IsGlobal) return node.Right.ResolveSelf(); // false
            else return null;
        }

        /// <summary>
        /// Applies the same selection rule as EvaluateConditional to ThenOperand and ElseOperand.
        /// </summary>
        internal static Item EvaluateBranch(IfStatement node)
        {
            if (node.IsArray) return null;

            var holds = node.Place.IsSatisfied();

            if (holds && node.IsLocal) return node.ThenOperand.ResolveSelf(); // true
            else if (!holds && node.IsGlobal) return node.ElseOperand.ResolveSelf(); // false
            else return null;
        }

        /// <summary>
        /// Three modes are checked in order. IsEnabled empties node.List, a non-generator copies
        /// ParameterTypes into it, and a generator evaluates Body and adds what that returns. A
        /// list result is spread into node.List, or appended as one cloned element when
        /// IsReturning. A map result is appended as a clone only when IsReturning, and any other
        /// result adds nothing. node.List is returned in every mode.
        /// </summary>
        internal static Item EvaluateListAppend(FunctionDeclaration node)
        {
            if (node.IsEnabled) node.List.Children.Clear();
            else if (!node.IsGenerator) ItemCloner.CopyListInto(
                node.List, node.ParameterTypes);
            else
            {
                var result = node.Body.ResolveSelf();

                if (result is GroupItem group)
                {
                    if (!node.IsReturning)
                        ItemCloner.CopyListInto(node.List, group.Children);
                    else
                        node.List.Children.Add(ItemCloner.CloneList(group));
                }
                else if (node.IsReturning && result is MapValue map)
                    node.List.Children.Add(ItemCloner.CloneMap(map));
            }

            return node.List;
        }

        /// <summary>
        /// Applies the same choice to every list in Items: IsEnabled clears each one, and otherwise
        /// ParameterTypes are copied into each. Always returns null.
        /// </summary>
        internal static Item EvaluateListClear(BlockStatement node)
        {
            node.Items.ForEach((group) =>
            {
                if (node.IsEnabled) group.Children.Clear();
                else ItemCloner.CopyListInto(group, node.ParameterTypes);
            });

            return null;
        }

        /// <summary>
        /// Returns the element at the index the node computes, or null when TryGetIndex fails.
        /// </summary>
        internal static Item EvaluateListFind(SlotReference node)
        {
            if (node.TryGetIndex(out int index))
                return node.List.Children[index];
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Performs a list operation chosen by flags. Without IsAssigned it pushes (IsDeferred),
        /// removes (IsCached) or clears (IsDirty). With IsAssigned it updates, inserts or removes
        /// at the index from TryGetIndex.
        /// </summary>
        internal static Item EvaluateListAddRemove(IndirectReference node)
        {
            var list = node.List; //terms
            var operand = node.Operand; //term

            Item value = null; // term's evaluated value
            bool hasOperand
                //condition
                = operand != null;
            
            // The operand's value is cloned before any branch runs, so what goes into the list is
            // a clone. In removal the clone serves only as the value to match.
            if (hasOperand) value = ItemCloner.CloneItem(operand.ResolveSelf());
            
            if (!node.IsAssigned)
            {
                // Push appends value even when there was no operand, in which case the appended
                // element is null.
                if (node.IsDeferred)
                    list.Children.Add(value); //push
                else if (node.IsCached)
                {
                    // Removal from an empty list does nothing and returns value.
                    if (list.Children.Count > 0)
                    {
                        if (hasOperand)
                        {
                            // With a scalar operand, the first element whose field for the
                            // operand's type equals the operand's value is the one removed.
                            // Candidates need only be scalars. Bool operands have no case, so no
                            // match is searched for them.
                            if (value is Scalar scalar)
                            {
                                bool removed = false;
                                Item match = null;

                                switch (scalar.ScalarType)
                                {
                                    case Phase.Int:
                                        match = list.Children.Find(candidate =>
                                            candidate is Scalar other && other.IntValue == scalar.IntValue);
                                        break;
                                    case Phase.BigInt:
                                        match = list.Children.Find(candidate =>
                                            candidate is Scalar other && other.BigIntValue == scalar.BigIntValue);
                                        break;
                                    case Phase.Double:
                                        match = list.Children.Find(candidate =>
                                            candidate is Scalar other && other.DoubleValue == scalar.DoubleValue);
                                        break;
                                    case Phase.String:
                                        match = list.Children.Find(candidate =>
                                            candidate is Scalar other && other.StringValue == scalar.StringValue);
                                        break;
                                }

                                // A matched element is removed and returned, and Item.Default is
                                // returned only if Remove reports failure. With no match, or a
                                // non-scalar operand, control goes on to return the operand's
                                // clone.
                                if (match != null)
                                {
                                    try
                                    {
                                        removed = list.Children.Remove(match);
                                    }
                                    catch { }

                                    return removed ? match : Item.Default;
                                }
                            }
                        }
                        else
                        {
                            // Without an operand, removal takes from the front, queue style: the
                            // first element is removed and returned.
                            Item first = list.Children[0];
                            try
                            {
                                list.Children.RemoveAt(0);
                            }
                            catch { }

                            return first;
                        }
                    }
                }
                else if (node.IsDirty)
                    list.Children.Clear();
            }
            else
            {
                // The indexed forms run only when TryGetIndex succeeds. Otherwise nothing changes
                // and value is returned.
                if (node.TryGetIndex(out int index))
                {
                    // With IsResolved off, the element at index is replaced by value. With it on,
                    // IsDeferred inserts value before index and IsCached removes and returns the
                    // element at index. A failed RemoveAt is reported as an index error for
                    // node.List.
                    if (!node.IsResolved) list.Children[index] = value; // update
                    else if (node.IsDeferred)
                        list.Children.Insert(index, value); // insert
                    else if (node.IsCached)
                    {
                        if (list.Children.Count > 0)
                        {
                            var removedItem = list.Children[index];
                            try
                            {
                                list.Children.RemoveAt(index);
                            }
                            catch
                            {
                                throw ScriptException.CreateIndexError(node.List, index);
                            }

                            return removedItem;
                        }
                    }
                }
            }

            // Push, update, insert and every case that changed nothing return the cloned operand
            // value, which is null when there was no operand.
            return value;
        }

        /// <summary>
        /// Runs the loop body once per record member. Before each pass the key is written as a
        /// string into the scalar at ItemsById[keyId], and the member's value is copied into the
        /// item at ItemsById[valueId]. Members that are maps match no case, so the body is not run
        /// for them.
        /// </summary>
        internal static Item EvaluateDictionaryLoop(RecordFieldNode node)
        {
            var loop = node.Slot;
            var record = node.Record;
            var keyId = node.Key.Height;
            var valueId = node.Value.Height;
            Item result = null;

            // KeepLast is cleared first, so a value left from an earlier run does not end this
            // loop at once. Once it or ScriptHost.ExitRequested is true, the next entry is not
            // visited.
            loop.KeepLast = false;

            foreach (var entry in record.Members)
            {
                if (!loop.KeepLast && !ScriptHost.ExitRequested)
                {
                    ScalarFactory.SetStringValue(SymbolTable.ItemsById[keyId] as Scalar, entry.Key);

                    switch (entry.Value)
                    {
                        case Scalar scalar:
                            ScalarFactory.CopyScalarValue(
                                SymbolTable.ItemsById[valueId] as Scalar, scalar);
                            result = loop.ResolveSelf();
                            break;

                        case GroupItem group:
                            ListFactory.ReplaceItems(
                                SymbolTable.ItemsById[valueId] as GroupItem, group.Children, true);
                            result = loop.ResolveSelf();
                            // A list member is copied into the loop variable, the body runs, and
                            // then the loop variable's children are copied back into the member.
                            // This way, changes the body makes to the list reach the record.
                            ListFactory.ReplaceItems(group, (
                                SymbolTable.ItemsById[valueId] as GroupItem).Children, true);
                            break;
                    }
                }
                else break;
            }

            // The result is that of the last pass that ran, or null when no pass ran.
            return result;
        }

        /// <summary>
        /// IsEmpty clears node.Map, and otherwise the map is filled from node.Items. The map itself
        /// is returned. EvaluatePropertyAssign calls this method to fill a map property from its
        /// Body.
        /// </summary>
        internal static Item EvaluateObjectClear(BlockNode node)
        {
            if (node.IsEmpty)
                node.Map.Members.Clear();
            else ItemCloner.FillMapFromPairs(node.Map, node.Items);

            return node.Map;
        }

        /// <summary>
        /// With IsEmpty, every map in Entries is emptied. Otherwise each entry of Items is
        /// evaluated by position, and non-scalar results are skipped. For a scalar, each child's
        /// slot at the same position names an ItemsById scalar; that scalar receives a copy of the
        /// value and is stored in the child's map under the slot's Name. Each child must have at
        /// least as many Items as node.Items.
        /// </summary>
        internal static Item EvaluateObjectForEach(ListNode node)
        {
            if (node.IsEmpty)
                node.Entries.ForEach(entry => entry.Members.Clear());
            else for (var index = 0; index < node.Items.Count; index++)
                    if (node.Items[index].Record.ResolveSelf() is Scalar value)
                        node.Children.ForEach(child =>
                        {
                            var slot = child.Items[index];
                            if (SymbolTable.ItemsById[slot.Id] is Scalar target)
                            {
                                ScalarFactory.CopyScalarValue(target, value);
                                child.Map.Members[slot.Name] = target;
                            }
                        });

            return null;
        }

        /// <summary>
        /// With IsReference and a source that resolves to a map, the source's members are merged
        /// into node.Map and the map is returned. In every other case, including a reference whose
        /// source is not a map, the node's text is used as a key. A null key or an absent key gives
        /// null.
        /// </summary>
        internal static Item EvaluatePropertyGet(ExpressionNode node)
        {
            if (node.IsReference
            && node.Source.ResolveSelf() is MapValue source
            )
            {
                MapMerger.MergeEntries(node.Map, source.Members, true);
                return node.Map;
            }
            else
            {
                var key = node.GetText();

                if (key != null && node.Map.Members.ContainsKey(key))
                    return node.Map.Members[key];
                else
                    return null;
            }
        }

        /// <summary>
        /// A reference source that already holds a map under key takes a shortcut: that map's
        /// members are merged into node.Map, which is returned. Otherwise a non-null value is
        /// stored under key by kind. The existing member is reused when present, or a new one named
        /// after the key is created, and the value is copied or merged into it. Returns the
        /// evaluated value, or null when there was no operand.
        /// </summary>
        internal static Item EvaluatePropertySet(OperatorNode node)
        {
            var owner = node.Map;
            var value = node.Operand?.ResolveSelf();
            bool hasValue = value != null;

            var key = node.GetText();

            if (node.IsReference
            && node.Source.ResolveSelf() is MapValue source
            && hasValue && key != null && source.Members.ContainsKey(key)
            )
            {
                var existing = source.Members[key];
                if (existing is MapValue existingMap)
                {
                    MapMerger.MergeEntries(node.Map, existingMap.Members, true);
                    return node.Map;
                }
            }

            if (hasValue)
            {
                switch (value)
                {
                    case Scalar scalar:
                        Scalar targetScalar;
                        if (!owner.Members.ContainsKey(key))
                            owner.Members.Add(key, targetScalar = new Scalar(key));
                        else targetScalar = owner.Members[key] as Scalar;

                        ScalarFactory.CopyScalarValue(targetScalar, scalar);
                        break;

                    case GroupItem group:
                        GroupItem targetGroup;
                        if (!owner.Members.ContainsKey(key))
                            owner.Members.Add(key, targetGroup = new GroupItem(key));
                        else targetGroup = owner.Members[key] as GroupItem;

                        ListFactory.ReplaceItems(targetGroup, group.Children, true);
                        break;

                    case MapValue map:
                        MapValue targetMap;
                        if (!owner.Members.ContainsKey(key))
                            owner.Members.Add(key, targetMap = new MapValue(key));
                        else targetMap = owner.Members[key] as MapValue;

                        MapMerger.MergeEntries(targetMap, map.Members, true);
                        break;
                }
            }

            return value;
        }

        /// <summary>
        /// Assigns a property through a target item; when no target is given, a new one of the
        /// value's kind is made, a scalar one starting as None.
        /// </summary>
        internal static Item EvaluatePropertyAssign(BranchNode node)
        {
            var owner = node.Map;
            var value = node.Operand?.ResolveSelf();
            bool hasValue = value != null;

            var key = node.GetText();
            // Condition supplies the item to store through. When both the target and the value are
            // missing, no target is made and nothing is stored.
            var target = node.Condition?.ResolveSelf();

            if (target == null)
            {
                switch (value)
                {
                    case Scalar _:
                        target = new Scalar(value.Name)
                        {
                            ScalarType = Phase.None
                        };
                        break;
                    case GroupItem _:
                        target = new GroupItem(value.Name);
                        break;
                    case MapValue _:
                        target = new MapValue(value.Name);
                        break;
                }
            }

            // A scalar target accepts a scalar value or no value at all; with no value the target
            // is stored as it is. If the target is linked to a stored item through a positive
            // Height, that stored scalar itself becomes the entry in owner. Otherwise a clone of
            // the target is stored.
            if (target is Scalar targetScalar
            && (!hasValue || value is Scalar))
            {
                if (hasValue) ScalarFactory.CopyScalarValue(targetScalar, value as Scalar); // value
                if (targetScalar.Height > 0)
                    MapMerger.AddEntry(owner, key, SymbolTable.ItemsById[targetScalar.Height] as Scalar);
                else
                    MapMerger.AddEntry(owner, key, ItemCloner.CloneScalar(targetScalar));
            }
            else if (target is GroupItem targetGroup && value is GroupItem group)
            {
                // A list target is added to owner as the same object, and only then is it filled
                // with the value's children.
                MapMerger.AddEntry(owner, key, targetGroup);
                ListFactory.ReplaceItems(targetGroup, group.Children, true);
            }
            else if (target is MapValue targetMap)
            {
                // A map target is registered first and then filled. With a Body it is filled
                // through EvaluateObjectClear, and otherwise by merging a map value. Any other
                // value leaves it as it was.
                MapMerger.AddEntry(owner, key, targetMap);
                if (node.Body != null) EvaluateObjectClear(node.Body);
                else if (value is MapValue map)
                    MapMerger.MergeEntries(targetMap, map.Members, true);
            }

            return value;
        }

        /// <summary>
        /// Removes a property and returns a clone of its old value, or null when the key is absent.
        /// A scalar linked to a stored item also resets that item to None.
        /// </summary>
        internal static Item EvaluatePropertyRemove(ValueNode node)
        {
            var owner = node.Map;
            var key = node.GetText();
            Item removed = null;

            if (owner.Members.ContainsKey(key))
            {
                var existing = owner.Members[key];
                // The clone is taken before the entry is removed, so the caller gets a copy of the
                // old value instead of the live object.
                removed = ItemCloner.CloneItem(owner.Members[key]);
                owner.Members.Remove(key);
                switch (existing)
                {
                    // Only scalars with a positive Height have a linked stored item. Other removed
                    // values need no further update.
                    case Scalar scalar when scalar.Height > 0:
                        (SymbolTable.ItemsById[scalar.Height] as Scalar).ScalarType = Phase.None;
                        break;
                }
            }
            return removed;
        }

        /// <summary>
        /// Uses the same redirect order as ResolveReference, but for scalars. A locked scalar reads
        /// RuntimeValues at its Width, and a scalar that is not visible and has a nonzero Height
        /// reads ItemsById at that Height. A visible scalar is returned as itself even when it has
        /// a Height.
        /// </summary>
        internal static Item EvaluateScalar(Scalar scalar)
        {
            if (scalar.IsLocked) return SymbolTable.RuntimeValues[scalar.Width];
            if (!scalar.IsVisible && scalar.Height != 0)
                return SymbolTable.ItemsById[scalar.Height];
            return scalar;
        }

        /// <summary>
        /// Converts an evaluated item into a scalar, as the for loop does for its limit. A Scalar
        /// goes through ScalarFactory.ResolveScalar. Any other item counts only if it is locked and
        /// its RuntimeValues slot holds a scalar; otherwise a variable error is thrown.
        /// </summary>
        internal static Scalar ToScalar(Item item)
        {
            switch (item)
            {
                case Scalar scalar:
                    return ScalarFactory.ResolveScalar(scalar);

                default:
                    if (item.IsLocked && SymbolTable.RuntimeValues[item.Width] is Scalar value)
                        return value;
                    else
                        throw ScriptException.CreateVariableError("variable type not applicable!", item);
            }
        }

        /// <summary>
        /// Counts the node's Variable from 0 up to, but not including, the limit, running the body
        /// once per value. The limit is taken once before the first pass, either from Reference or
        /// by evaluating Source. With a limit of 3 the body runs with the counter at 0, 1 and 2.
        /// After the third pass the counter reaches 3 and the comparison ends the loop.
        /// </summary>
        internal static Item EvaluateForLoop(VariableAssignment node)
        {
            var loop = node.Slot;
            var counter = node.Variable; counter.IntValue = 0;
            var limit = node.IsReference ?
                node.Reference : ToScalar(node.Source.ResolveSelf());
            loop.KeepLast = false;

            Item result = null;

            // KeepLast and ScriptHost.ExitRequested can end the loop early. The counter is
            // incremented after each pass, so the body sees the value before the increment. The
            // result is the last body result, or null if the body never ran.
            while (counter < limit && !loop.KeepLast && !ScriptHost.ExitRequested)
            {
                result = loop.ResolveSelf();
                counter.IntValue++;
            }

            return result;
        }

        /// <summary>
        /// Without an initializer, the body repeats until KeepLast or ScriptHost.ExitRequested is
        /// set. With one, the node's Variable is set true before the loop so it holds true when
        /// first tested. The loop then continues while that scalar stays truthy, so it ends only
        /// when the value changes, KeepLast is set, or exit is requested.
        /// </summary>
        internal static Item EvaluateWhileLoop(Declaration node)
        {
            var loop = node.Slot;
            Item result = null;
            loop.KeepLast = false;

            if (!node.HasInitializer)
            {
                while (!loop.KeepLast && !ScriptHost.ExitRequested)
                    result = loop.ResolveSelf();
            }
            else
            {
                var condition = node.Variable;
                condition.BoolValue = true;
                while (ScalarFactory.ScalarIsTruthy(condition) && !loop.KeepLast && !ScriptHost.ExitRequested)
                {
                    result = loop.ResolveSelf();
                }
            }

            return result;
        }

        /// <summary>
        /// Runs the loop body once per element of List. Each scalar, list or map element is copied
        /// into the loop variable at ItemsById[valueId] before its pass. Unlike the dictionary
        /// loop, nothing is copied back into the element afterwards. Elements of other kinds,
        /// including null ones, are skipped without running the body.
        /// </summary>
        internal static Item EvaluateListForEach(ListAddNode node)
        {
            var loop = node.Slot;
            var list = node.List;
            var valueId = node.Value.Height;
            Item result = null;

            loop.KeepLast = false;

            foreach (var element in list.Children)
            {
                if (!loop.KeepLast && !ScriptHost.ExitRequested)
                {
                    switch (element)
                    {
                        case Scalar scalar:
                            ScalarFactory.CopyScalarValue(
                                SymbolTable.ItemsById[valueId] as Scalar, scalar);
                            result = loop.ResolveSelf();
                            break;

                        case GroupItem group:
                            ListFactory.ReplaceItems(
                                SymbolTable.ItemsById[valueId] as GroupItem, group.Children, true);
                            result = loop.ResolveSelf();
                            break;

                        case MapValue map:
                            MapMerger.MergeEntries(
                                SymbolTable.ItemsById[valueId] as MapValue, map.Members, true);
                            result = loop.ResolveSelf();
                            break;
                    }
                }
                else break;
            }

            return result;
        }
    }
}
