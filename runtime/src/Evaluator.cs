/*
 * Feeds tokens from calculators into a root frame and a stack of nested frames, and collapses each
 * closed frame into one result token in the frame below. Enqueue appends tokens to RootFrame until
 * the first token with BoolValue set. That token moves everything gathered so far onto the stack
 * and switches to deferred mode. PopNumber removes and calculates the top frame, or calculates
 * RootFrame if no token ever had BoolValue set. TryBuildString instead turns a calculator's tokens
 * into text.
 */
using System.Collections.Generic;
using System.Linq;

namespace till.runtime {
    internal class Evaluator {
        public Evaluator() { }
        internal Calculator RootFrame = new Calculator();
        internal bool IsDeferred = false;
        internal Stack<Calculator> FrameStack = new Stack<Calculator>();
        /// <summary>
        /// Constants pass through as they are. A reference is enqueued only if it resolves to a
        /// number, and its double value is stored in Magnitude first. The first other token stops
        /// the loop with false, and tokens enqueued before it stay queued.
        /// </summary>
        internal bool TryResolve(Calculator calculator) {
            var resolved = true;
            foreach(var token in calculator.CopyTokens().ToList()) {
                if (token.IsConstant)
                    Enqueue(token);
                else if (token.IsReference && ScalarFactory.TryResolveNumeric(token.Reference, out var number)) {
                    token.Magnitude = ScalarFactory.ScalarToDouble(number);
                    Enqueue(token);
                } else {
                    resolved = false;
                    break;
                }
            }
            return resolved;
        }
        internal void FlushPending() {
            if(RootFrame.Tokens.Count > 0) {
                var node = RootFrame.Tokens.First;
                var frame = new Calculator();
                while(node != null) {
                    var next = node.Next;
                    RootFrame.Tokens.Remove(node);
                    frame.Tokens.AddLast(node);
                    node = next;
                }
                FrameStack.Push(frame);
            }
            IsDeferred = true;
        }
        /// <summary>
        /// Trace, with b having BoolValue set and f having IsFalse, for x, y, b, z, f: x and y go
        /// to RootFrame, b moves them into frame A and pushes an empty frame B, z joins B, and f
        /// calculates B, pops it and appends the result token to A.
        /// </summary>
        internal void Enqueue(Token token) {
            if(!IsDeferred) {
                if(!token.BoolValue)
                    RootFrame.Tokens.AddLast(token);
                else FlushPending();
            }
            if(!IsDeferred) return;
            if(token.BoolValue)
                FrameStack.Push(new Calculator());
            else if(token.IsFalse) {
                var top = FrameStack.Peek();
                // When a single frame is left, its tokens are replaced by the result token instead
                // of popping, so this branch never empties the stack.
                var isLast = FrameStack.Count == 1;
                var result = new Token(top.Calculate());
                if(isLast) {
                    top.Tokens.Clear();
                    top.Tokens.AddFirst(result);
                }
                else {
                    FrameStack.Pop();
                    FrameStack.Peek().Tokens.AddLast(result);
                }
            }
            else FrameStack.Peek().Tokens.AddLast(token);
        }
        internal double PopNumber() { return IsDeferred ? FrameStack.Pop().Calculate() : RootFrame.Calculate(); }
        /// <summary>
        /// Concatenates computed numbers and scalar references into text. Tokens with operator
        /// Add are skipped. Any other operator, or a reference that does not resolve to a Scalar,
        /// makes the result false and leaves text partly built.
        /// </summary>
        internal bool TryBuildString(Calculator calculator, out string text) {
            text = "";
            bool built = true;
            foreach(var token in calculator.Tokens.ToList()) {
                if(token.IsComputed)
                    text += "" + token.Magnitude;
                else if(token.IsReference) {
                    if(token.Reference.ResolveSelf() is Scalar scalar)
                        text += ScalarFactory.ScalarToText(scalar);
                    else {
                        built = false;
                        break;
                    }
                }
                else if(token.Operator != Group.Add) {
                    built = false;
                    break;
                }
            }
            return built;
        }
    }
}
