/*
 * Evaluates a flat list of alternating operands and operators in two precedence passes over a
 * cloned copy, so Tokens stays intact and Calculate can run again. Each applied operator token
 * absorbs its two neighbours and keeps the partial result as its Magnitude; the last token left
 * holds the total, which is also stored in Result.
 */
namespace till.runtime
{
    internal class Calculator
    {
        internal Calculator() { }
        internal Calculator(System.Collections.Generic.LinkedList<Token> tokens) => this.Tokens = tokens;
        internal double Calculate()
        {
            double result = 0;
            System.Collections.Generic.LinkedList<Token> lst = CopyTokens();
            // first, 'multiplication' and 'division'
            for (System.Collections.Generic.LinkedListNode<Token> idx = lst.First.Next; idx != null; idx = idx?.Next)
                if (idx.Value.Operator == Group.Multiply || idx.Value.Operator == Group.Divide)
                {
                    result = idx.Value.Apply(idx.Previous.Value.Number, idx.Next.Value.Number);
                    idx.Value.Magnitude = result;
                    idx.Value.IsReference = idx.Value.IsPending = false;
                    idx.Value.IsComputed = true;
                    lst.Remove(idx.Previous);
                    lst.Remove(idx.Next);
                }
                else idx = idx?.Next;
            // second, 'addition' & 'subtraction'
            if (lst.Count > 0)
            {
                // Seeds the result with the first number, so a lone operand such as 5 returns 5
                // without entering the loop.
                result = lst.First.Value.Number;
                for (System.Collections.Generic.LinkedListNode<Token> idx = lst.First.Next; idx != null; idx = idx?.Next)
                {
                    // Continuing 2 + [12]: Apply(2, 12) gives 14, both operands are removed and
                    // only the + token remains.
                    result = idx.Value.Apply(idx.Previous.Value.Number, idx.Next.Value.Number);
                    idx.Value.Magnitude = result;
                    idx.Value.IsReference = idx.Value.IsPending = false;
                    idx.Value.IsComputed = true;
                    lst.Remove(idx.Previous);
                    lst.Remove(idx.Next);
                }
            }
            // The one surviving token is reset to None so it no longer reads as an operator.
            lst.First.Value.Operator = Group.None;
            return Result = result;
        }
        internal System.Collections.Generic.LinkedList<Token> CopyTokens()
        {
            System.Collections.Generic.LinkedList<Token> result = new System.Collections.Generic.LinkedList<Token>();
            for (System.Collections.Generic.LinkedListNode<Token> idx = Tokens.First; idx != null; idx = idx.Next) result.AddLast(idx.Value.Clone());
            return result;
        }

        internal System.Collections.Generic.LinkedList<Token> Tokens = new System.Collections.Generic.LinkedList<Token>();
        internal double Result = 0d;
    }
}
