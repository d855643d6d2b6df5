/*
 * Turns script source into numbered ReportLine statements. The constructor scans the raw text line
 * by line into Clause objects and sorts them into Lines, Includes and PlainLines. Run then applies
 * a fixed sequence of passes to the tokens of PlainLines: each pass either splits tokens or binds
 * words, and a bound word is dropped from the clause's Words list. Included files are scanned by
 * nested ScriptCompiler instances that share loadedFiles. Their roots are chained in moduleChain
 * and merged into the outer lists and Root lookup before the remaining passes run. The constructor
 * must finish before Run, and an exception in either clears Succeeded and flushes the error log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Linq.Expressions;
using System.Resources;
using Newtonsoft.Json;

namespace till.runtime
{
    /// <summary>
    /// Each Clause carries Tokens, every cell of the line in order, and Words, the subset still
    /// awaiting meaning. The passes keep the two lists aligned by inserting split parts into both
    /// at matching positions and by removing a cell from Words once it is bound.
    /// </summary>
    class ScriptCompiler
    {
        /// <summary>The root namespace; the highest-level namespace without a name.</summary>
        internal readonly RowSplitter Root = new RowSplitter();

        // Other variables
        List<string> loadedFiles = new List<string>();
        /// <summary>
        /// Ordered modules to merge. Each included root is inserted before the node of the file
        /// that includes it, so the chain runs from the deepest dependency to Root, which stays
        /// last.
        /// </summary>
        LinkedList<RowSplitter> moduleChain = new LinkedList<RowSplitter>();

        /// <summary>A list of all preprocessing commands in the program.</summary>
        internal List<Clause> Includes = new List<Clause>();
        /// <summary>A LinkedList of all lines scanned (with cross-linked references to corresponding nodes in other lists).</summary>
        internal LinkedList<Clause> Lines = new LinkedList<Clause>();
        /// <summary>A LinkedList of the entire program after preprocessing, after parsing, and after namespaces have been crossreferenced.
        ///     Each node is a ReportLine structure, or a line of code scanned.</summary>
        internal LinkedList<ReportLine> Statements = new LinkedList<ReportLine>();
        /// <summary>A Linked List of all lines of code, where each node can be cross-referenced to appropriate nodes in other lists.</summary>
        internal LinkedList<Clause> PlainLines = new LinkedList<Clause>();
        /// <summary>A list of all module names used in the program.</summary>
        internal List<string> KnownNames = new List<string>();

        /// <summary>A boolean value for whether the file being parsed has any preprocessing commands.</summary>

        internal bool HasIncludes = false;
        /// <summary>A boolean value for whether the file being parsed has a new namespace.</summary>
        internal bool IsNamed = false;
        /// <summary>A boolean value for whether the file is being parsed successfully.</summary>
        internal bool Succeeded = true;

        /// <summary>
        /// name is null for the top-level script and holds the file name without extension for an
        /// included module. The constructor runs none of the splitting or binding passes; that is
        /// left to Run or to the including compiler.
        /// </summary>
        internal ScriptCompiler(string source, string name = null)
        {
            try
            {
                // Get list of strings from the code.
                List<string> rawLines = source.Split('\n').ToList();

                // Step 1 of parsing: Just separate each line out.
                foreach (string rawLine in rawLines)
                {
                    // line keeps its leading indentation for the Clause, while tline is trimmed on
                    // both ends and drives all the classification below.
                    string line = rawLine.TrimEnd();

                    string tline = rawLine.Trim();

                    // Lines are classified in this order: blank, '#' preprocessing, '≡', '!', then
                    // single- or two-character markers, and otherwise ordinary. A '!' line is
                    // stored as a '≡' line, so '!note' becomes '≡note' and a bare '!' becomes '≡'.
                    if (string.IsNullOrWhiteSpace(tline)) Lines.AddLast(Clause.Empty);
                    else if (tline.StartsWith("#"))
                    {
                        // Preprocessing lines go into both Includes and Lines but not into
                        // PlainLines, so none of the Run passes touch them directly.
                        Clause include = new Clause(line, tline, 1);
                        Includes.Add(include);
                        Lines.AddLast(include);
                    }
                    else if (tline.StartsWith("≡")) Lines.AddLast(new Clause(line, tline, 1));
                    else if (tline.StartsWith("!"))
                        if (tline.Length > 1) Lines.AddLast(new Clause(line, "≡" + tline.Substring(1), 1));
                        else Lines.AddLast(new Clause(line, "≡", 1));
                    else
                    {
                        // In case special parsing is needed
                        bool special;
                        // special starts true for any one-character line and is reset when the
                        // character matches no marker. A lone 'x', for example, falls through to
                        // the ordinary-line branch below.
                        if (special = (tline.Length == 1))
                        {
                            // ASCII spellings are normalised to their symbol forms before the
                            // Clause is built: '\' becomes '⇋', '%' becomes '✖' and '^' becomes
                            // 'ᐤ'.
                            if (tline == "⇋" || tline == @"\")
                            {
                                tline = "⇋";
                                Lines.AddLast(new Clause(line, tline, 2) { IsHiddenClause = true });
                            }
                            else if (tline == "✖" || tline == "%")
                            {
                                tline = "✖";
                                Clause t = new Clause(line, tline, 2) { IsCompiled = true };
                                // The Clause must have at least one token here. Its first token is
                                // flagged as the begin stage marker, which pairs with the end
                                // ('✖✖') and middle ('⇧') markers set below.
                                t.Tokens.First.Value.IsBegin = t.Tokens.First.Value.IsStageMarker = true;
                                Lines.AddLast(t);
                            }
                            else if (tline == "ᐤ" || tline == "^")
                                Lines.AddLast(new Clause(line, "ᐤ", 2) { IsConstant = true });
                            else special = false;
                        }
                        else if (special = (tline.Length == 2 || tline == "⇧"))
                        {
                            // Among two-character lines, '%%' is normalised to '✖✖' and '%~' to
                            // '⇧'; any other two-character line is treated as ordinary.
                            if (tline == "✖✖" || tline == "%%")
                            {
                                tline = "✖✖";
                                Clause t = new Clause(line, tline, 2) { IsCompiled = true };
                                t.Tokens.First.Value.IsEnd = t.Tokens.First.Value.IsStageMarker = true;
                                Lines.AddLast(t);
                            }
                            else if (tline == "⇧" || tline == "%~")
                            {
                                tline = "⇧";
                                Clause t = new Clause(line, tline, 2) { IsCompiled = true };
                                t.Tokens.First.Value.IsMiddle = t.Tokens.First.Value.IsStageMarker = true;
                                Lines.AddLast(t);
                            }
                            else special = false;
                        }
                        // Ordinary line
                        if (!special)
                        {
                            // Only ordinary lines enter PlainLines at scan time, and every pass in
                            // Run iterates PlainLines. Blank, marker, '≡' and preprocessing lines
                            // are therefore never split or bound.
                            Clause plain = new Clause(line, tline, 0);
                            Lines.AddLast(plain);
                            PlainLines.AddLast(plain);
                        }
                    }
                }

                // Handle root namespace data.
                HasIncludes = Includes.Count > 0;
                // A top-level script takes its Root tag from ScriptHost.ScriptName and sets
                // IncludeHeaders; an included module is tagged with its own file name instead.
                if (name == null)
                {
                    Root.Tag = ScriptHost.ScriptName;
                    Root.IncludeHeaders = true;
                }
                else Root.Tag = name;
                // IsNamed is true for a script with preprocessing lines and for every included
                // module. Only then are the scanned lines copied into Root, whose Rows and
                // Overflow later feed ProcessIncludes and EmitStatements.
                IsNamed = HasIncludes || name != null;
                if (IsNamed) Root.CopyFiltered(Lines);
            }
            catch (Exception ex)
            {
                // A constructor failure stays visible because Run only ever sets Succeeded to
                // false and never back to true.
                Succeeded = false;
                Logger.AppendError(ex.Message);
                Logger.FlushErrorLog();
            }
        }

        /// <summary>
        /// Runs the passes in a fixed order and returns Succeeded. The first exception stops all
        /// remaining passes.
        /// </summary>
        internal bool Run()
        {
            try
            {
                // Plus, minus and double-dash splitting run before literals are bound and before
                // general delimiter splitting. The operator checks therefore see whole words such
                // as '1E+5' or 'x-1' and leave them intact.
                SplitPlusOperators();
                SplitMinusOperators();
                SplitDoubleDashes();

                // The first literal binding runs before SplitSymbols. The second binding, after
                // ExpandReferences, covers the new word parts that SplitSymbols adds to Words.
                BindLiterals();

                SplitSymbols();
                // Definitions enter Root.Lookup before includes are merged, and the merge never
                // overwrites a key, so the root's own definitions take precedence over same-named
                // module definitions.
                ExtractDefinitions();

                // Handle preprocessing
                if (HasIncludes) ProcessIncludes();

                // References are expanded after the merge, so calls to names defined in included
                // modules are bound as well.
                ExpandReferences();

                BindLiterals();

                // Keyword classification, module tagging and grouping act on whatever words remain
                // unbound after references and literals. RemoveHiddenTokens then drops any word
                // that gained content without being removed, and EmitStatements builds the output
                // last.
                ClassifyKeywords();
                CollectKnownNames();
                BuildGroups();
                RemoveHiddenTokens();

                EmitStatements();
            }
            catch (Exception e)
            {
                Succeeded = false;
                Logger.AppendError(e.Message);
                Logger.FlushErrorLog();
            }
            return (Succeeded);
        }

        /// <summary>Handle preprocessing</summary>
        void ProcessIncludes()
        {
            // Root is placed first in the chain, and the top-level script name is recorded as
            // loaded, before the recursive overload inserts each included module ahead of Root.
            moduleChain.AddFirst(Root);
            loadedFiles.Add(ScriptHost.ScriptName);

            // Suppose the script includes A and A includes B. The chain becomes B, A, Root, so B's
            // lines land first and Root's original lines stay after all the modules.
            ProcessIncludes(moduleChain.First);

            // Each of these will track progress through the list
            LinkedListNode<RowSplitter> current = moduleChain.First;
            // lineNode and plainNode track the last row inserted into Lines and PlainLines. They
            // start at the head of each list and are null only when that list is empty, in which
            // case AddFirst is used.
            LinkedListNode<Clause> lineNode = Lines.First, plainNode = PlainLines.First;

            // These flags span all modules. Only the very first row of the first module is
            // inserted before the existing head; every later row is chained after the previous
            // one, which keeps modules in chain order. Overflow rows from every module are
            // appended at the end of both lists.
            bool firstRow = true, firstOverflow = true;

            // Stops on reaching Root, which stays last in the chain because every module is
            // inserted before an existing node. Root's own lines are already in Lines.
            while (current.Value != Root)
            {
                RowSplitter module = current.Value;

                module.Rows.ForEach(row =>
                {
                    if (firstRow)
                    {
                        firstRow = false;
                        lineNode = lineNode != null ? Lines.AddBefore(lineNode, row)
                            : Lines.AddFirst(row);
                        if (plainNode == null) plainNode = PlainLines.AddFirst(row);
                        else plainNode = PlainLines.AddBefore(plainNode, row);
                    }
                    else
                    {
                        lineNode = Lines.AddAfter(lineNode, row);
                        plainNode = PlainLines.AddAfter(plainNode, row);
                    }
                });

                module.Overflow.ForEach(row =>
                {
                    if (firstOverflow)
                    {
                        firstOverflow = false;
                        if (lineNode == null) lineNode = Lines.AddFirst(row);
                        else Lines.AddLast(row);
                        if (plainNode == null) plainNode = PlainLines.AddFirst(row);
                        else PlainLines.AddLast(row);
                    }
                    else
                    {
                        Lines.AddLast(row);
                        PlainLines.AddLast(row);
                    }
                });

                // Move definitions up to the root
                foreach (KeyValuePair<string, Symbol> kvp in module.Lookup)
                {
                    // Existing keys win: a name already defined by Root, or by a module earlier in
                    // the chain, is kept. Unlike ExtractDefinitions, no duplicate error is raised
                    // here.
                    if (!Root.Lookup.ContainsKey(kvp.Key))
                        Root.Lookup.Add(kvp.Key, kvp.Value);
                }

                current = current.Next;
            }
        }

        /// <summary>
        /// Walks this compiler's Includes and inserts a module root before node for each file that
        /// is not yet loaded and can be read. A file that cannot be read, or is already loaded, is
        /// skipped without error.
        /// </summary>
        void ProcessIncludes(LinkedListNode<RowSplitter> node)
        {
            foreach (Clause include in Includes)
            {
                // The file reference is the include Body after its first four characters, with
                // leading spaces trimmed.
                System.IO.FileInfo file = FileHelper.ResolveSourceFile(include.Body.Substring(4).TrimStart());
                string fileName = Path.GetFileNameWithoutExtension(file.FullName);
                string source = "";

                // Only if it exists
                if (!loadedFiles.Contains(fileName) && FileHelper.ReadAllText(file.FullName, out source))
                {
                    // The nested compiler receives the same loadedFiles list object. A file loaded
                    // at any depth is therefore skipped everywhere, and a cycle between included
                    // modules stops instead of repeating.
                    ScriptCompiler included = new ScriptCompiler(source, fileName) { loadedFiles = loadedFiles };

                    // Only the splitting passes, the first literal binding and the definition pass
                    // run inside the module, and its definitions go into the module's own
                    // Root.Lookup. The remaining passes run later on the merged lines in the outer
                    // compiler.
                    included.SplitPlusOperators();
                    included.SplitMinusOperators();
                    included.SplitDoubleDashes();
                    included.BindLiterals();
                    included.SplitSymbols();
                    included.ExtractDefinitions();

                    LinkedListNode<RowSplitter> added = node.List.AddBefore(node, included.Root);
                    // The name is recorded before recursing, so the module's own includes cannot
                    // load it again.
                    loadedFiles.Add(fileName);

                    // Nested includes are inserted before this module's node, which places them
                    // ahead of it in the chain.
                    if (included.HasIncludes) included.ProcessIncludes(added);
                }
            }
        }

        /// <summary>
        ///     Finds the definition marker (» or :) in each line, registers the defined name in the root lookup
        ///     and marks the words between the name and the marker as its parameters.
        /// </summary>
        internal void ExtractDefinitions()
        {
            // Find the last occurrence of a definition marker
            PlainLines.ToList().ForEach(clause =>
            {
                // Tokens are scanned from the end, so the last marker in the line is the one used.
                // Constant scalars are skipped, so a marker inside a bound literal does not count.
                LinkedListNode<Cell> node = clause.Tokens.Last;

                LinkedListNode<Cell> marker = null;
                Cell before = null, after = null;

                bool found = false;
                for (; node != null; node = node.Previous)
                {
                    Cell cell = node.Value;
                    if (!cell.IsConstantScalar)
                    {
                        // Marker on its own
                        if (cell.TextLength == 1) found = cell.Text == "»" || cell.Text == ":";
                        // Word ends in the marker
                        else if (found = cell.Text.EndsWith("»") || cell.Text.EndsWith(":"))
                        {
                            // For a word such as 'x:', the cell itself becomes the marker and 'x'
                            // is inserted before it later. 'f x: body' thus ends up as the tokens
                            // f, x, », body.
                            before = Cell.FromText(cell.Text.Remove(cell.TextLength - 1), false);
                        }
                        // Marker inside the word
                        else if ((found = cell.Text.IndexOf("»") >= 0) || (found = cell.Text.IndexOf(":") >= 0))
                        {
                            // When both markers appear, the '»' position wins over ':'. For 'a:b'
                            // the cell becomes the marker, with 'a' inserted before it and 'b'
                            // after it. A marker at index 0 yields only an after part.
                            int ind = cell.Text.IndexOf("»");
                            if (ind < 0) ind = cell.Text.IndexOf(":");

                            if (ind > 0) before = Cell.FromText(cell.Text.Remove(ind), true);
                            after = Cell.FromText(cell.Text.Substring(ind + 1), true);
                        }
                    }
                    // Found one!
                    if (found)
                    {
                        marker = node;
                        break;
                    }
                }

                // Any blocking token before the marker cancels the definition
                if (found && marker.Previous != null)
                {
                    // Tokens from the second one up to the marker are checked, and an opener among
                    // them cancels the definition. When the marker is the first or second token,
                    // the check does not run.
                    node = clause.Tokens.First.Next;
                    for (; node != marker; node = node.Next)
                    {
                        if (node.Value.IsOpener)
                        {
                            found = false;
                            break;
                        }
                    }
                }

                if (!found) return;

                Cell markerCell = marker.Value;
                clause.IsVariable = true; markerCell.IsChevron = true; markerCell.HasContent = true;

                // A ':' marker is normalised to '»', so later stages see a single spelling.
                markerCell.SetText("»");

                // node still equals marker here, because both loops above stop on it. The split
                // parts are therefore inserted directly around the marker, in Tokens and beside
                // its Words entry.
                LinkedListNode<Cell> wordNode = clause.Words.Find(marker.Value);
                if (before != null)
                {
                    clause.Tokens.AddBefore(node, before);
                    clause.Words.AddBefore(wordNode, before);
                }
                if (after != null)
                {
                    clause.Tokens.AddAfter(node, after);
                    clause.Words.AddAfter(wordNode, after);
                }
                // The name is the first token. A split 'before' part at the head, as with 'f:',
                // becomes the name itself.
                LinkedListNode<Cell> nameNode = clause.Tokens.First;
                Cell nameCell = nameNode.Value;
                nameCell.IsReference = true; nameCell.HasContent = true;

                string defName = nameCell.Text; Symbol symbol = new Symbol { Name = defName };
                nameCell.Reference = symbol;

                // Register definition
                if (Root.Lookup.ContainsKey(defName)) throw (ScriptException.CreateDuplicateFunctionError(defName));
                // A second definition of the same name in one compiler throws, which Run turns
                // into Succeeded being false.
                Root.Lookup.Add(defName, symbol);

                // Every token strictly between the name and the marker is a parameter. Each is
                // flagged IsIndexed, added as an entry of the symbol in order, and dropped from
                // Words so no later pass binds it. For 'f x y: body' the parameters are x, then y.
                LinkedListNode<Cell> paramNode = nameNode.Next;
                for (; paramNode != marker; paramNode = paramNode.Next)
                {
                    Cell param = paramNode.Value;
                    param.IsIndexed = true;

                    EntryFactory.AddEntry(symbol, param.Text);

                    // Remove from the word list
                    clause.Words.Remove(param);
                }
                clause.Owner = symbol;
                // paramNode equals the marker after the loop. IsRecursive is therefore set
                // whenever any token follows the marker, as in 'f x: body', and left false for a
                // bare 'f x:'.
                clause.IsRecursive = paramNode.Next != null;

                // Remove extra
                clause.Words.Remove(markerCell);
                // Removing the name and marker from Words leaves only the body words for the
                // binding passes.
                clause.Words.Remove(nameCell);
            });

            // Update all definitions
            if (IsNamed) Root.SplitAtMarker();
        }

        /// <summary>
        ///     Identify and mark all references to defined names in the code.
        /// </summary>
        internal void ExpandReferences()
        {
            // When no names are defined, nothing is bound. Otherwise each symbol scans every plain
            // line, so the cost grows with definitions times words. Only content-less words whose
            // text equals the name are bound, and each is removed from Words as it is bound, which
            // is why next is captured first.
            if (Root.Lookup.Count <= 0) return;

            foreach (Symbol symbol in Root.Lookup.Values)
            {
                Symbol target = symbol;
                PlainLines.ToList().ForEach(clause =>
                {
                    if (clause.Words.Count > 0)
                    {
                        LinkedListNode<Cell> next, node = clause.Words.First;
                        for (; node != null; node = next)
                        {
                            Cell cell = node.Value;
                            next = node.Next;
                            if (!cell.HasContent && cell.Text == target.Name)
                            {
                                cell.SetReference(target);
                                clause.Words.Remove(cell);
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        ///     Splits words at standalone '+' operators.
        /// </summary>
        internal void SplitPlusOperators()
        {
            // Each content-less token longer than one character is cut at '+' operators into word
            // and operator parts. The original token is then replaced in Tokens and Words by those
            // parts.
            PlainLines.ToList().ForEach(clause =>
            {
                LinkedListNode<Cell> node = clause.Tokens.First, next;
                for (; node != null; node = next)
                {
                    Cell cell = node.Value;
                    next = node.Next;

                    if (!cell.HasContent)
                    {
                        // wordNode is null when the token is no longer in Words. prevNode and
                        // prevWord are captured before removal, so the parts go where the token
                        // stood, or at the head when it was first.
                        LinkedListNode<Cell> wordNode = clause.Words.Find(cell), prevNode = node.Previous, prevWord = wordNode?.Previous;

                        string text = cell.Text;
                        int length = text.Length, last = length - 1;

                        if (length > 1)
                        {
                            int start = 0, pos = 0;
                            List<Cell> parts = new List<Cell>();

                            bool split = false, wasOperator = false, atStart = true, isOperator = false;

                            while (true)
                            {
                                isOperator = false;

                                string ch = text[pos].ToString();

                                // A '+' counts only when it is not doubled and not preceded by
                                // 'E'. So 'a+b' splits, while 'a++' and '1E+5' stay whole.
                                if (ch == "+" && (pos == last || text[pos + 1] != '+')
                                    && (pos == 0 || (text[pos - 1] != '+' && text[pos - 1] != 'E')))
                                {
                                    isOperator = true;
                                    // A segment is emitted only when characters precede the
                                    // operator since the last cut. atStart and wasOperator prevent
                                    // empty segments, as at the start of '+a' or between two
                                    // operators.
                                    if (!(atStart || wasOperator))
                                        parts.Add(Cell.FromText(text.Substring(start, pos - start), true));
                                    Cell op = new Cell(ch, true);
                                    OperatorTable.TokenMutators[ch].Transform(op);
                                    parts.Add(op);
                                    split = true;
                                }

                                pos++;
                                if (wasOperator = isOperator) start = pos;

                                if (pos == length) break;
                                else atStart = false;
                            }
                            // The trailing segment is added only when the last character was not
                            // an operator. Tracing 'a+b': at pos 1, 'a' is emitted and the '+'
                            // cell added; start becomes 2; after the loop, 'b' is added.
                            if (split && !isOperator)
                                parts.Add(Cell.FromText(text.Substring(start, pos - start), true));

                            if (split)
                            {
                                // next was taken before this replacement, so the loop resumes at
                                // the original next token. The new parts are not scanned again in
                                // this pass.
                                clause.Tokens.Remove(node);

                                if (wordNode != null) clause.Words.Remove(wordNode);
                                node = prevNode; wordNode = prevWord;

                                parts.ForEach(part =>
                                {
                                    // Parts are chained after the previous token, or placed at the
                                    // head when the split token was first.
                                    node = node != null ? clause.Tokens.AddAfter(node, part) :
                                        clause.Tokens.AddFirst(part);
                                    // Operator parts that already have content are kept out of
                                    // Words, unless they are marked IsOpener. Words holds only parts
                                    // that still need binding.
                                    if (part.HasContent && !part.IsOpener) return;
                                    wordNode = wordNode != null ? clause.Words.AddAfter(wordNode, part) :
                                        clause.Words.AddFirst(part);
                                });
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        ///     Splits words at '-' operators that are not followed by a digit or '>'.
        /// </summary>
        internal void SplitMinusOperators()
        {
            // Uses the same splitting scheme as SplitPlusOperators, with a different operator
            // test.
            PlainLines.ToList().ForEach(clause =>
            {
                LinkedListNode<Cell> node = clause.Tokens.First, next;
                for (; node != null; node = next)
                {
                    Cell cell = node.Value;
                    next = node.Next;

                    if (!cell.HasContent)
                    {
                        LinkedListNode<Cell> wordNode = clause.Words.Find(cell), prevNode = node.Previous, prevWord = wordNode?.Previous;

                        string text = cell.Text;
                        int length = text.Length, last = length - 1;

                        if (length > 1)
                        {
                            int start = 0, pos = 0;
                            List<Cell> parts = new List<Cell>();

                            bool split = false, wasOperator = false, atStart = true, isOperator = false;

                            while (true)
                            {
                                isOperator = false;

                                string ch = text[pos].ToString();

                                // A '-' counts when it ends the word or is followed by neither a
                                // digit nor '>', and is not preceded by '-' or '<'. So 'a-b'
                                // splits, while 'x-1', 'a->b' and 'a<-b' stay whole.
                                if (ch == "-" && (pos == last || (!int.TryParse(text[pos + 1].ToString(), out _) && text[pos + 1].ToString() != ">"))
                                    && !(pos != 0 && (text[pos - 1] == '-' || text[pos - 1] == '<')))
                                {
                                    isOperator = true;
                                    if (!(atStart || wasOperator))
                                        parts.Add(Cell.FromText(text.Substring(start, pos - start), true));
                                    Cell op = new Cell(ch, true);
                                    OperatorTable.TokenMutators[ch].Transform(op);
                                    parts.Add(op);
                                    split = true;
                                }

                                pos++;
                                if (wasOperator = isOperator) start = pos;

                                if (pos == length) break;
                                else atStart = false;
                            }
                            if (split && !isOperator)
                                parts.Add(Cell.FromText(text.Substring(start, pos - start), true));

                            if (split)
                            {
                                clause.Tokens.Remove(node);

                                if (wordNode != null) clause.Words.Remove(wordNode);
                                node = prevNode; wordNode = prevWord;

                                parts.ForEach(part =>
                                {
                                    node = node != null ? clause.Tokens.AddAfter(node, part) :
                                        clause.Tokens.AddFirst(part);
                                    if (part.HasContent && !part.IsOpener) return;
                                    wordNode = wordNode != null ? clause.Words.AddAfter(wordNode, part) :
                                        clause.Words.AddFirst(part);
                                });
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Splits words at '--' operators.
        /// </summary>
        internal void SplitDoubleDashes()
        {
            // Uses the same scheme again, but the operator is the pair '--', emitted as a single
            // '--' cell.
            PlainLines.ToList().ForEach(clause =>
            {
                LinkedListNode<Cell> node = clause.Tokens.First, next;
                for (; node != null; node = next)
                {
                    Cell cell = node.Value;
                    next = node.Next;

                    if (!cell.HasContent)
                    {
                        LinkedListNode<Cell> wordNode = clause.Words.Find(cell), prevNode = node.Previous, prevWord = wordNode?.Previous;

                        string text = cell.Text;
                        int length = text.Length, last = length - 1;

                        if (length > 1)
                        {
                            int start = 0, pos = 0;
                            List<Cell> parts = new List<Cell>();

                            bool split = false, wasOperator = false, atStart = true, isOperator = false;

                            while (true)
                            {
                                isOperator = false;

                                string ch = text[pos].ToString();

                                // The test needs a following '-', with pos != last keeping pos + 1
                                // in range, and no '-' just before. The first pair of a run is the
                                // one taken.
                                if (ch == "-" && pos != last && text[pos + 1] == '-'
                                    && (pos == 0 || (text[pos - 1] != '-')))
                                {
                                    isOperator = true;
                                    if (!(atStart || wasOperator))
                                        parts.Add(Cell.FromText(text.Substring(start, pos - start), true));
                                    Cell op = new Cell("--", true);
                                    OperatorTable.TokenMutators["--"].Transform(op);
                                    parts.Add(op);
                                    split = true;
                                    // The extra increment skips the second dash. Tracing 'a--b':
                                    // at pos 1, 'a' and '--' are emitted; pos advances to 3, where
                                    // start is set; 'b' is added after the loop. For '---' only
                                    // the first pair is cut, and '-' remains as the trailing part.
                                    pos++;
                                }

                                pos++;
                                if (wasOperator = isOperator) start = pos;

                                if (pos == length) break;
                                else atStart = false;
                            }
                            if (split && !isOperator)
                                parts.Add(Cell.FromText(text.Substring(start, pos - start), true));

                            if (split)
                            {
                                clause.Tokens.Remove(node);

                                if (wordNode != null) clause.Words.Remove(wordNode);
                                node = prevNode; wordNode = prevWord;

                                parts.ForEach(part =>
                                {
                                    node = node != null ? clause.Tokens.AddAfter(node, part) :
                                        clause.Tokens.AddFirst(part);
                                    if (part.HasContent && !part.IsOpener) return;
                                    wordNode = wordNode != null ? clause.Words.AddAfter(wordNode, part) :
                                        clause.Words.AddFirst(part);
                                });
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        ///     Splits words at delimiters, merging two- and four-character operators.
        /// </summary>
        internal void SplitSymbols()
        {
            PlainLines.ToList().ForEach(clause =>
            {
                LinkedListNode<Cell> node = clause.Tokens.First, next;
                for (; node != null; node = next)
                {
                    Cell cell = node.Value;
                    next = node.Next;

                    if (!cell.HasContent)
                    {
                        LinkedListNode<Cell> wordNode = clause.Words.Find(cell), prevNode = node.Previous, prevWord = wordNode?.Previous;

                        string text = cell.Text;
                        int length = text.Length, last = length - 1;

                        if (length == 1)
                        {
                            // Unlike the operator passes, a single-character token is handled too.
                            // A delimiter is transformed in place and dropped from Words, without
                            // being replaced.
                            if (OperatorTable.Delimiters.Contains(text))
                            {
                                OperatorTable.TokenMutators[text].Transform(cell);
                                clause.Words.Remove(wordNode);
                            }
                        }
                        else
                        {
                            int start = 0, pos = 0;
                            List<Cell> parts = new List<Cell>();

                            bool split = false, wasDelimiter = false, atStart = true, isDelimiter = false;

                            while (true)
                            {
                                char c = text[pos];
                                string ch = c.ToString();

                                // A delimiter may start a three-character lookahead replacement
                                // keyed on itself. Otherwise it may merge with the next character.
                                // The chosen op, or the delimiter itself when neither applies,
                                // becomes the operator cell.
                                if (isDelimiter = OperatorTable.Delimiters.Contains(ch))
                                {
                                    bool atEnd = pos == last, merged = false, tripled = false;
                                    string op = null;

                                    // The three-character lookahead needs pos + 3 to be at most
                                    // last. When it finds no match, the two-character merge table
                                    // is checked.
                                    if (!atEnd && OperatorTable.ThreeCharReplacements.ContainsKey(ch) && pos < last - 2)
                                    {
                                        string following = text.Substring(pos + 1, 3);
                                        if (OperatorTable.ThreeCharReplacements[ch].ContainsKey(following))
                                        {
                                            tripled = true;
                                            op = OperatorTable.ThreeCharReplacements[ch][following];
                                        }
                                    }
                                    if (!tripled && !atEnd && OperatorTable.OperatorMerges.ContainsKey(ch))
                                    {
                                        c = text[pos + 1];
                                        string nextCh = c.ToString();
                                        if (OperatorTable.OperatorMerges[ch].ContainsKey(nextCh))
                                        {
                                            merged = true;
                                            op = OperatorTable.OperatorMerges[ch][nextCh];
                                        }
                                    }

                                    if (!(atStart || wasDelimiter))
                                        parts.Add(Cell.FromText(text.Substring(start, pos - start), true));
                                    split = true;
                                    if (op == null) op = ch;
                                    Cell opCell = new Cell(op, true);
                                    OperatorTable.TokenMutators[op].Transform(opCell);
                                    parts.Add(opCell);

                                    // The loop's own increment then moves past the consumed
                                    // characters: one extra step for a merge and three extra for a
                                    // replacement. A merge at pos 2 thus resumes reading at pos 4,
                                    // and a replacement at pos 2 resumes at pos 6.
                                    if (merged) pos++;
                                    else if (tripled) pos += 3;
                                }

                                pos++;
                                if (wasDelimiter = isDelimiter) start = pos;

                                if (pos == length) break;
                                else atStart = false;
                            }
                            // isDelimiter reflects the last delimiter sequence examined. The
                            // trailing word is therefore added only when the token does not end in
                            // a delimiter sequence.
                            if (split && !isDelimiter)
                                parts.Add(Cell.FromText(text.Substring(start, pos - start), true));

                            if (split)
                            {
                                clause.Tokens.Remove(node);

                                if (wordNode != null) clause.Words.Remove(wordNode);
                                node = prevNode; wordNode = prevWord;

                                parts.ForEach(part =>
                                {
                                    node = node != null ? clause.Tokens.AddAfter(node, part) :
                                        clause.Tokens.AddFirst(part);
                                    if (part.HasContent && !part.IsOpener) return;
                                    wordNode = wordNode != null ? clause.Words.AddAfter(wordNode, part) :
                                        clause.Words.AddFirst(part);
                                });
                            }
                        }
                    }
                }
            });
        }

        /// <summary>Binds every word that parses as a literal value.</summary>
        internal void BindLiterals()
        {
            // ScalarFactory.ScalarFromString returns null for text that is not a literal. Bound
            // words leave Words, and words already removed by earlier passes are not rechecked.
            PlainLines.ToList().ForEach(clause =>
            {
                LinkedListNode<Cell> next, node = clause.Words.First;
                for (; node != null; node = next)
                {
                    Cell cell = node.Value;
                    next = node.Next;
                    Scalar literal = ScalarFactory.ScalarFromString(cell.Text);
                    if (literal != null)
                    {
                        cell.SetScalar(literal);
                        clause.Words.Remove(cell);
                    }
                }
            });
        }

        /// <summary>
        /// Marks built-in words and constants.
        /// </summary>
        internal void ClassifyKeywords()
        {
            // Built-in words take their default content flags from Builtins.BuiltinDefaults and
            // leave Words; constant names take their typed value. A word found in both lists is
            // treated as a built-in only.
            PlainLines.ToList().ForEach(clause =>
            {
                LinkedListNode<Cell> next, node = clause.Words.First;
                for (; node != null; node = next)
                {
                    next = node.Next;

                    Cell cell = node.Value;
                    string word = cell.Text;
                    if (Builtins.BuiltinNames.Contains(word))
                    {
                        cell.SetContentFlags(Builtins.BuiltinDefaults[word]);
                        clause.Words.Remove(node);

                        // These ScriptHost flags are only raised here, never cleared, so one
                        // matching word anywhere in the program is enough. ConsoleReady needs a
                        // word starting with StorageFolder, and AttachOnStart needs a word equal
                        // to OutFolder.
                        if (!ScriptHost.ConsoleReady) ScriptHost.ConsoleReady = word.StartsWith(AppConstants.StorageFolder);
                        if (!ScriptHost.AttachOnStart) ScriptHost.AttachOnStart = (word == AppConstants.OutFolder);

                        if (word == AppConstants.TitleTag) cell.IsTitle = true;
                        if (word == AppConstants.AuthorTag) cell.IsAuthor = true;
                    }
                    else if (Builtins.ConstantNames.Contains(word))
                    {
                        cell.SetContentTyped(Builtins.Constants[word]);
                        clause.Words.Remove(node);
                    }
                }
            });
        }

        /// <summary>
        /// Tags the first or second word of a line when it names a module.
        /// </summary>
        internal void CollectKnownNames()
        {
            PlainLines.ToList().ForEach(clause =>
            {
                // Only the first two remaining words are considered, and the second only when the
                // first is not a module name. A match is tagged with its own text as Label and
                // recorded in KnownNames once, so that list holds no duplicates.
                if (clause.Words.First == null) return;

                bool isModule = false;
                Cell first = clause.Words.First.Value;

                string cur = first.Text;
                if (isModule = ComponentRegistry.ModuleNames.Contains(cur))
                {
                    first.IsTagged = true; first.Label = cur;
                }
                else if (clause.Words.First.Next != null)
                {
                    Cell second = clause.Words.First.Next.Value;
                    cur = second.Text;

                    if (isModule = ComponentRegistry.ModuleNames.Contains(cur))
                    {
                        second.IsTagged = true; second.Label = cur;
                    }
                }

                if (isModule) if (!KnownNames.Contains(cur)) KnownNames.Add(cur);
            });
        }

        /// <summary>Queues cell slots for the deferred and exported markers of each line.</summary>
        internal void BuildGroups()
        {
            PlainLines.ToList().ForEach(clause =>
            {
                LinkedListNode<Cell> node = clause.Tokens.First, next;

                // slot is the slot being filled, and previous is the last one queued. previous
                // starts as an unqueued placeholder, so a close paren before any marker locks
                // nothing that is queued.
                CellSlot slot = new CellSlot(), previous = new CellSlot();
                for (; node != null; node = next)
                {
                    Cell cell = node.Value;
                    next = node.Next;

                    bool isMarker = false, deferred = false;

                    // Single-character item
                    if (cell.TextLength == 1)
                    {
                        // Only single-character tokens are inspected. IsQuestion marks a deferred
                        // marker and IsTilde an exported one. A close paren locks the last queued
                        // slot, and an open paren makes the slot in progress visible.
                        deferred = cell.IsQuestion;
                        bool exported = cell.IsTilde;

                        isMarker = deferred || exported;

                        if (cell.IsCloseParen) previous.IsLocked = true;
                        if (cell.IsOpenParen) slot.IsVisible = true;
                    }

                    if (isMarker)
                    {
                        // Any marker makes the line inline, and a marker that is both kinds is
                        // flagged as deferred. A slot is queued only when a token follows the
                        // marker; a marker at the end of the line only sets the flags.
                        clause.IsInline = true;
                        if (deferred) clause.IsDeferred = true;
                        else clause.IsExported = true;

                        if (next != null)
                        {
                            clause.IsDirty = true;
                            // Pending is created on first use, so it stays null for lines with no
                            // queued marker. After enqueuing, a fresh slot starts and the queued
                            // one becomes previous.
                            if (clause.Pending == null)
                                clause.Pending = new System.Collections.Generic.Queue<CellSlot>();
                            slot.Cell = cell;
                            clause.Pending.Enqueue(slot);
                            previous = slot; slot = new CellSlot();
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Drops words that gained content in a pass that did not remove them. Openers stay in
        /// Words even with content, which matches the rule the splitting passes use when inserting
        /// parts.
        /// </summary>
        internal void RemoveHiddenTokens()
        {
            // Remove words that already have content
            PlainLines.ToList().ForEach(clause =>
            {
                LinkedListNode<Cell> next, node = clause.Words.First;
                for (; node != null; node = next)
                {
                    next = node.Next;

                    Cell cell = node.Value;
                    if (cell.HasContent && !cell.IsOpener)
                        clause.Words.Remove(node);
                }
            });
        }

        /// <summary>Scan/Parse Step 7; Get all information about the individual lines together, to be readied for execution.</summary>
        internal void EmitStatements()
        {
            // Statements are numbered from 1 in source order, using pre-increment.
            int index = 0;

            List<Clause> source;
            // Lines of code; not items
            if (HasIncludes)
            {
                // With includes, output comes from Root's Rows followed by its Overflow. Otherwise
                // it comes from every scanned line, including blank, marker and preprocessing
                // lines, since Lines holds all of them.
                source = Root.Rows;
                source.AddRange(Root.Overflow);
            }
            else source = Lines.ToList();

            source.ToList().ForEach(clause =>
            {
                ReportLine statement = null;
                // A primitive clause becomes a statement built from its body text alone. Any other
                // clause passes every token, bound or not, through ItemCloner.CloneCell in order.
                // Both kinds carry the clause Name as Label.
                if (clause.IsPrimitive)
                {
                    statement = new ReportLine(clause.Body)
                    { Label = clause.Name };
                }
                else
                {
                    statement = new ReportLine()
                    { Label = clause.Name };
                    clause.Tokens.ToList().ForEach(cell => statement.Cells.Add(ItemCloner.CloneCell(cell)));
                }

                statement.Index = ++index;
                Statements.AddLast(statement);
            });
        }
    }
}
