/*
 * Represents one parsed token as a Cell: its source text, many classification flags, and a payload
 * that readers choose by flag. The payload can be an Expression in Content, a Symbol in Reference,
 * a ModuleBase in Tag, or an index into SymbolTable.RuntimeValues. Each Set method stores its
 * payload and raises HasContent along with the matching kind flag. None of them clears flags set
 * earlier. ToText, ContentOrRef and ItemOrEmpty each test the flags in their own order, so one
 * cell can read differently through each.
 */
using System.Collections.Generic;

namespace till.runtime
{
    internal class Cell
    {
        internal LinkedListNode<Cell> LinkNode;

        internal List<GroupItem> ListItems;
        internal List<MapValue> MapItems;

        internal Clause Kind;

        internal bool HasContent;
        internal bool IsArrow;
        /// <summary>
        /// SetText fills this by casting text.Length to byte, so a length above 255 does not fit
        /// unchanged.
        /// </summary>
        internal byte TextLength;

        internal bool IsDot;
        internal bool IsComma;
        internal bool IsOpenParen;

        internal bool IsCloseParen;
        internal bool IsPlus;
        internal bool IsMinus;
        internal bool IsMultiply;
        internal bool IsDivide;
        internal bool IsBinaryArithmetic;
        internal bool IsArithmetic;
        internal bool IsOpenBracket;
        internal bool IsCloseBracket;

        internal bool IsOpenBrace;
        internal bool IsCloseBrace;
        internal bool IsOpener;
        internal bool IsTitle;
        internal bool IsAuthor;
        internal bool IsTrue;
        internal bool IsFalse;

        internal bool IsChevron;
        internal bool IsTilde;
        internal bool IsSeparator;
        internal bool IsLeftArrow;
        internal bool IsMiddle;
        internal bool IsRightArrow;
        internal bool IsQuestion;
        internal bool IsDoubleRightArrow;
        internal bool IsElseMarker;
        internal bool IsStageMarker;
        internal bool IsBegin;
        internal bool IsEnd;

        internal Pane ComparisonZone;
        internal bool IsComparison;
        internal bool IsEquality;

        internal Group OperatorGroup;
        internal bool IsIndexed;
        /// <summary>
        /// Position in SymbolTable.RuntimeValues; it is read only while IsIndexed is set, which
        /// SetIndex does.
        /// </summary>
        internal int Index;

        internal bool IsMemberField;
        internal bool IsQualified;

        internal bool IsScalar;
        internal bool IsConstantScalar;
        internal bool IsList;
        internal bool IsMap;

        internal string Label;
        internal string Key;
        internal Item Parent;
        internal bool IsListMember;
        internal bool IsMapMember;
        internal bool IsScalarMember;

        internal bool IsCommandRef;
        internal bool IsTagged;
        internal bool IsChained;

        internal string Source;
        internal bool IsTypedContent;
        internal bool IsBuiltin;
        internal bool IsReference;

        internal bool IsInline;
        internal bool IsDeferred;
        internal bool IsExported;

        // Constructors
        internal Cell(bool hasContent) => this.HasContent = hasContent;

        /// <summary>
        /// The text constructor defaults hasContent to true; FromText passes false so that ToText
        /// falls back to the text.
        /// </summary>
        internal Cell(string text, bool hasContent = true) : this(hasContent) => SetText(text);

        /// <summary>
        /// Builds a content-less cell from raw text, trimmed first when asked; ToText then returns
        /// the truncated Text.
        /// </summary>
        internal static Cell FromText(string text, bool trim = false)
        {
            if (trim)
                text = text.Trim();

            return new Cell(text, false);
        }

        /// <summary>
        /// Content holds the string with its quotes stripped, while Text keeps the original
        /// spelling. ToText takes the IsScalar branch, so it shows Content.ToText(), which quotes
        /// strings again.
        /// </summary>
        internal static Cell FromScalarText(string text)
        {
            Cell cell = new Cell(true)
            {
                IsScalar = true,
                IsConstantScalar = true,
                Content = ScalarFactory.StringScalar(TextRules.StripQuotes(text))
            };
            cell.SetText(text);
            return cell;
        }

        internal Expression Content = null;
        internal Symbol Reference = null;
        internal BlockNode Extra = null;
        internal string Text = "";
        internal ModuleBase Tag = null;

