/*
 * A calculator token is one of four kinds chosen by constructor: a pending operator, a computed
 * number, a Scalar reference or a boolean. The flags record the kind, and Calculator rewrites an
 * operator token into a computed one once it has been applied.
 */
namespace till.runtime
{
    internal class Token
    {
        internal Token(Group operation) { this.Operator = operation; IsConstant = IsPending = true; }
        internal Token(double magnitude) { this.Magnitude = magnitude; IsConstant = IsComputed = true; }
        internal Token(Scalar reference) { this.Reference = reference; IsReference = true; }
        internal Token(bool value) { BoolValue = value; IsFalse = !BoolValue; IsBoolean = IsConstant = true; }
        /// <summary>
        /// References are re-read through the interpreter on every access, so the token follows the
        /// scalar's current value.
        /// </summary>
        internal double Number { get => IsReference ? ScalarFactory.ScalarToDouble(Interpreter.ToScalar(Reference)) : Magnitude; }
        /// <summary>
        /// Add to Divide are +, -, *, /; any other operator gives 0.
        /// </summary>
        internal double Apply(double left, double right)
        {
            switch (Operator)
            {
                case Group.Add: return left + right;
                case Group.Subtract: return left - right;
                case Group.Multiply: return left * right;
                case Group.Divide:
                    if (right != 0) return left / right;
                    throw new System.Exception("division by zero!");
                default: return 0;
            }
        }
        /// <summary>
        /// Checks IsPending first, so operator tokens keep only their operator; a token that
        /// Calculator has already marked computed clones as a plain number.
        /// </summary>
        internal Token Clone()
        {
            if (IsPending) return new Token(Operator);
            else if (IsReference) return new Token((ItemCloner.CloneScalar(Reference) as Scalar));
            else if (IsBoolean) return new Token(BoolValue);
            else return new Token(Magnitude);
        }
        internal Group Operator;
        internal double Magnitude;
        internal Scalar Reference;
        internal bool IsReference, IsConstant, IsComputed, IsPending, IsBoolean, BoolValue, IsFalse;
    }
}
