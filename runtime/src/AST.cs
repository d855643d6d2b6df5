/*
 * Syntax-tree node types whose ResolveSelf each hands the node itself to a static Interpreter
 * method, so the evaluation logic sits outside the nodes. BranchNode extends OperatorNode, which
 * with ValueNode extends ExpressionNode. ExpressionNode holds either text cached from a visible
 * scalar or a Source that is resolved each time its text is needed.
 */
using System.Collections.Generic;

namespace till.runtime {
    internal class ListNode : BlockNode {
        public ListNode() { }
        internal List<MapValue> Entries = new List<MapValue>();
        internal List<BlockNode> Children = new List<BlockNode>();
        internal override Item ResolveSelf() { return Interpreter.EvaluateObjectForEach(this); }
    }
    internal class ValueNode : ExpressionNode {
        internal ValueNode(MapValue owner) : base(owner) { }
        internal override Item ResolveSelf() { return Interpreter.EvaluatePropertyRemove(this); }
    }
    internal class BranchNode : OperatorNode {
        internal Item Condition = null;
        internal BlockNode Body;
        internal BranchNode(MapValue owner) : base(owner) { }
        internal override Item ResolveSelf() { return Interpreter.EvaluatePropertyAssign(this); }
    }
    internal class OperatorNode : ExpressionNode {
        internal OperatorNode(MapValue owner) : base(owner) { }
        internal Expression Operand = null;
        internal override Item ResolveSelf() { return Interpreter.EvaluatePropertySet(this); }
    }
    internal class ExpressionNode : Expression {
        internal MapValue Map;
        internal string Text;
        internal Expression Source;
        internal bool IsLiteral = false;
        internal bool IsReference = false;
        internal ExpressionNode(MapValue owner) { Map = owner; }
        /// <summary>
        /// Literals return the text cached by Bind. Otherwise Source is resolved on every call, and
        /// a result that is not a Scalar gives an empty string.
        /// </summary>
        internal string GetText() {
            return IsLiteral ? Text : (Source.ResolveSelf() is Scalar scalar ? ScalarFactory.ScalarToText(scalar) : "");
        }
        /// <summary>
        /// Only the Scalar branch writes IsLiteral: a visible scalar is turned into text once, and
        /// an invisible one is kept as Source. A locked Item is flagged as a reference, and any
        /// other expression becomes Source unchanged.
        /// </summary>
        internal void Bind(Expression expression) {
            if(expression is Scalar scalar)
                if(IsLiteral = scalar.IsVisible)
                    Text = ScalarFactory.ScalarToText(scalar);
                else Source = scalar;
            else if(expression is Item item && item.IsLocked) {
                IsReference = true;
                Source = item;
            }
            else Source = expression;
        }
        internal override Item ResolveSelf() { return Interpreter.EvaluatePropertyGet(this); }
    }
    internal class BlockNode : Expression {
        /// <summary>
        /// IsEmpty does not follow Items by itself, so call this after changing Items. A null list
        /// counts as empty.
        /// </summary>
        internal void UpdateEmpty() { IsEmpty = Items == null || Items.Count == 0; }
        internal MapValue Map;
        internal List<SymbolSlot> Items = new List<SymbolSlot>();
        internal bool IsEmpty = true;
        internal override Item ResolveSelf() { return Interpreter.EvaluateObjectClear(this); }
    }
}