        /// <summary>
        /// Tests run in a fixed order: no content, scalar, reference, tag, then plain text. A cell
        /// with both IsScalar and IsReference set shows its scalar. A cell that is only indexed
        /// falls through to Text.
        /// </summary>
        public string ToText()
        {
            if (!HasContent)
                return ValueFormatter.Truncate(Text);
            else if (IsScalar)
                return Content.ToText();
            else if (IsReference)
                return Reference.Name;
            else if (IsTagged)
                return Tag.ToText();
            else
                return ValueFormatter.Truncate(Text);
        }

        internal void SetText(string text)
        {
            Text = text;
            TextLength = (byte)text.Length;
        }

        /// <summary>
        /// Indexed cells win, then Content unless IsReference is set. A reference is looked up by
        /// its name in the executor's scopes at each read, so it always gives the current binding.
        /// </summary>
        internal Expression ContentOrRef
        {
            get
            {
                return (IsIndexed)
                    ? SymbolTable.RuntimeValues[Index]
                    : (!IsReference)
                    ? Content
                    : SymbolTable.Executor.Scopes[Reference.Name];
            }
        }

        /// <summary>
        /// References are ignored here. Content that is not an Item gives Item.Default instead of
        /// null.
        /// </summary>
        internal Item ItemOrEmpty
        {
            get
            {
                return (IsIndexed)
                    ? SymbolTable.RuntimeValues[Index]
                    : (Content is Item item) ? item : Item.Default;
            }
        }

        internal Item ItemOrNull => (Content != null && Content is Item item) ? item : null;

        internal Scalar ScalarValue => (IsScalar) ? Content as Scalar : null;

        internal GroupItem ListValue => (IsList) ? Content as GroupItem : null;

        internal MapValue MapValue => (IsMap) ? Content as MapValue : null;

        /// <summary>
        /// Checks only the runtime type of Content. Unlike ScalarValue, it ignores the IsScalar
        /// flag.
        /// </summary>
        internal bool TryGetScalar(out Scalar scalar) => (scalar = Content as Scalar) != null;

        internal bool HoldsScalar => IsScalar || (Content != null && Content is Scalar);

        /// <summary>
        /// Leaves Content untouched. Readers that check IsIndexed first never see Content once this
        /// is set.
        /// </summary>
        internal void SetIndex(int index)
        {
            this.Index = index;
            this.HasContent = this.IsIndexed = true;
        }

        /// <summary>
        /// Raises no kind flag, unlike SetScalar, SetList and SetMap, so ScalarValue, ListValue and
        /// MapValue give null for this content.
        /// </summary>
        internal void SetItem(Item item) => SetContent(item);

        internal void SetScalar(Scalar scalar)
        {
            IsScalar = true;
            SetContent(scalar);
        }

        internal void SetList(GroupItem list)
        {
            IsList = true;
            SetContent(list);
        }

        internal void SetMap(MapValue map)
        {
            IsMap = true;
            SetContent(map);
        }

        internal void SetReference(Symbol reference)
        {
            this.Reference = reference;
            HasContent = IsReference = true;
        }

        /// <summary>
        /// Flags from earlier calls stay set. For example, SetScalar and then SetList leaves both
        /// IsScalar and IsList true.
        /// </summary>
        internal void SetContent(Expression content)
        {
            this.Content = content;
            HasContent = true;
        }

        /// <summary>
        /// An Expression that is not a Scalar, GroupItem or MapValue stores nothing and raises only
        /// IsTypedContent.
        /// </summary>
        internal void SetContentTyped(Expression content)
        {
            IsTypedContent = true;
            if (content is Scalar scalar) SetScalar(scalar);
            else if (content is GroupItem list) SetList(list);
            else if (content is MapValue map) SetMap(map);
        }

        /// <summary>
        /// Records HasContent, IsBuiltin and the kind flag for content without storing it. Content
        /// keeps whatever it held before.
        /// </summary>
        internal void SetContentFlags(Expression content)
        {
            HasContent = IsBuiltin = true;
            if (content is Scalar) IsScalar = true;
            else if (content is GroupItem) IsList = true;
            else if (content is MapValue) IsMap = true;
        }

        internal void SetTag(ModuleBase tag)
        {
            this.Tag = tag;
            HasContent = IsTagged = true;
        }
    }
}
