/*
 * Turns the flat list of parsed lines into nested clauses and then into executable expression
 * trees, through a fixed sequence of passes run by TryStructure. Lines before the first member
 * definition form the global scope; each member definition collects the lines that follow it, and
 * if, else and end markers or brace and separator forms are folded into nested clauses. The
 * resolving passes bind the unresolved words of each clause, removing bound words from its Words
 * list, so what is left falls to later passes and finally becomes plain scalars. A name bound once
 * is spread to same-named words in later sibling clauses, in nested clauses and, from the global
 * scope, in every member body. The final passes build an Expression from each clause's tokens, add
 * it to its owning sequence and execute it through TextRules. DEBUG is defined here so the
 * Debug.Print calls in the typing listing are compiled.
 */
#define DEBUG
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;


namespace till.runtime
{
	internal class Structurer
	{
		private readonly ScriptCompiler compiler;
		internal LinkedList<Clause> rootBlocks = new LinkedList<Clause>();    //  global execution scope
		internal List<Clause> blocks = new List<Clause>();                //  function member scopes
		/// <summary>
		/// Filled by ComposeStatements with single-line if clauses and with scopes that follow a
		/// tilde separator; AssignStatementKind later decides each one's statement form from its
		/// head cell and token count.
		/// </summary>
		internal List<Clause> pendingLoops = new List<Clause>();

		internal Structurer(ScriptCompiler compiler) => this.compiler = compiler;

		/// <summary>
		/// Runs every pass in order and reports failure as false instead of throwing. The order
		/// matters: list and map marks must exist before RewriteOperands and MarkPendingTerms bind
		/// them, and ReplaceWithReferences follows them because it turns every word still
		/// unresolved into a scalar. Parameters are linked before the first typing pass so call
		/// sites can type them, and each typing pass rebinds parameter cells to whatever value
		/// their parameter slot holds at that point.
		/// </summary>
		internal bool TryStructure()
		{
			bool success = true;
			try
			{
				ExtractNestedBlocks();
				#region	//  if
				ComposeStatements(rootBlocks);  //  handle ifs globally
				#endregion
				#region	//  type and member definition
				// Each member body is composed on its own list of sub-clauses with its own stacks,
				// so an if opened in one member cannot be closed by an end in another.
				blocks.ForEach(block => ComposeStatements(block.SubClauses));      //  handle ifs in members
				blocks.ForEach(block => PropagateFunctionArgs(block));              //  link parameters
				QualifyMemberNames();                              //  qualify module members
				MarkRetainedValues();                              //  mark list types
				MarkLoopCandidates();                              //  mark newed types
				DumpTypifyData();                              //  typify
				pendingLoops.ForEach(block => AssignStatementKind(block));	//	sort things out
				#endregion
				#region	//  multi-line statements
				RewriteOperands();                              //  handle member invocations
				MarkPendingTerms();                              //  handle list literals
				ReplaceWithReferences();                              //  handle names (variable items)
				DumpTypifyData();                              //  typify again
				#endregion
				#region	//  get parsed data
				blocks.ForEach(block => BindFunctionArguments(block));              //  get parsed member data in order
				// Global statements are bound last, into the executor sequence, after every member
				// body has been bound and executed into its scope slot.
				BindListItems(SymbolTable.Executor, rootBlocks);                    //  get parsed global data in order
				#endregion
			}
			catch (Exception exception)
			{
				// A failure in any pass, including the errors ScriptException builds, skips all
				// later passes; only the message is logged, then the log is flushed.
				success = false;
				Logger.AppendError(exception.Message);
				Logger.FlushErrorLog();
			}
			return success;
		}

		#region      ExtractNestedBlocks: get obvious things
		/// <summary>
		/// Splits the lines into the global scope and member bodies. Lines up to the first variable
		/// clause go to rootBlocks; each variable clause opens a member, is registered under its
		/// first token's text and becomes the container for every following non-variable line,
		/// which is unlinked from compiler.Lines and appended to its SubClauses. Primitive clauses
		/// are skipped and stay in the line list.
		/// </summary>
		internal void ExtractNestedBlocks()
		{
			var first = compiler.Lines.First;
			LinkedListNode<Clause> container = null;
			bool inFirstSection = true;
			bool isFirstMember = true;
			// next is read before the body runs because a moved node is removed from
			// compiler.Lines, which detaches it from its neighbours.
			for (LinkedListNode<Clause> node = first, next; node != null; node = next)
			{
				var clause = node.Value;
				next = node.Next;
				if (clause.IsPrimitive) /*--------------*/ continue;       //  preprocessor instructions are ignored!
				if (inFirstSection && clause.IsVariable) inFirstSection = false;        //  the first global member ends the first section!
				if (inFirstSection) rootBlocks.AddLast(clause);                    //  1   add to global execution scope
				else if (clause.IsVariable)                                    //  2   add to member scopes
				{
					container = node;
					var nameNode = clause.Tokens.First;              //  name
					var nameCell = nameNode.Value;
					string name = nameCell.Text;
					var scope = new Scope(name);
					// A second member with the same name is rejected before anything is
					// registered, so Scopes holds one entry per name.
					if (SymbolTable.Executor.Scopes.ContainsKey(name)) throw ScriptException.CreateDuplicateFunctionError(name);
					SymbolTable.Executor.Scopes.Add(nameCell.Text, scope); //  decide type LATER!
					// The symbol found under the same name is given this clause as its body, which
					// the typing pass later walks through Body.SubClauses.
					Symbol symbol = compiler.Root.Lookup[name];
					symbol.Body = clause;
					var cursor = nameNode.Next;
					// For a member whose body sits on its header line, the cells after the chevron
					// that ends the attribute list are moved into a new inner clause, which
					// becomes the member's first sub-clause; the header keeps only its name and
					// attributes.
					if (clause.IsRecursive)
					{
						while (!cursor.Value.IsChevron)       //  skip attribute list
							cursor = cursor.Next;
						var bodyStart = cursor.Next;
						var inner = new Clause();                          //  new member scope
						// The assignment copies the header's inline flag to the inner clause; only
						// an inline header also passes on its dirty, deferred and exported flags
						// and its pending slot queue, which ComposeStatements reads.
						if (inner.IsInline = clause.IsInline)
						{
							inner.IsDirty = clause.IsDirty;
							inner.IsDeferred = clause.IsDeferred;
							inner.IsExported = clause.IsExported;
							inner.Pending = clause.Pending;  //  parent data
						}
						container.Value.SubClauses.AddLast(inner);                  //  container scope
						// Each moved cell leaves the header's token list and, where present, its
						// word list, so later passes see it only in the inner clause.
						for (LinkedListNode<Cell> nextCell, cellNode = bodyStart; cellNode != null; cellNode = nextCell)
						{
							var cell = cellNode.Value;
							nextCell = cellNode.Next;
							clause.Tokens.Remove(cell);
							inner.Tokens.AddLast(cell);
							var wordNode = clause.Words.Find(cell);
							if (wordNode != null)
							{
								clause.Words.Remove(wordNode);
								inner.Words.AddLast(cell);
							}
						}
					}
					blocks.Add(clause);
																	//	if this is the first global member, it becomes the entry scope:
					if (isFirstMember)
					{
						isFirstMember = false;
						// The first member becomes the entry scope only when its second token is a
						// chevron; otherwise no entry scope is set here.
						if (clause.Tokens.First.Next.Value.IsChevron)
						{
							SymbolTable.Executor.MainScope = scope;
							compiler.Root.EntryClause = clause;
						}
					}
				}
				else
				{
					// The node itself is moved: it leaves compiler.Lines and is appended to the
					// current member's sub-clauses, keeping source order.
					compiler.Lines.Remove(node);
					container.Value.SubClauses.AddLast(node);
				}
			}
		}
		#endregion
		#region      ComposeStatements:	make if-else if-else statements
		//  called on the global scope and on each member scope
		//  ======================================================================
		internal void ComposeStatements(LinkedList<Clause> clauses)
		{
			// Folds control-flow markers in one clause list into nested clauses. An inline clause
			// opens an if, a hidden clause switches it to its else part and a constant clause
			// closes the innermost one; clauses in between are moved under the current branch.
			// Only the outermost if stays in the list; every clause after it up to and including
			// its end is removed. Dirty clauses, written with brackets and separators on one line,
			// are rebuilt into a scope clause whose sub-clauses hold the parts. Any exception
			// inside, such as popping an empty stack on an unmatched end, is replaced by one
			// generic message.
			try		//	tracing the execution structure bracketing:
			{
				var parents = new Stack<Clause>();			//	data
				// Parallel to parents: true while the matching if is in its then part, false after
				// its else; the end handler reads it to find where lines go once an inner if
				// closes.
				var branches = new Stack<bool>();			//	if / else
				LinkedListNode<Clause> first = clauses.First;
				Clause current = null;				//	innermost execution scope
				Clause target = null;				//	innermost if or else statement scope
				// Stays true from an outermost if to its matching end; while it holds, clauses are
				// moved into the open structure instead of staying in place.
				bool inside = false;
				for (LinkedListNode<Clause> next, node = first; node != null; node = next)
				{
					var clause = node.Value;
					next = node.Next;
					bool isOutermost = false;
					if (clause.IsDirty)			//	new { or ;
					{
						LinkedListNode<Cell> cellNode = clause.Tokens.First;
						// scope replaces or joins the outer structure and parent is its first
						// sub-clause, receiving the second part's cells. Each further separator
						// makes the latest parent active and nests a fresh parent beneath it, so
						// successive parts nest one inside the previous; an else marker instead
						// opens a sibling under the same active clause.
						var parent = new Clause { IsDirty = true };		//	parent
						var scope = new Clause { IsDirty = true };		//	current
						scope.SubClauses.AddFirst(parent);
						var active = scope;
						var pending = clause.Pending;					//	{ and }
						// Each pending slot stands for one bracket of the source; an empty queue
						// makes Dequeue throw, which surfaces as the generic composition error.
						var slot = pending.Dequeue();                          //	the bracket expansion index
						var slotCell = slot.Cell;
						if (slot.IsVisible)							//	must be a { - "consume assumed parent scope":
						{
							// Header cells are copied into the scope up to and including the first
							// open paren, and composition resumes with the cell after it.
							for (; ; )
							{
								var headerCell = cellNode.Value;
								scope.Tokens.AddLast(headerCell);
								scope.Words.AddLast(headerCell);
								if (cellNode.Value.IsOpenParen) break;
								else cellNode = cellNode.Next;
							}
							cellNode = cellNode.Next;
						}
						// The first remaining cell records its enclosing scope in Kind and is
						// marked inline, so BuildExpression later sends it to BuildCallExpression
						// when the slot cell is a question mark or to BuildReturnStatement when it
						// is a tilde.
						var lead = cellNode.Value;
						lead.Kind = active;
						lead.IsInline = true;									//	the first member of the new scope is always inline
						lead.IsDeferred = slotCell.IsQuestion;
						lead.IsExported = slotCell.IsTilde;
						isOutermost = parents.Count == 0;
						bool isFirstPart = true;									//	make a new scope
						bool hasMore = true;
						// A nested brace form joins the branch that is currently open; an
						// outermost one replaces its own node after the loop.
						if (!isOutermost) target.SubClauses.AddLast(scope);
						for (LinkedListNode<Cell> nextCell; cellNode != null; cellNode = nextCell)
						{
							var cell = cellNode.Value;
							nextCell = cellNode.Next;
							var previous = cellNode.Previous;
							if (cell.IsSeparator)                                        //	after a semicolon or newline a new scope must begin:
							{
								// The first separator only ends the header part; from the second
								// on, the part just filled becomes active and a fresh parent is
								// nested beneath it.
								if (isFirstPart)
								{
									isFirstPart = false;
									hasMore = pending.Count > 0;
								}
								else
								{
									active = parent;
									parent = new Clause();
									active.SubClauses.AddLast(parent);              //  container scope
									hasMore = pending.Count > 0;
								}
								// The separator's own kind marks the active clause: a question
								// mark makes it deferred, a tilde makes it exported and queues it
								// for AssignStatementKind.
								if (cell.IsQuestion) active.IsDeferred = true;
								else if (cell.IsTilde) { active.IsExported = true; pendingLoops.Add(active); }
								// The cell after a separator is the head of the new part and
								// records that part in Kind.
								nextCell.Value.Kind = parent;
								if (pending.Count > 0)
								{
									// A slot taken while the previous one was locked does not make
									// the new part inline; otherwise the new head copies deferred
									// and exported from the new slot's cell, as the lead cell did.
									var wasLocked = slot.IsLocked;
									slot = pending.Dequeue();               //  next link
									if (!wasLocked && hasMore)
									{
										parent.IsInline = true;
										nextCell.Value.IsInline = true;
										var nextSlotCell = slot.Cell;
										nextCell.Value.IsDeferred = nextSlotCell.IsQuestion;
										nextCell.Value.IsExported = nextSlotCell.IsTilde;
									}
								}
							}
							else if (cell.IsElseMarker)                                  //  new member scope continues
							{
								// An else marker opens a sibling part under the same active clause
								// instead of nesting deeper; its head reuses the current slot's
								// cell, since no slot is dequeued here.
								parent = new Clause { IsDirty = true };		//	parent
								active.SubClauses.AddLast(parent);                   //  entering new scope!
								if (hasMore)
								{
									parent.IsInline = true;
									nextCell.Value.Kind = parent;
									nextCell.Value.IsInline = true;
									var nextSlotCell = slot.Cell;
									nextCell.Value.IsDeferred = nextSlotCell.IsQuestion;
									nextCell.Value.IsExported = nextSlotCell.IsTilde;
								}
							}
							// A separator at the very start or directly after another separator
							// counts as an empty line and is kept as a cell of the active clause.
							var isEmptyLine = cell.IsSeparator && (previous == null || previous.Value.IsSeparator);
							// Ordinary cells go to the active clause while still in the header
							// part and to the current parent afterwards; other separators and else
							// markers are not kept as cells.
							if (!cell.IsSeparator && !cell.IsElseMarker || isEmptyLine)
							{
								if (isFirstPart || isEmptyLine)
								{
									active.Tokens.AddLast(cell);
									active.Words.AddLast(cell);
								}
								else
								{
									parent.Tokens.AddLast(cell);
									parent.Words.AddLast(cell);
								}
							}
						}
						// An outermost brace form replaces its original clause in place, so its
						// position in the list is kept.
						if (isOutermost) node.Value = scope;
					}
					else if (clause.IsInline)       //  new if or else scope
					{
						// The head cell points back at its clause through Kind, which is how
						// BuildCallExpression and BuildReturnStatement reach the sub-clauses
						// later.
						var head = clause.Tokens.First.Value;
						head.Kind = clause;                                    //  reference
						head.IsInline = true;
						// Judged before the push: true only when no other if is open.
						isOutermost = parents.Count == 0;
						if (!isOutermost) target.SubClauses.AddLast(clause);
						current = clause;
						parents.Push(clause);
						branches.Push(true);
						// A deferred if spans lines and gets a fresh branch clause as first
						// sub-clause to collect its then part. A single-line if gets no branch
						// clause: passed-through clauses go directly under it, it is queued for
						// AssignStatementKind, and its head is marked exported so BuildExpression
						// sends it to BuildReturnStatement.
						if (clause.IsDeferred)                                                     //  multi-line
						{
							head.IsDeferred = true;
							target = new Clause();                                                //  enters a new scope right away
							current.SubClauses.AddFirst(target);
						}
						else
						{
							head.IsExported = true;                                                 //  single line
							pendingLoops.Add(clause);
							target = current;                                                      //  no change in scoping necessary
						}
						if (clause.Tokens.Count > 1) clause.Tokens.RemoveLast();            //  [HACK]
						inside = true;
					}
					else if (clause.IsHiddenClause)                                                   //  else
					{
						// Switching to the else part replaces the top branch flag and appends a
						// new target after the then branch, so a deferred if's sub-clauses are its
						// then clause first and its else clause second.
						branches.Pop();
						branches.Push(false);
						target = new Clause();                                                    //  enters a new scope
						current.SubClauses.AddLast(target);
					}
					else if (clause.IsConstant)                                                   //  end
					{
						// Closing an if restores the enclosing one as current, and its target is
						// recomputed: its second sub-clause when it is in its else part, the if
						// itself when it is single-line, or its first sub-clause otherwise. For
						// example, after an inner if closes inside the else of a multi-line outer
						// if, lines continue into the outer if's else clause.
						parents.Pop();
						branches.Pop();
						if (parents.Count > 0)
						{
							current = parents.Peek();
							target = !branches.Peek() ? current.SubClauses.First.Next.Value : !current.IsDeferred ? current : current.SubClauses.First.Value;
						}
						else current = null;
					}
					else if (inside) target.SubClauses.AddLast(clause);									//	pass the rest through opened layers
					// Every clause handled while inside is removed from the original list except
					// the outermost if or brace form itself; the matching end also clears inside
					// once the stack is empty.
					if (inside && !isOutermost) { clauses.Remove(node); if (parents.Count == 0) inside = false; }
				}
			}
			catch { throw new Exception("inappropriate multi-line statement composition or ending!"); }
		}
		#endregion
		#region      PropagateFunctionArgs
		/// <summary>
		/// Links each parameter of the member's owner symbol to the bare words in its body that
		/// carry the parameter's name.
		/// </summary>
		internal void PropagateFunctionArgs(Clause block) => block.Owner.Parameters.ForEach(parameter => PropagateFunctionArgs(block.SubClauses.First, parameter));		//	parameter linking
		/// <summary>
		/// Walks the clauses and their nested sub-clauses depth first for one parameter. A matching
		/// unresolved word is marked indexed with the parameter's ordinal, bound to that ordinal's
		/// runtime value and removed from the words, so the name passes leave it alone.
		/// </summary>
		internal void PropagateFunctionArgs(LinkedListNode<Clause> node, Atom parameter)
		{
			for (; node != null; node = node.Next)
			{
				var scope = node.Value;
				for (LinkedListNode<Cell> nextCell, cellNode = scope.Words.First; cellNode != null; cellNode = nextCell)
				{
					var cell = cellNode.Value; nextCell = cellNode.Next;
					// Only words without content match, and only by exact text; for a parameter n,
					// every bare n in the body, at any depth, is bound to the runtime value at n's
					// ordinal.
					if (!cell.HasContent && cell.Text == parameter.Name)
					{
						cell.IsIndexed = true;
						cell.Index = parameter.Ordinal;
						var value = SymbolTable.RuntimeValues[parameter.Ordinal];
						value.Width = parameter.Ordinal;                                              //  parameter index for specialized function generation
						value.IsLocked = true;                                                         //  it is considered an input node
						cell.SetItem(value);
						scope.Words.Remove(cell);
					}
				}
				PropagateFunctionArgs(scope.SubClauses.First, parameter);
			}
		}
		#endregion

		#region      QualifyMemberNames: name and member links
		/// <summary>
		/// Resolves module names in the global scope and in each member body; only the global walk
		/// spreads auto-created field and command cells into every member body.
		/// </summary>
		internal void QualifyMemberNames()
		{
			QualifyMemberNames(rootBlocks.First, true);
			blocks.ForEach(block => QualifyMemberNames(block.SubClauses.First, false));
		}
		/// <summary>
		/// Checks at most the first two words of each clause. A known module name as first word is
		/// its own qualifier; as second word, the first word becomes the qualifier: it is removed
		/// from the words and tokens, tagged with the module, and the module takes its name.
		/// Example: for words `a M` with M a known module, the module is renamed a, and a field x
		/// of M yields a cell named a.x.
		/// </summary>
		internal void QualifyMemberNames(LinkedListNode<Clause> node, bool isGlobal = false) {
			for (; node != null; node = node.Next)
			{
				var scope = node.Value;
				LinkedListNode<Cell> nextCell, firstCell = scope.Words.First, cellNode = firstCell;
				bool isFirst = true;
				for (; cellNode != null; cellNode = nextCell)
				{
					var cell = cellNode.Value; nextCell = cellNode.Next;
					if (!cell.HasContent && compiler.KnownNames.Contains(cell.Text))
					{
						ModuleBase module = null;
						string moduleName = cell.Text;
						var parentCell = firstCell.Value;                       //  either name or member parent
						string qualifier = isFirst ? moduleName : parentCell.Text;    //  member parent name
						bool created;
						// created tells whether this call made the module; field and command cells
						// are only built when it is true.
						module = ComponentRegistry.GetOrCreateModule(moduleName, isFirst, out created);
						if (!isFirst)                                            //  the member operator is here
						{
							module.Name = qualifier;                            //  change the reference name accordingly
							SymbolTable.FunctionNames.Add(qualifier);                          //	register this for line recreation
							scope.Words.Remove(parentCell);
							if (scope.Tokens.Find(parentCell) != null) scope.Tokens.Remove(parentCell);
							parentCell.SetTag(module);
						}
						cell.IsQualified = true;
						cell.SetTag(module);
						scope.Words.Remove(cell);

						//	now it's about auto-creating member definitions for potential member literals:
						if (created)
						{
							// Each field is copied for this module: scalars and lists are cloned
							// so the module keeps its own values, and any other field kind
							// contributes Item.Default so its argument position is still filled.
							ComponentRegistry.moduleFields[moduleName].ForEach(delegate (Item field)
							{
								var fieldName = field.Name;
								var fieldCell = new Cell(qualifier + "." + fieldName, true)
								{
									Key = fieldName,
									IsMemberField = true
								};
								switch (field)
								{
								case Scalar scalar: var scalarCopy = ItemCloner.CloneScalar(scalar) as Scalar; module.Arguments.Add(scalarCopy); fieldCell.SetScalar(scalarCopy); SymbolTable.Register(scalarCopy); break;
								case GroupItem group: var groupCopy = ItemCloner.CloneList(group) as GroupItem; fieldCell.SetList(groupCopy); module.Arguments.Add(groupCopy); break;
								default: module.Arguments.Add(Item.Default); break;
								}	//	this prevents potential null references
								// Scalar field cells are spread with ReplaceWithReferences and
								// list ones with MarkPendingTerms, first to later sibling clauses
								// and nested clauses. The return in the delegate ends only the
								// current field's handling, so outside the global scope member
								// bodies are not searched.
								if (fieldCell.IsScalar)
								{
									ReplaceWithReferences(node.Next, fieldCell);
									ReplaceWithReferences(scope.SubClauses.First, fieldCell);
									if (!isGlobal) return;
									blocks.ForEach(block => ReplaceWithReferences(block.SubClauses.First, fieldCell));
								}
								else if (fieldCell.IsList)
								{
									MarkPendingTerms(node.Next, fieldCell);
									MarkPendingTerms(scope.SubClauses.First, fieldCell);
									if (isGlobal) blocks.ForEach(block => MarkPendingTerms(block.SubClauses.First, fieldCell));
								}
							});
							// Each command becomes a command-reference cell tagged with the
							// module, named qualifier.command and keeping the bare command name in
							// Source, which BuildLambda uses as the method name.
							ComponentRegistry.moduleCommands[moduleName].ForEach(delegate (string command)
							{
								var commandCell = new Cell(qualifier + "." + command, true);
								commandCell.SetTag(module);
								commandCell.IsCommandRef = true;
								commandCell.Source = command;
								PropagateQualifiedName(node.Next, commandCell);
								PropagateQualifiedName(scope.SubClauses.First, commandCell);
								if (!isGlobal) return;
								blocks.ForEach(block => PropagateQualifiedName(block.SubClauses.First, commandCell));
							});
						}
					}
					// The loop ends after the second word, so a module name further into a clause
					// is not qualified here.
					if (isFirst) isFirst = false;
					else break;
				}
				QualifyMemberNames(scope.SubClauses.First);
			}
		}
		/// <summary>
		/// Copies a command cell's tag and source onto every unresolved word with the same text in
		/// the given clauses and their sub-clauses, marks them command references and removes them
		/// from the words; the length test is a cheap check before the text comparison.
		/// </summary>
		internal void PropagateQualifiedName(LinkedListNode<Clause> node, Cell term)
		{
			for (; node != null; node = node.Next)
			{
				var scope = node.Value;
				for (LinkedListNode<Cell> nextCell, cellNode = scope.Words.First; cellNode != null; cellNode = nextCell)
				{
					var cell = cellNode.Value;
					nextCell = cellNode.Next;
					if (!cell.HasContent && cell.TextLength == term.TextLength && cell.Text == term.Text)
					{
						cell.SetTag(term.Tag);
						cell.IsCommandRef = true;
						cell.Source = term.Source;
						scope.Words.Remove(cell);
					}
				}
				PropagateQualifiedName(scope.SubClauses.First, term);
			}
		}
		#endregion
		#region      MarkLoopCandidates: newed types
		/// <summary>
		/// Marks words that name maps: a word followed directly by an open brace, together with
		/// every earlier unresolved word of the same clause. Marks spread by name to later
		/// siblings, nested clauses and, from the global scope, every member body.
		/// </summary>
		internal void MarkLoopCandidates()
		{
			MarkLoopCandidates(rootBlocks.First, true);
			blocks.ForEach(block => MarkLoopCandidates(block.SubClauses.First, false));
		}
		internal void MarkLoopCandidates(LinkedListNode<Clause> node, bool isGlobal = false)
		{
			for (; node != null; node = node.Next)
			{
				var scope = node.Value;
				LinkedListNode<Cell> nextCell;
				for (LinkedListNode<Cell> cellNode = scope.Words.First; cellNode != null; cellNode = nextCell)
				{
					var cell = cellNode.Value; nextCell = cellNode.Next;
					// Example: in words `a b c {`, c is marked a map because a brace follows it; b
					// and a are then walked back, marked map and chained, and c is chained too,
					// which BuildExpression later turns into a switch body.
					if (!cell.HasContent && !cell.IsMap && nextCell != null && nextCell.Value.IsOpenBrace)
					{
						cell.IsMap = true;
						MarkLoopCandidates(node.Next, cell);
						MarkLoopCandidates(scope.SubClauses.First, cell);
						if (isGlobal) blocks.ForEach(block => MarkLoopCandidates(block.SubClauses.First, cell));
						for (LinkedListNode<Cell> previousNode = cellNode.Previous; previousNode != null; previousNode = previousNode.Previous)
						{
							var previous = previousNode.Value;
							if (!previous.HasContent && !previous.IsMap)
							{
								previous.IsMap = true;
								previous.IsChained = true;
								MarkLoopCandidates(node.Next, previous);
								MarkLoopCandidates(scope.SubClauses.First, previous);
								if (isGlobal) blocks.ForEach(block => MarkLoopCandidates(block.SubClauses.First, previous));
								if (!cell.IsChained) cell.IsChained = true;
							}
						}
					}
				}
				// Nested clauses get their own search, without the spread into member bodies.
				MarkLoopCandidates(scope.SubClauses.First, false);
			}
		}
		/// <summary>
		/// Marks every unresolved word with the same text as a map without removing it, since
		/// RewriteOperands still has to bind it.
		/// </summary>
		internal void MarkLoopCandidates(LinkedListNode<Clause> node, Cell term)	//	term is new
		{
			for (; node != null; node = node.Next)
			{
				var scope = node.Value;
				for (LinkedListNode<Cell> cellNode = scope.Words.First; cellNode != null; cellNode = cellNode.Next)
				{
					var cell = cellNode.Value;
					if (!cell.HasContent && !cell.IsMap && cell.TextLength == term.TextLength && cell.Text == term.Text) cell.IsMap = true;
				}
				MarkLoopCandidates(scope.SubClauses.First, term);
			}
		}
		#endregion
		#region      MarkRetainedValues:	prefix types
		/// <summary>
		/// Marks words that name lists: a word TextRules takes as a plural name, or one followed
		/// directly by an open bracket. As with maps, marks spread by name to later siblings,
		/// nested clauses and, from the global scope, every member body.
		/// </summary>
		internal void MarkRetainedValues()
		{
			MarkRetainedValues(rootBlocks.First, true);
			blocks.ForEach(block => MarkRetainedValues(block.SubClauses.First, false));
		}
		internal void MarkRetainedValues(LinkedListNode<Clause> node, bool isGlobal = false)												//	either a type or a word at this point
		{
			for (; node != null; node = node.Next)
			{
				var scope = node.Value;
				LinkedListNode<Cell> nextCell;
				for (LinkedListNode<Cell> cellNode = scope.Words.First; cellNode != null; cellNode = nextCell)
				{
					var cell = cellNode.Value; nextCell = cellNode.Next;
					if (!cell.HasContent && !cell.IsList && (TextRules.IsPluralName(cell.Text) || nextCell != null && nextCell.Value.IsOpenBracket))
					{
						cell.IsList = true;
						MarkRetainedValues(node.Next, cell);
						MarkRetainedValues(scope.SubClauses.First, cell);
						if (isGlobal) blocks.ForEach(block => MarkRetainedValues(block.SubClauses.First, cell));
						// For a bracket form, earlier words back to the nearest right arrow are
						// marked as lists too, chained, and given LinkNode, the token node of the
						// bracketed word, from which BuildLoopHeader reads the parameter types.
						// Example: in `x y items [` with no arrow before, x and y are marked,
						// chained and linked to the node of items.
						if (nextCell != null && nextCell.Value.IsOpenBracket)
						{
							var listNode = scope.Tokens.Find(cell);  //  guaranteed to be found!
							for (LinkedListNode<Cell> previousNode = cellNode.Previous; previousNode != null; previousNode = previousNode.Previous)
							{
								var previous = previousNode.Value;
								if (!previous.IsRightArrow)
								{
									if (!previous.HasContent && !previous.IsList)
									{
										previous.IsList = true;
										MarkRetainedValues(node.Next, previous);
										MarkRetainedValues(scope.SubClauses.First, previous);
										if (isGlobal) blocks.ForEach(block => MarkRetainedValues(block.SubClauses.First, previous));
									}
									if (!cell.IsChained) cell.IsChained = true;
									previous.IsChained = true;
									previous.LinkNode = listNode;
								}
								else break;
							}
						}
					}
				}
				MarkRetainedValues(scope.SubClauses.First, false);
			}
		}
		/// <summary>
		/// Marks every unresolved word with the same text as a list without removing it, since
		/// MarkPendingTerms still has to bind it.
		/// </summary>
		internal void MarkRetainedValues(LinkedListNode<Clause> node, Cell term)	//	term is new
		{
			for (; node != null; node = node.Next)
			{
				var scope = node.Value;
				for (LinkedListNode<Cell> cellNode = scope.Words.First; cellNode != null; cellNode = cellNode.Next)
				{
					var cell = cellNode.Value;
					if (!cell.HasContent && !cell.IsList && cell.TextLength == term.TextLength && cell.Text == term.Text) cell.IsList = true;
				}
				MarkRetainedValues(scope.SubClauses.First, term);
			}
		}
		#endregion
		#region      AssignStatementKind:	postfix, prefix and plain statements
		/// <summary>
		/// Decides the form of a queued clause from its head cell and token count, creates the
		/// values it introduces and spreads each into the clause's sub-clauses. A tilde head makes
		/// a public locked declaration. A list head with two tokens is flagged as a postfix list
		/// operation on its operand; a map head with three tokens is flagged as a record field set
		/// with key and value. Any other head gives a locked declaration holding TrueScalar with
		/// one token, or a terminal assignment starting at integer zero with two, so `x` alone
		/// declares x and `x v` assigns v to x; other counts change nothing.
		/// </summary>
		internal void AssignStatementKind(Clause statement)
		{
			byte count = (byte)statement.Tokens.Count;		//	this info is needed early for reference:
			var firstNode = statement.Tokens.First;
			var secondNode = firstNode.Next;
			var head = firstNode.Value;
			if (head.IsTilde) statement.IsLocked = statement.IsPublic = true;
			else
			{
				if (head.IsList)            //  postfix operator
				{
					if (count == 2)
					{
						statement.IsFlagged = true;
						var operand = secondNode.Value;
						// A map operand is left unbound here; RewriteOperands, which runs later,
						// creates its value.
						if (operand.IsMap) { }
						else if (operand.IsList)
						{
							var list = new GroupItem(operand.Text);
							operand.SetList(list);
							SymbolTable.Register(list);
							MarkPendingTerms(statement.SubClauses.First, operand);
						}
						else
						{
							var scalar = new Scalar(operand.Text);
							operand.SetScalar(scalar);
							SymbolTable.Register(scalar);
							ReplaceWithReferences(statement.SubClauses.First, operand);
						}
					}
				}
				else if (head.IsMap)       //  prefix operator
				{
					if (count == 3)
					{
						statement.IsFlagged = true;
						var keyCell = secondNode.Value;
						var key = new Scalar(keyCell.Text);
						keyCell.SetScalar(key);
						SymbolTable.Register(key);
						ReplaceWithReferences(statement.SubClauses.First, keyCell);
						var valueCell = secondNode.Next.Value;
						if (valueCell.IsList)
						{
							var list = new GroupItem(valueCell.Text);
							valueCell.SetList(list);
							SymbolTable.ListValues.Add(list);
							MarkPendingTerms(statement.SubClauses.First, valueCell);
						}
						else
						{
							var scalar = new Scalar(valueCell.Text);
							valueCell.SetScalar(scalar);
							SymbolTable.Register(scalar);
							ReplaceWithReferences(statement.SubClauses.First, valueCell);
						}
					}
				}
				else
				{
					Scalar value = null;
					switch (count)
					{
					case 1: statement.IsLocked = true; value = ScalarFactory.TrueScalar; break;   //  does not require initial value
					case 2: statement.IsTerminal = true; value = ScalarFactory.IntScalarNonNull(0); break;    //  default!
					}
					if (value != null)
					{
						value.Name = head.Text;
						head.SetScalar(value);
						SymbolTable.Register(value);
						// The head is taken out of the words when still there, so
						// ReplaceWithReferences does not give it a second scalar.
						if (statement.Words.Find(head) != null) statement.Words.Remove(head);
						ReplaceWithReferences(statement.SubClauses.First, head);
					}
				}
			}
		}
		#endregion
		#region      RewriteOperands: same as QualifyMemberNames for function invocations
		/// <summary>
		/// Turns every word marked as a map into a registered MapValue, builds its invocation
		/// arguments, and binds same-named words elsewhere to the same map, resolving arrow member
		/// accesses on them.
		/// </summary>
		internal void RewriteOperands()
		{
			RewriteOperands(rootBlocks.First, true);
			blocks.ForEach(block => RewriteOperands(block.SubClauses.First, false));
		}
		internal void RewriteOperands(LinkedListNode<Clause> node, bool isGlobal = false)
		{
			for (; node != null; node = node.Next)
			{
				var scope = node.Value;
				var cellNode = scope.Words.First;
				bool hasGroup = false;
				Cell groupHead = null;
				LinkedListNode<Cell> nextCell;
				for (; cellNode != null; cellNode = nextCell)
				{
					var cell = cellNode.Value;
					// The token node is looked up for each word, because a chained map starts
					// collecting arguments from its own position in the token list.
					var tokenNode = scope.Tokens.Find(cell);
					nextCell = cellNode.Next;
					if (!cell.HasContent && cell.IsMap)
					{
						cell.IsQualified = true;
						var map = new MapValue(cell.Text) { Label = cell.Text };
						cell.SetMap(map);
						SymbolTable.Register(map);
						SymbolTable.DictValues.Add(map);
						scope.Words.Remove(cell);
						// Chained maps share one group: the first chained map of the clause
						// becomes the head and collects in MapItems the MapValue of itself and of
						// each later chained one. A chained map reads its arguments from its own
						// token position; an unchained one reads them from the clause's first
						// token.
						if (cell.IsChained)
						{
							if (!hasGroup)
							{
								hasGroup = true;
								groupHead = cell;
								groupHead.MapItems = new List<MapValue>();
							}
							BuildInvocationArgs(node, tokenNode, isGlobal);
							groupHead.MapItems.Add(map);
						}
						else BuildInvocationArgs(node, null, isGlobal);

						// The same map is then bound by name in member bodies when global, in
						// nested clauses and in later siblings.
						if (isGlobal) blocks.ForEach(block => RewriteOperands(block.SubClauses.First, cell, true));
						RewriteOperands(scope.SubClauses.First, cell, isGlobal);
						RewriteOperands(node.Next, cell, isGlobal);

					}
				}
				RewriteOperands(scope.SubClauses.First, isGlobal);
			}
		}
		/// <summary>
		/// Reads name and value pairs between the first open brace after the invoker and the next
		/// close brace, ignoring commas and chevrons. Each name cell is marked as having content
		/// and stripped of quotes; each value creates a scalar named label.name, a slot in the
		/// block whose id is that scalar's height, and a member-field cell that binds later words
		/// with that text. Example: for a map labelled p and `p { x 1, y 2 }`, the block gets slots
		/// x and y with scalars p.x and p.y. The block is kept in the invoker's Extra for
		/// BuildCaseStatement and BuildSwitchBody.
		/// </summary>
		internal void BuildInvocationArgs(LinkedListNode<Clause> node, LinkedListNode<Cell> start = null, bool isGlobal = false)
		{
			var invokerNode = start == null ? node.Value.Tokens.First : start;        //  invoker
			var cellNode = invokerNode.Next;
			var map = invokerNode.Value.Content as MapValue;
			var block = new BlockNode { Map = map };
			string label = map.Label;
			if (cellNode != null)
			{
				//	the parameter count is defined implicitly by alternating names and values
				bool isName = false;       //  name expected
				string parameterName = null;           //  param name
				bool opened = false;
				for (; cellNode != null; cellNode = cellNode.Next)
				{
					var cell = cellNode.Value;
					if (cell.IsOpenBrace)
					{
						opened = true;
						// After an open brace the loop moves straight on to the next cell, so the
						// brace is never taken as a name.
						cellNode = cellNode.Next;
						cell = cellNode.Value;
					}
					if (!cell.IsCloseBrace)
					{
						if (opened && !cell.IsComma && !cell.IsChevron)
						{
							isName = !isName;
							if (isName) { cell.HasContent = true; parameterName = TextRules.StripQuotes(cell.Text); }
							else
							{
								var reference = label + "." + parameterName;  //  invoker ~ param name
								var scalar = new Scalar(reference);      //  reference
								SymbolTable.Register(scalar);                          //  needed; param refs are gathered later
								block.Items.Add(new SymbolSlot { Name = parameterName, Id = scalar.Height });
								var parameterCell = new Cell(reference, true)
								{
									Key = parameterName,
									IsMemberField = true
								};
								parameterCell.SetScalar(scalar);
								if (isGlobal) blocks.ForEach(member => ReplaceWithReferences(member.SubClauses.First, parameterCell));
								ReplaceWithReferences(node.Next, parameterCell);
							}
						}
					}
					else break;
				}
			}
			invokerNode.Value.Extra = block;
		}

		/// <summary>
		/// Binds each unresolved word matching the map's name to that map. When the word is
		/// followed by a right arrow, the cell after the arrow names a member: the name comes from
		/// its content's name, a scalar's string value, or the text of a list or map cell, and is
		/// added to ModuleNames. The member gets a parent of matching kind named label.member.
		/// Example: for `p -&gt; q` with q a scalar and nothing after it, q becomes a scalar member
		/// with parent scalar p.q, and later words with text p.q are bound to it.
		/// </summary>
		internal void RewriteOperands(LinkedListNode<Clause> node, Cell term, bool isGlobal = false)		//	term is unfinished new:
		{
			for (; node != null; node = node.Next)
			{
				var scope = node.Value;
				LinkedListNode<Cell> nextCell;
				for (LinkedListNode<Cell> cellNode = scope.Words.First; cellNode != null; cellNode = nextCell)
				{
					var cell = cellNode.Value;
					nextCell = cellNode.Next;
					if (!cell.HasContent && cell.TextLength == term.TextLength && cell.Text == term.Text)
					{
						var tokenNode = scope.Tokens.Find(cell);           //  guaranteed to be found
						var map = term.MapValue;
						cell.SetMap(map);
						scope.Words.Remove(cell);
						var operatorNode = tokenNode.Next;
						if (operatorNode != null && operatorNode.Value.IsRightArrow)
						{
							var memberNode = operatorNode.Next;
							var member = memberNode.Value;
							Expression content = member.Content;
							string label = map.Label;
							string memberName = null;
							if (content != null) { if (content.Name != null) memberName = content.Name; else if (content is Scalar) memberName = ((Scalar)content).StringValue; }
							else if (member.IsList || member.IsMap) memberName = member.Text;

							if (StringHelper.HasText(memberName))
							{
								member.Key = memberName;
								SymbolTable.ModuleNames.Add(memberName);                                      //  this is also used elsewhere for selective refinement
								string qualified = label + "." + memberName;
								if (member.HasContent && !member.IsScalar) member.SetText(qualified);		//	ref for the defs
								var afterNode = memberNode.Next;
								bool hasAfter = afterNode != null;
								var after = afterNode?.Value;
								// The order of tests matters: a cell already marked list or map
								// wins over a scalar followed by a bracket or brace, and only a
								// scalar with neither follower becomes a plain scalar member. For
								// cells already marked list or map, the parent is created but
								// neither registered nor spread.
								if (member.IsList)
								{
									member.IsListMember = true;
									var list = new GroupItem(qualified);
									member.Parent = list;
								}
								else if (hasAfter && (member.IsScalar && (after.IsOpenBracket || after.IsList)))
								{
									member.IsListMember = true;
									var list = new GroupItem(qualified);
									member.Parent = list;
									SymbolTable.Register(list);
									var listCell = new Cell(qualified, true);
									listCell.SetList(list);
									if (isGlobal) blocks.ForEach(block => MarkPendingTerms(block.SubClauses.First, listCell));
									MarkPendingTerms(node.Next, listCell);
								}
								else if (member.IsMap)
								{
									member.IsMapMember = true;
									var nested = new MapValue(qualified) { Label = qualified };
									member.Parent = nested;
								}
								else if (hasAfter && (member.IsScalar && (after.IsOpenBrace || after.IsMap)))
								{
									member.IsMapMember = true;
									var nested = new MapValue(qualified) { Label = qualified };
									member.Parent = nested;
									member.IsQualified = true;
									SymbolTable.Register(nested);
									var mapCell = new Cell(qualified, true);
									member.SetMap(nested);
									mapCell.SetMap(nested);
									// A scalar followed by a brace or map becomes a nested map
									// registered under the qualified name, and words with that
									// name are rewritten by this same method, so their own arrow
									// members resolve against the nested map.
									if (isGlobal) blocks.ForEach(block => RewriteOperands(block.SubClauses.First, mapCell, true));
									RewriteOperands(node.Next, mapCell, isGlobal);
								}
								else if (member.IsScalar)
								{
									member.IsScalarMember = true;
									var scalar = new Scalar(qualified);
									member.Parent = scalar;
									SymbolTable.Register(scalar);
									var scalarCell = new Cell(qualified, true);
									scalarCell.SetScalar(scalar);
									if (isGlobal) blocks.ForEach(block => ReplaceWithReferences(block.SubClauses.First, scalarCell));
									ReplaceWithReferences(node.Next, scalarCell);
								}
							}
						}
					}
				}
				RewriteOperands(scope.SubClauses.First, term, isGlobal);
			}
		}
		#endregion
		#region			MarkPendingTerms: literals:
		/// <summary>
		/// Gives every word marked as a list its GroupItem, registers it, records it in ListValues
		/// and binds same-named words to it. Only this first occurrence is marked qualified, which
		/// BuildCondition treats as the list's declaration; occurrences bound later are not.
		/// </summary>
		internal void MarkPendingTerms()
		{
			MarkPendingTerms(rootBlocks.First, true);
			blocks.ForEach(block => MarkPendingTerms(block.SubClauses.First, false));
		}
		internal void MarkPendingTerms(LinkedListNode<Clause> node, bool isGlobal = false)
		{
			for (; node != null; node = node.Next)
			{
				var scope = node.Value;
				var cellNode = scope.Words.First;
				bool hasGroup = false;
				Cell groupHead = null;
				LinkedListNode<Cell> nextCell;
				for (; cellNode != null; cellNode = nextCell)
				{
					var cell = cellNode.Value; nextCell = cellNode.Next;
					if (!cell.HasContent && cell.IsList)
					{
						var list = new GroupItem(cell.Text);
						cell.IsQualified = true;
						cell.SetList(list);
						SymbolTable.Register(list);
						// Chained list words of one clause are grouped under the first of them,
						// whose ListItems BuildLoopHeader takes as the loop items.
						if (cell.IsChained)
						{
							if (!hasGroup)
							{
								hasGroup = true;
								groupHead = cell;
								groupHead.ListItems = new List<GroupItem>();
							}
							groupHead.ListItems.Add(list);
						}
						SymbolTable.ListValues.Add(list);
						if (isGlobal) blocks.ForEach(block => MarkPendingTerms(block.SubClauses.First, cell));
						MarkPendingTerms(scope.SubClauses.First, cell);
						MarkPendingTerms(node.Next, cell);
					}
				}
				MarkPendingTerms(scope.SubClauses.First, isGlobal);
			}
		}
		/// <summary>
		/// Binds matching unresolved words to the term's list and removes them from the words, at
		/// every depth.
		/// </summary>
		internal void MarkPendingTerms(LinkedListNode<Clause> node, Cell term)
		{
			for (; node != null; node = node.Next)
			{
				var scope = node.Value;
				LinkedListNode<Cell> nextCell;
				for (LinkedListNode<Cell> cellNode = scope.Words.First; cellNode != null; cellNode = nextCell)
				{
					var cell = cellNode.Value;
					nextCell = cellNode.Next;
					if (!cell.HasContent && cell.TextLength == term.TextLength && cell.Text == term.Text)
					{
						cell.SetList(term.ListValue);
						scope.Words.Remove(cell);
					}
				}
				MarkPendingTerms(scope.SubClauses.First, term);
			}
		}
		#endregion
		#region			ReplaceWithReferences:	variables and "boolean" literals
		/// <summary>
		/// The last resolving pass: every word still without content becomes a new scalar named by
		/// its text, and later words with the same text in reach are bound to that same scalar.
		/// </summary>
		internal void ReplaceWithReferences()
		{
			ReplaceWithReferences(rootBlocks.First, true);
			blocks.ForEach(block => ReplaceWithReferences(block.SubClauses.First, false));
		}
		internal void ReplaceWithReferences(LinkedListNode<Clause> node, bool isGlobal = false)
		{
			for (; node != null; node = node.Next)
			{
				var scope = node.Value;
				LinkedListNode<Cell> nextCell;
				for (LinkedListNode<Cell> cellNode = scope.Words.First; cellNode != null; cellNode = nextCell)
				{
					nextCell = cellNode.Next;
					var cell = cellNode.Value;
					// Example: a global bare word n gets a scalar named n, and every later bare n,
					// in following clauses, in nested ones and, because it is global, in every
					// member body, is bound to that one scalar rather than getting its own.
					if (!cell.HasContent)
					{
						cell.IsQualified = true;
						var scalar = new Scalar(cell.Text);
						cell.SetScalar(scalar);
						SymbolTable.Register(scalar);
						scope.Words.Remove(cell);
						if (isGlobal) blocks.ForEach(block => ReplaceWithReferences(block.SubClauses.First, cell));
						ReplaceWithReferences(scope.SubClauses.First, cell);
						ReplaceWithReferences(node.Next, cell);
					}
				}
				ReplaceWithReferences(scope.SubClauses.First, isGlobal);
			}
		}
		//--------------------------------------------------------------------------------
		internal void ReplaceWithReferences(LinkedListNode<Clause> node, Cell term)
		{	// term is already resolved, matching cells are connected to it:
			for (; node != null; node = node.Next)
			{
				var scope = node.Value;
				LinkedListNode<Cell> nextCell;
				for (LinkedListNode<Cell> cellNode = scope.Words.First; cellNode != null; cellNode = nextCell)
				{
					var cell = cellNode.Value; nextCell = cellNode.Next;
					if (!cell.HasContent && cell.TextLength == term.TextLength && cell.Text == term.Text)
					{
						if (term.IsScalar) cell.SetScalar(term.ScalarValue);
						else cell.SetContent(term.Content);
						// A member-field term adds its key to ModuleNames the first time a word is
						// bound to it.
						if (term.IsMemberField && !SymbolTable.ModuleNames.Contains(term.Key)) SymbolTable.ModuleNames.Add(term.Key);
						scope.Words.Remove(cell);
					}
				}
				ReplaceWithReferences(scope.SubClauses.First, term);
			}
		}
		#endregion

		#region      DumpTypifyData:	typifying/inlining stages
		/// <summary>
		/// Types function parameters from their call sites and rebinds parameter cells to the typed
		/// values, then prints every function's parameters. Calls are scanned in the global scope
		/// and, when set, the entry member's body; then each member body has its parameter cells
		/// rebound. In the listing S, L and R mark a scalar, list or map runtime value and A
		/// anything else.
		/// </summary>
		internal void DumpTypifyData()
		{
			DumpTypifyData(rootBlocks.First);
			//	global parameter typing
			if (compiler.Root.EntryClause != null) DumpTypifyData(compiler.Root.EntryClause.SubClauses.First);
			//	member parameter typing
			blocks.ForEach(block => {
				var argumentIds = new List<int>();
				var symbol = block.Owner;
				symbol.Parameters.ForEach(parameter => argumentIds.Add(parameter.Ordinal));
				DumpTypifyData(block.SubClauses.First, argumentIds);
			});
			Debug.Print("\nTYPIFY DATA\n");
			foreach (var entry in compiler.Root.Lookup)
			{
				string name = entry.Key;
				var function = entry.Value;
				Debug.Print("\nfunc: " + name);
				function.Parameters.ForEach(parameter =>
				{
					string parameterName = parameter.Name;
					int ordinal = parameter.Ordinal;
					var value = SymbolTable.RuntimeValues[ordinal];
					string kind = "A";
					if (value is Scalar) kind = "S";
					else if (value is GroupItem) kind = "L";
					else if (value is MapValue) kind = "R";
					Debug.Print("[" + ordinal.ToString() + "] " + parameterName + " " + kind);
				});
			}
			Debug.Print("\nEND TYPIFY DATA\n\n");
		}
		//--------------------------------------------------------------------------------
		internal void DumpTypifyData(Symbol symbol, LinkedListNode<Clause> node)		//	collect called functions
		{
			// Adds each function referenced in these clauses, at any depth, once to the symbol's
			// Children unless the symbol is already public; the referenced name is looked up in
			// the root lookup.
			for (; node != null; node = node.Next)
			{
				var scope = node.Value;
				for (LinkedListNode<Cell> cellNode = scope.Tokens.First; cellNode != null; cellNode = cellNode.Next)
				{
					var cell = cellNode.Value;
					var name = cell.Text;
					if (cell.IsReference && !symbol.IsPublic)
					{
						var called = compiler.Root.Lookup[name];
						if (!symbol.Children.Contains(called)) symbol.Children.Add(called);
					}
				}
				DumpTypifyData(symbol, scope.SubClauses.First);
			}
		}
		/// <summary>
		/// Walks clauses depth first and, at each reference to a function that is not yet public,
		/// types its parameters from the cells that follow the call. A scalar argument gives
		/// Bank.Second, a list Bank.Third and a map Bank.Fourth; the parameter's runtime value is
		/// replaced by a fresh value of that kind and fixed, so later calls keep it. Example: for g
		/// with parameters a and b called as `g 3 xs`, with 3 a scalar and xs a list, a becomes a
		/// scalar and b a list, both fixed, and g stays public.
		/// </summary>
		internal void DumpTypifyData(LinkedListNode<Clause> node)
		{
			for (; node != null; node = node.Next)
			{
				var scope = node.Value;
				for (LinkedListNode<Cell> cellNode = scope.Tokens.First; cellNode != null; cellNode = cellNode.Next)
				{
					var cell = cellNode.Value;
					if (cell.IsReference)
					{
						var symbol = cell.Reference;

						if (!symbol.IsPublic)
						{
							var parameters = cell.Reference.Parameters;
							int count = parameters.Count;
							int last = count - 1;
							int index = 0;
							int typed = 0;
							while (index < count)
							{
								bool isLast = index == last;
								bool allTyped = typed == count;
								cellNode = cellNode.Next;
								// Typing stops at the end of the tokens, at an open paren, or at
								// the last parameter when more cells follow and the argument is
								// not itself a call; such a parameter stays unfixed, the function
								// does not stay public, and the second typing pass looks at it
								// again.
								if (cellNode == null) { break; }
								var argument = cellNode.Value;
								if (isLast && cellNode.Next != null && !argument.IsBuiltin && !argument.IsReference && !argument.IsCommandRef) { break; }
								var parameter = parameters[index];
								if (parameter.IsFixed) { typed++; }
								else
								{
									if (argument.IsOpenParen) break;
									else if (argument.IsScalar || argument.ContentOrRef is Scalar)
									{ typed++; parameter.IsFixed = true; parameter.Access = Bank.Second; SymbolTable.RuntimeValues[parameter.Ordinal] = new Scalar(parameter.Name); }
									else if (argument.IsList || argument.ContentOrRef is GroupItem)
									{
										if (!allTyped || cellNode.Next == null)
										{ typed++; parameter.IsFixed = true; parameter.Access = Bank.Third; SymbolTable.RuntimeValues[parameter.Ordinal] = new GroupItem(parameter.Name); }
									}
									else if (argument.IsMap || argument.ContentOrRef is MapValue)
										if (!allTyped || cellNode.Next == null)
										{ typed++; parameter.IsFixed = true; parameter.Access = Bank.Fourth; SymbolTable.RuntimeValues[parameter.Ordinal] = new MapValue(parameter.Name); }
								}
								index++;
							}
							// Once every parameter is typed the function is marked public, which
							// stops later passes from typing or descending into it again. While
							// its body is walked it counts as public too, so a recursive call
							// that cannot be typed yet does not loop forever.
							bool allFixed = typed == count;
							symbol.IsPublic = true;         //  typify check!
							DumpTypifyData(symbol.Body.SubClauses.First);              //  pass it through the function!
							symbol.IsPublic = allFixed;
						}
					}
					// Argument scanning moves cellNode past the consumed arguments and can run off
					// the end; the outer loop then stops instead of advancing from null.
					if (cellNode == null) break;
				}
				DumpTypifyData(scope.SubClauses.First);
			}
		}
		/// <summary>
		/// Applies every parameter ordinal of a member to each clause's tokens, at every depth.
		/// </summary>
		internal void DumpTypifyData(LinkedListNode<Clause> node, List<int> argumentIds)		//	return by reference
		{
			for (; node != null; node = node.Next)
			{
				var scope = node.Value;
				argumentIds.ForEach(argumentId => DumpTypifyData(scope.Tokens.First, argumentId));
				DumpTypifyData(scope.SubClauses.First, argumentIds);
			}
		}
		/// <summary>
		/// Rebinds each cell whose Index equals the ordinal to the ordinal's current runtime value,
		/// which typing may have replaced; Width and IsLocked are set again because a replacement
		/// is a new object.
		/// </summary>
		internal void DumpTypifyData(LinkedListNode<Cell> node, int argumentId)
		{
			for (; node != null; node = node.Next)
			{
				var cell = node.Value;
				if (cell.Index == argumentId)
				{
					var value = SymbolTable.RuntimeValues[argumentId]; value.Width = argumentId; value.IsLocked = true;
					switch (value)
					{
					case Scalar scalar: cell.SetScalar(scalar); break;
					case GroupItem list: cell.SetList(list); break;
					case MapValue map: cell.SetMap(map); break;
					}
				}
			}
		}
		#endregion
		#region			BindFunctionArguments:	parsing scopes into code logic
		/// <summary>
		/// Builds one expression per sub-clause of a member, adds it in order to the member's scope
		/// slot with owner and lookup set, and executes it at once through TextRules. The scope is
		/// found by the header's first token text, the name registered in ExtractNestedBlocks. A
		/// sub-clause that builds nothing stops structuring with a function statement error.
		/// </summary>
		internal void BindFunctionArguments(Clause block)
		{
			var header = block.Tokens.First.Value;
			var scope = SymbolTable.Executor.Scopes[header.Text];
			for (var node = block.SubClauses.First; node != null; node = node.Next)
			{
				var statement = BuildExpression(node.Value.Tokens.First);
				if (statement == null) throw ScriptException.CreateFunctionStatementError(header.Text, node.Value);
				scope.Slot.Items.Add(statement);
				statement.Owner = scope.Slot;
				scope.Slot.Lookup = scope;
				TextRules.ExecuteStatement(statement, scope.Slot);
			}
		}
		/// <summary>
		/// Same as BindFunctionArguments for any sequence: each clause's tokens become an
		/// expression appended to owner and executed in order; used for the global scope and for
		/// the bodies of ifs, assignments and declarations.
		/// </summary>
		internal void BindListItems(Sequence owner, LinkedList<Clause> clauses)
		{
			LinkedListNode<Clause> next;
			for (var node = clauses.First; node != null; node = next)
			{
				next = node.Next;
				var statement = BuildExpression(node.Value.Tokens.First);
				if (statement == null) throw ScriptException.CreateStatementError(node.Value);
				owner.Items.Add(statement);
				statement.Owner = owner;
				TextRules.ExecuteStatement(statement, owner);
			}
		}
		/// <summary>
		/// Chooses a builder from the first cell of a token run; the tests run in priority order,
		/// so a cell that is both builtin and scalar is built as a call. Inline cells from
		/// ComposeStatements are statements: deferred ones become if or brace forms, exported ones
		/// the forms AssignStatementKind chose, and one with neither flag yields null. A lone cell
		/// yields its content or reference, a cell before an arithmetic operator a compound
		/// expression, an open paren a calculation, and a scalar a variable reference subscripted
		/// by the rest, or the bare scalar when the rest builds nothing.
		/// </summary>
		internal Expression BuildExpression(LinkedListNode<Cell> node)
		{
			if (node == null) return null;
			else
			{
				var nextNode = node.Next;
				bool isLast = nextNode == null;
				var cell = node.Value;
				if (cell.IsInline)
				{
					if (cell.IsDeferred) return BuildCallExpression(node);
					if (cell.IsExported) return BuildReturnStatement(node);
				}
				else
				{
					if (cell.IsBuiltin) return BuildFunctionCall(node);
					if (cell.IsTagged) return BuildLambda(node);
					if (cell.IsReference) return BuildNewObject(node);
					if (cell.IsList || cell.IsOpenBracket) return cell.IsChained ? BuildLoopHeader(node) : BuildCondition(node);
					if (cell.IsMap || cell.IsOpenBrace) return cell.IsChained ? BuildSwitchBody(node) : BuildCaseStatement(node);
					if (cell.IsStageMarker) return BuildJumpStatement(node);
					if (isLast) return cell.ContentOrRef;
					if (nextNode.Value.IsArithmetic) return BuildCompoundExpression(node);    //  cond stuff
					if (cell.IsOpenParen)      //  parenthesis
					{
						LinkedList<Token> tokens;
						if (!TryCollectTokens(node, out tokens)) return CollectTailTokens(ref node);
						return new CalculationNode { Engine = new Calculator(tokens) };
					}
					if (cell.IsScalar)
					{
						var scalar = cell.ScalarValue;                        //  any variable snap?
						if (scalar != null)
						{
							var reference = new VariableReference(scalar);
							var subscript = BuildExpression(nextNode);
							if (subscript == null) return scalar;
							reference.Subscript = subscript;
							return reference;
						}
					}
					if (cell.IsIndexed) return cell.Content;      //  literal snap!
				}
				return null;
			}
		}
		/// <summary>
		/// Same dispatch as BuildExpression without the inline statement check, for parts inside a
		/// statement. A qualified, unchained map cell returns the invocation block in its Extra
		/// instead of building a case statement.
		/// </summary>
		internal Expression BuildExpressionNoCache(LinkedListNode<Cell> node)
		{
			if (node == null) return null;
			else
			{
				var nextNode = node.Next;
				bool isLast = nextNode == null;
				var cell = node.Value;
				if (cell.IsBuiltin) return BuildFunctionCall(node);
				else if (cell.IsTagged) return BuildLambda(node);
				else if (cell.IsReference) return BuildNewObject(node);
				else if (cell.IsList || cell.IsOpenBracket) return cell.IsChained ? BuildLoopHeader(node) : BuildCondition(node);
				else if (cell.IsMap || cell.IsOpenBrace)
					return cell.IsChained ? BuildSwitchBody(node) : (!cell.IsQualified ? BuildCaseStatement(node) : cell.Extra);
				else if (cell.IsStageMarker) return BuildJumpStatement(node);
				else if (isLast) return cell.ContentOrRef;
				else if (nextNode.Value.IsArithmetic) return BuildCompoundExpression(node);    //  cond stuff
				else if (cell.IsOpenParen)      //  parenthesis
				{
					LinkedList<Token> tokens;
					if (!TryCollectTokens(node, out tokens)) return CollectTailTokens(ref node);
					return new CalculationNode { Engine = new Calculator(tokens) };
				}
				else
				{
					if (cell.IsScalar)
					{
						var scalar = cell.ScalarValue;                        //  any variable snap?
						if (scalar != null)
						{
							var reference = new VariableReference(scalar);
							var subscript = BuildExpression(nextNode);
							if (subscript == null) return scalar;
							reference.Subscript = subscript;
							return reference;
						}
					}
					if (cell.IsIndexed) return cell.Content;      //  literal snap!
					else return null;
				}
			}
		}
		/// <summary>
		/// Builds an expression from the cells after the open paren up to the first close paren,
		/// copied into a scratch clause. node is moved to that close paren, or to null when none
		/// follows, so the caller's next step lands after it. Example: for `( y + 1 ) z` the
		/// expression comes from `y + 1` and the caller continues at z.
		/// </summary>
		internal Expression CollectTailTokens(ref LinkedListNode<Cell> node)
		{
			var inner = new Clause();
			node = node.Next;
			while (node != null)
			{
				var cell = node.Value;
				if (!cell.IsCloseParen)
				{
					inner.Tokens.AddLast(cell);
					node = node.Next;
				}
				else break;
			}
			return BuildExpression(inner.Tokens.First);
		}
		/// <summary>
		/// Builds from a left cell, an operator and an optional right side. With nothing after the
		/// operator the result is an assignment carrying only the left content and the operator
		/// group; with one right cell the right side is built from it. With more, the whole run
		/// from the left cell is first tried as a calculator expression, and only if that fails is
		/// the right side built from the cells after the operator. Example: `x + f 3` fails at the
		/// call f, so the result is an Assignment over x, with the operator group of + and the call
		/// f 3 as target.
		/// </summary>
		internal Expression BuildCompoundExpression(LinkedListNode<Cell> node)
		{
			var operatorNode = node.Next;
			var operandNode = operatorNode?.Next;
			var restNode = operandNode?.Next;
			var left = node.Value;
			var operation = operatorNode.Value;
			if (operandNode == null) return new Assignment { Operand = left.Content, Kind = operation.OperatorGroup };
			else
			{
				Expression right;
				if (restNode == null) right = BuildExpression(operandNode);
				else
				{
					LinkedList<Token> tokens;
					if (TryCollectTokens(node, out tokens)) return new CalculationNode { Engine = new Calculator(tokens) };
					right = BuildExpression(operandNode);
				}
				if (right == null) return null;
				else return new Assignment { Operand = left.Content, Target = right, Kind = operation.OperatorGroup };
			}
		}
		/// <summary>
		/// Converts a run of cells into calculator tokens: scalar contents as values, binary
		/// operators, and open and close parens. Visible numeric scalars become double constants,
		/// other scalars references read later. It fails on two values in a row, on any other kind
		/// of cell, or when an open paren stays unclosed; on failure tokens may be partly filled.
		/// Example: `( 2 + x )` gives open, 2.0, plus, x, close, with depth back at zero.
		/// </summary>
		internal bool TryCollectTokens(LinkedListNode<Cell> node, out LinkedList<Token> tokens)            //  could be just one ( ) bracket
		{
			tokens = new LinkedList<Token>();
			byte depth = 0;
			bool success = true;
			bool afterValue = false;
			for (; node != null; node = node.Next)
			{
				var cell = node.Value;
				if (cell.Content is Scalar scalar)              //  single variable ref
				{
					if (afterValue) return false;
					afterValue = true;
					if (scalar.IsVisible && ScalarFactory.IsNumeric(scalar)) tokens.AddLast(new Token(ScalarFactory.ScalarToDouble(scalar)));
					else tokens.AddLast(new Token(scalar));
				}
				else
				{
					afterValue = false;
					if (cell.IsBinaryArithmetic) tokens.AddLast(new Token(cell.OperatorGroup));
					else if (cell.IsOpenParen)
					{
						depth++;
						tokens.AddLast(new Token(true));
					}
					else if (cell.IsCloseParen)
					{
						depth--;
						tokens.AddLast(new Token(false));
					}
					else
					{
						success = false;
						break;
					}
				}
			}
			if (depth > 0) success = false;
			return success;
		}
		//--------------------------------------------------------------------------------
		internal Expression BuildCondition(LinkedListNode<Cell> node)
		{
			// Builds the expression for a list head or a bracket literal. An open bracket makes an
			// anonymous list from the following items up to the close bracket, skipping commas and
			// open brackets. A qualified list word, its first occurrence, becomes a function
			// declaration: a following bracket or scalar gives parameter types, anything else a
			// generator whose body is built from the rest, a leading right arrow marking it
			// returning; it is enabled only when it has neither.
			var cell = node.Value;
			var list = cell.ListValue;
			var nextNode = node.Next;
			LinkedListNode<Cell> secondNode = null;
			LinkedListNode<Cell> thirdNode = null;
			bool hasNext = nextNode != null;
			bool hasSecond = false;
			bool hasThird = false;
			if (hasNext)
			{
				secondNode = nextNode.Next;
				hasSecond = secondNode != null;
				if (hasSecond)
				{
					thirdNode = secondNode.Next;
					hasThird = thirdNode != null;
				}
			}
			if (cell.IsOpenBracket)			//	related to calling by a package
			{
				list = new GroupItem();
				for (LinkedListNode<Cell> itemNode = nextNode; itemNode != null; itemNode = itemNode.Next)
				{
					var item = itemNode.Value;
					if (!item.IsCloseBracket)
					{
						if (!item.IsOpenBracket && !item.IsComma) list.Children.Add(item.ContentOrRef as Item);
					}
					else break;
				}
			}
			else
			{
				if (cell.IsQualified)
				{
					var declaration = new FunctionDeclaration { List = list };
					LinkedListNode<Cell> itemNode = nextNode;
					if (itemNode != null)
					{
						Cell item = itemNode.Value;
						if (item.IsOpenBracket || item.IsScalar)
						{
							declaration.ParameterTypes = new List<Item>();
							if (item.IsOpenBracket) itemNode = itemNode.Next;
							for (; itemNode != null; itemNode = itemNode.Next)
							{
								Cell parameter = itemNode.Value;
								if (!parameter.IsCloseBracket)
								{
									if (!parameter.IsOpenBracket && !parameter.IsComma) declaration.ParameterTypes.Add(parameter.ContentOrRef as Item);
								}
								else break;
							}
						}
						else
						{
							declaration.IsGenerator = true;
							if (item.IsRightArrow)
							{
								declaration.IsReturning = true;
								itemNode = itemNode.Next;
							}
							declaration.Body = BuildExpressionNoCache(itemNode);
						}
					}
					declaration.IsEnabled = (declaration.ParameterTypes == null || declaration.ParameterTypes.Count == 0) && declaration.Body == null;
					return declaration;
				}
				else
				{
					// Uses of an existing list. A following bracket, call, list, map or paren
					// makes a reference whose parent is built from the rest. With one following
					// cell, a double right arrow gives a null check, a left arrow a push and a
					// scalar a slot reference. With two or more and no arrow in either of the next
					// two cells, the next cell's content is bound and the operand built from the
					// one after, so `xs i v` binds i with operand v. Operator combinations not
					// handled below return the list itself.
					if (hasNext)
					{
						var next = nextNode.Value;
						Cell second = null;
						bool isArrow = next.IsRightArrow;
						bool isPush = next.IsLeftArrow;
						bool isNullCheck = next.IsDoubleRightArrow;
						bool hasOperator = isArrow || isPush || isNullCheck;
						if (next.IsOpenBracket) return new ListReference(list) { Parent = BuildCondition(nextNode) };
						else if (next.IsBuiltin || next.IsReference || next.IsCommandRef || next.IsList || next.IsMap) return new ListReference(list) { Parent = BuildExpression(nextNode) };	//	recursively desugar
						else if (next.IsOpenParen) return new ListReference(list) { Parent = CollectTailTokens(ref nextNode) };		//	parenthesis expansion
						if (!hasSecond)
						{
							if (isNullCheck) return new IndirectReference(list) { IsResolved = true, IsDirty = true, IsAssigned = false };
							else if (isPush) return new IndirectReference(list) { IsResolved = true, IsCached = true, IsAssigned = false };
							else if (next.IsScalar)
							{
								var slot = new SlotReference(list);
								slot.Bind(next.Content);
								return slot;
							}
							else return new ListReference(list) { Parent = BuildExpression(nextNode) };
						}
						//--------------------------------
						second = secondNode.Value;
						bool secondArrow = second.IsRightArrow;
						bool secondPush = second.IsLeftArrow;
						bool secondNullCheck = second.IsDoubleRightArrow;
						bool secondHasOperator = secondArrow || secondPush || secondNullCheck;
						if (!(hasOperator || secondHasOperator))
						{
							var reference = new IndirectReference(list);
							reference.Operand = BuildExpressionNoCache(secondNode);            //  strongest snapping mode!
							reference.Bind(next.Content);
							return reference;
						}
						//--------------------------------
						if (isArrow) return new IndirectReference(list) { IsResolved = true, IsDeferred = true, IsAssigned = false, Operand = BuildExpressionNoCache(secondNode) };
						else if (isPush) return new IndirectReference(list) { IsResolved = true, IsCached = true, IsAssigned = false, Operand = BuildExpressionNoCache(secondNode) };
						else if (secondArrow)
						{
							// Here the operator sits second: the first cell's content is bound,
							// and for an arrow the operand is built from the third cell, or is
							// null when there is none.
							IndirectReference reference = new IndirectReference(list);
							reference.IsResolved = true;
							reference.IsDeferred = true;
							reference.Operand = BuildExpressionNoCache(thirdNode);
							reference.Bind(next.Content);
							return reference;
						}
						else if (secondPush)
						{
							IndirectReference reference = new IndirectReference(list);
							reference.IsResolved = true;
							reference.IsCached = true;
							reference.Bind(next.Content);
							return reference;
						}
						//--------------------------------
					}
				}
			}
			return list;
		}
		//--------------------------------------------------------------------------------
		internal Expression BuildLoopHeader(LinkedListNode<Cell> node)
		{
			// Builds the loop for a chained list word. LinkNode, set by MarkRetainedValues, points
			// at the bracketed list word of the clause; building it as a condition yields its
			// declaration, whose parameter types the loop takes. The items are the chained lists
			// MarkPendingTerms grouped on this head, and the loop is enabled only without
			// parameters.
			var cell = node.Value;
			List<Item> parameters;
			var declaration = BuildCondition(cell.LinkNode) as FunctionDeclaration;
			parameters = declaration != null ? declaration.ParameterTypes : null;
			var statement = new BlockStatement();
			statement.ParameterTypes = parameters;
			statement.Items = cell.ListItems;
			statement.IsEnabled = parameters == null || parameters.Count == 0;
			return statement;
		}
		//--------------------------------------------------------------------------------
		internal Expression BuildCaseStatement(LinkedListNode<Cell> node)
		{
			// Builds the expression for a map head or a brace literal, in the same shape as
			// BuildCondition for lists.
			var cell = node.Value;
			var map = cell.MapValue;
			var nextNode = node.Next;
			LinkedListNode<Cell> secondNode = null;
			LinkedListNode<Cell> thirdNode = null;
			bool hasNext = nextNode != null;
			bool hasSecond = false;
			bool hasThird = false;
			if (hasNext)
			{
				secondNode = nextNode.Next;
				hasSecond = secondNode != null;
				if (hasSecond)
				{
					thirdNode = secondNode.Next;
					hasThird = thirdNode != null;
				}
			}
			// A leading open brace makes an anonymous visible map: key and value cells alternate,
			// each consumed cell is marked as having content, and each value is stored under the
			// preceding key's text.
			if (cell.IsOpenBrace)         //  new ( parts
			{
				var itemNode = nextNode;
				map = new MapValue { IsVisible = true };
				string key = "";
				bool isKey = false;
				for (; itemNode != null; itemNode = itemNode.Next)
				{
					var item = itemNode.Value;
					if (!item.IsCloseBrace)
					{
						if (!item.IsOpenBrace && !item.IsComma && !item.IsChevron)
						{
							item.HasContent = true;
							isKey = !isKey;
							if (isKey) key = item.Text;
							else map.Members.Add(key, item.Content as Item);
						}
						else break;
					}
				}
			}
			else if (hasNext)
			{
				var next = nextNode.Value;
				Cell second;
				bool isArrow = next.IsRightArrow;
				bool isPush = next.IsLeftArrow;
				bool hasOperator = isArrow || isPush;
				if (next.IsOpenBrace)
				{
					// A qualified map followed by a brace is an invocation: its block from
					// BuildInvocationArgs already holds the slots, and the value cells inside the
					// braces fill their records in order. Example: for `p { x 1, y 2 }` the
					// records of slots x and y become the contents of 1 and 2. The block is empty
					// when it has no slots.
					if (cell.IsQualified)
					{
						LinkedListNode<Cell> itemNode = secondNode;      //  the rvalue position!
						BlockNode block = cell.Extra;
						int index = 0;
						bool isKey = false;
						for (; itemNode != null; itemNode = itemNode.Next)
						{
							var item = itemNode.Value;
							if (!item.IsCloseBrace)
							{
								if (!item.IsOpenBrace && !item.IsComma && !item.IsChevron)
								{
									item.HasContent = true;
									isKey = !isKey;
									if (!isKey) { block.Items[index].Record = item.Content as Item; index++; }
								}
							}
							else break;
						}
						block.IsEmpty = block.Items == null || block.Items.Count == 0;
						return block;
					}
					else return new RecordReference(map) { Parent = BuildExpression(nextNode) };       //  default new
				}
				else if (next.IsBuiltin || next.IsReference || next.IsCommandRef || next.IsList || next.IsMap) return new RecordReference(map) { Parent = BuildExpression(nextNode) };
				else if (next.IsOpenParen) return new RecordReference(map) { Parent = CollectTailTokens(ref nextNode) };
				else if (!hasSecond)
				{
					// A single scalar after the map is bound in an ExpressionNode; two or more
					// cells without an arrow or push build an OperatorNode with the next content
					// bound and the operand built from the second cell on.
					if (next.IsScalar)
					{
						ExpressionNode expression = new ExpressionNode(map);
						expression.Bind(next.Content);
						return expression;
					}
					else return new RecordReference(map) { Parent = BuildExpression(nextNode) };
				}
				else
				{
					second = secondNode.Value;
					if (!hasOperator)
					{
						OperatorNode operation = new OperatorNode(map);
						operation.Operand = BuildExpression(secondNode);
						operation.Bind(next.Content);
						return operation;
					}
					//--------------------------------
					if (isArrow)
					{
						// An arrow builds a branch. A member cell made by RewriteOperands gives
						// its key, or its content's name, as the branch text and its parent as the
						// condition, with the operand from the third cell when present. A plain
						// scalar is bound directly with the third cell as operand, or, with no
						// third cell, its name is bound as a string and the second cell is the
						// operand. The branch is literal when its Source is still null.
						BranchNode branch = new BranchNode(map);
						if (second.IsList || second.IsListMember)          //  most likely from previous stage
						{
							branch.Text = second.Key ?? second.Content.Name;    //  BEWARE OF THIS DEFAULT!
							branch.Condition = second.Parent;
							if (hasThird) branch.Operand = BuildExpression(thirdNode);
							else if (hasSecond) branch.Operand = BuildExpression(secondNode);
						}
						else if (second.IsMap || second.IsMapMember)          //  most likely from previous stage
						{
							branch.Text = second.Key ?? second.Content.Name;    //  BEWARE OF THIS DEFAULT!
							branch.Condition = second.Parent;
							//	should be same for mono and typed members:
							if (hasThird) branch.Operand = BuildExpression(thirdNode);
							else if (hasSecond) branch.Operand = BuildExpression(secondNode);
						}
						else if (second.IsScalar)
						{
							if (second.IsScalarMember)
							{
								branch.Text = second.Key ?? second.Content.Name;    //  BEWARE OF THIS DEFAULT!
								branch.Condition = second.Parent;
								if (hasThird) branch.Operand = BuildExpression(thirdNode);
							}
							else
							{
								if (hasThird)
								{
									var scalar = second.ScalarValue;
									if (scalar != null)
									{
										branch.Bind(scalar);
										branch.Operand = BuildExpression(thirdNode);
									}
								}
								else if (hasSecond)
								{
									var name = ScalarFactory.StringScalar(second.ContentOrRef.Name);
									branch.Bind(name);
									branch.Operand = BuildExpression(secondNode);
								}
							}
						}
						branch.IsLiteral = branch.Source == null;
						return branch;
					}
					//--------------------------------
					if (isPush)
					{
						// A left arrow builds a value node bound to the second cell's scalar when
						// it has one, or carrying its text otherwise.
						ValueNode value = new ValueNode(map);
						Scalar scalar = null;
						if (second.TryGetScalar(out scalar)) value.Bind(scalar);
						else value.Text = second.Text;
						return value;
					}
				}
			}
			return map;
		}
		//--------------------------------------------------------------------------------
		internal Expression BuildSwitchBody(LinkedListNode<Cell> node)
		{
			// Builds a switch over a run of chained map words such as `a b c { ... }`. The first
			// word standing directly before an open brace is built as an invocation, and its
			// emptiness and slot items are shared by the whole switch. Every word before the first
			// open brace adds its map to Entries and its invocation block from RewriteOperands to
			// Children.
			var first = node;
			var listNode = new ListNode();
			BlockNode block = null;
			for (; node != null; node = node.Next) if (node.Next.Value.IsOpenBrace)
				{
					block = BuildCaseStatement(node) as BlockNode;
					break;
				}
			listNode.IsEmpty = block.IsEmpty;
			listNode.Items = block.Items;
			node = first;
			for (; node != null; node = node.Next)
			{
				var cell = node.Value;
				if (!cell.IsOpenBrace)
				{
					listNode.Entries.Add(cell.MapValue);
					listNode.Children.Add(cell.Extra);
				}
				else break;
			}
			return listNode;
		}
		//--------------------------------------------------------------------------------
		internal Expression BuildCallExpression(LinkedListNode<Cell> node)
		{
			// Builds an if or brace statement from its inline head cell, whose Kind holds the
			// composed clause; count is the number of tokens in the head's own list. The condition
			// is a truth test over the whole run when there is one token or it starts with a call
			// or reference; otherwise it is a comparison when the first value is an item and the
			// next cell is a comparison or holds a scalar, and a truth test in every other case.
			var statement = node.Value.Kind;
			LinkedListNode<Cell> first = node;
			int count = node.List.Count;
			if (count < 1) return null;
			else
			{
				Condition condition;
				if (count == 1 || first.Value.IsReference || first.Value.IsBuiltin)
				{
					condition = new TruthTest(BuildExpressionNoCache(first));       //  first has to be parsed before if and else
				}
				else
				{
					var subject = first.Value.ContentOrRef;
					var nextNode = first.Next;
					var next = nextNode.Value;
					var isComparison = next.IsComparison;
					// Without a comparison operator the comparison uses Pane.ALSO. With one, the
					// operator cell is skipped and count drops by one, so the right side is a
					// single cell's content when one cell remains and is built from the rest
					// otherwise. Example: `x > 3` has count 3, then 2, and takes the content of 3;
					// `x > y + 1` has count 5, then 4, and builds y + 1.
					if (ScalarFactory.IsItemValue(subject) && (isComparison || next.HoldsScalar))
					{
						var comparison = new CompareExpression(subject) { Operator = isComparison ? (Pane)next.ComparisonZone : Pane.ALSO };
						if (!isComparison && count == 2)
						{
							comparison.Right = nextNode.Value.ContentOrRef;
						}
						else
						{
							if (isComparison)
							{
								count--;
								nextNode = nextNode.Next;
							}
							comparison.Right = count != 2 ? BuildExpression(nextNode) : nextNode.Value.ContentOrRef;
						}
						condition = comparison;
					}
					else condition = new TruthTest(BuildExpressionNoCache(first));      //  first has to be parsed before if and else
				}
				Assignable result;
				// A brace form yields an AssignStatement whose left and right are built from the
				// tokens of the scope's first two sub-clauses, the first part and the part after
				// an else marker; a multi-line if yields an IfStatement whose then and else lists
				// come from its branch clauses' sub-clauses. IsLocal and IsGlobal record whether
				// each part has content, and IsArray is set when neither has.
				if (statement.IsDirty)
				{
					result = new AssignStatement();
					var target = ((AssignStatement)result).Target;
					var branchNode = statement.SubClauses.First;
					if (result.IsLocal = branchNode.Value.Tokens.Count > 0)
					{
						var left = BuildExpression(branchNode.Value.Tokens.First);
						left.Owner = target;
						((AssignStatement)result).Left = left;
					}   //  if part
					LinkedListNode<Clause> elseNode;
					if ((elseNode = branchNode.Next) != null && (result.IsGlobal = elseNode.Value.Tokens.Count > 0))
					{
						var right = BuildExpression(elseNode.Value.Tokens.First);
						right.Owner = target;
						((AssignStatement)result).Right = right;
					} //  else part
				}
				else
				{
					result = new IfStatement();
					var branchNode = statement.SubClauses.First;
					if (result.IsLocal = branchNode.Value.SubClauses.Count > 0)
						BindListItems(((IfStatement)result).ThenOperand, branchNode.Value.SubClauses);     //  if part
					LinkedListNode<Clause> elseNode;
					if ((elseNode = branchNode.Next) != null && (result.IsGlobal = elseNode.Value.SubClauses.Count > 0))
						BindListItems(((IfStatement)result).ElseOperand, elseNode.Value.SubClauses);    //  else part
				}
				result.Place = condition;
				result.IsArray = !result.IsLocal && !result.IsGlobal;
				return result;
			}
		}
		//--------------------------------------------------------------------------------
		internal Expression BuildReturnStatement(LinkedListNode<Cell> node)
		{
			// Builds the form AssignStatementKind chose for a queued clause reached through the
			// head's Kind; a list head always counts as flagged rather than terminal. A terminal
			// clause assigns its second token's item to the head's scalar; a flagged one adds an
			// operand to a list or sets a key and value on a map; a locked one declares the head's
			// scalar, or is an unnamed declaration when public. Each form binds the clause's
			// sub-clauses into its slot, and any other clause gives null.
			var statement = node.Value.Kind;
			var firstNode = statement.Tokens.First;
			var head = firstNode.Value;
			if (head.IsList)        //  ++ or --
			{
				statement.IsTerminal = false;
				statement.IsFlagged = true;
			}
			if (statement.IsTerminal)
			{
				var assignment = new VariableAssignment(statement.Tokens.First.Value.ScalarValue);
				var valueCell = statement.Tokens.First.Next.Value;
				var value = valueCell.Content as Item;
				if (value != null)
					assignment.SetSource(value);
				BindListItems(assignment.Slot, statement.SubClauses);
				return assignment;
			}
			else if (statement.IsFlagged)
			{
				var operatorCell = firstNode.Value;
				if (operatorCell.IsList)        //  postfix
				{
					var add = new ListAddNode(operatorCell.ListValue, firstNode.Next.Value.ContentOrRef as Item);       //  the operand follows the operator
					BindListItems(add.Slot, statement.SubClauses);
					return add;
				}
				else if (operatorCell.IsMap)       //  prefix
				{
					var field = new RecordFieldNode(operatorCell.MapValue, firstNode.Next.Value.ScalarValue, firstNode.Next.Next.Value.ContentOrRef as Item);
					BindListItems(field.Slot, statement.SubClauses);
					return field;
				}
			}
			else if (statement.IsLocked)
			{       //	can happen in classic or scope syntax:
				var declaration = statement.IsPublic ? new Declaration() : new Declaration(statement.Tokens.First.Value.ScalarValue);
				BindListItems(declaration.Slot, statement.SubClauses);
				return declaration;
			}
			return null;
		}
		//--------------------------------------------------------------------------------
		internal Expression BuildJumpStatement(LinkedListNode<Cell> node)
		{
			// Maps a stage marker cell to Begin, End or Middle; a following run becomes the
			// operand, and IsNegated is set exactly when there is one.
			var cell = node.Value;
			var jump = new UnaryExpression();
			if (cell.IsBegin) jump.Kind = Stage.Begin;
			else if (cell.IsEnd) jump.Kind = Stage.End;
			else if (cell.IsMiddle) jump.Kind = Stage.Middle;
			if (jump.IsNegated = node.Next != null) jump.Operand = BuildExpressionNoCache(node.Next);
			return jump;
		}
		//--------------------------------------------------------------------------------
		internal Expression BuildNewObject(LinkedListNode<Cell> node)
		{
			// Binds each parameter of the referenced function, in order, to an argument built from
			// the following cells, and to Item.Default once the cells run out. A non-final
			// bracketed argument takes its parenthesis, a last remaining cell its own content, the
			// final parameter everything still left, and a cell without content is built with
			// BuildExpressionNoCache.
			var symbol = node.Value.Reference;
			var scope = new Scope(symbol.Name);
			node = node.Next;
			int last = symbol.Parameters.Count - 1;
			bool hasArgument = node != null;
			for (int index = 0; index <= last; index++)
			{
				var parameter = symbol.Parameters[index];
				if (hasArgument)
				{
					var cell = node.Value;
					bool isLast = node.Next == null;
					bool isFinalParameter = index == last;
					Expression argument;
					// A bracketed argument other than the final one consumes its tokens up to the
					// close bracket, and the node moves along with it.
					if (cell.IsOpenParen && !isFinalParameter) argument = CollectTailTokens(ref node);
					else if (isLast) argument = cell.ContentOrRef ?? BuildExpressionNoCache(node);
					else if (isFinalParameter) argument = BuildExpression(node);
					else argument = cell.ContentOrRef ?? BuildExpressionNoCache(node);
					// Example: for parameters a, b, c and cells `x ( y + 1 ) z`, a takes x's
					// content, b takes y + 1 with the node moved to the close paren, and c takes z
					// as the last cell.
					scope.Bindings.Add(parameter, argument);
					node = node?.Next;
					if (node == null) hasArgument = false;
				}
				else scope.Bindings.Add(parameter, Item.Default);
			}
			return scope;
		}
		internal Expression BuildFunctionCall(LinkedListNode<Cell> node)
		{
			// Uses the same argument scheme as BuildNewObject, with the builtin's arity from
			// Builtins.BuiltinArities setting the count and Atom.Null filling missing arguments.
			// Title and author cells then have TextRules capture their first or second argument.
			var name = node.Value.Text;
			var cell = node.Value;
			node = node.Next;
			var call = new FunctionCall(name);
			int last = Builtins.BuiltinArities[name] - 1;
			bool hasArgument = node != null;
			for (int index = 0; index <= last; index++)
			{
				if (hasArgument)
				{
					var argumentCell = node.Value;
					bool isLast = node.Next == null;
					bool isFinalParameter = index == last;
					Expression argument;
					if (argumentCell.IsOpenParen && !isFinalParameter) argument = CollectTailTokens(ref node);
					else if (isLast) argument = argumentCell.ContentOrRef ?? BuildExpressionNoCache(node);
					else if (isFinalParameter) argument = BuildExpression(node);
					else argument = argumentCell.ContentOrRef ?? BuildExpressionNoCache(node);
					call.Arguments.Add(argument);
					node = node?.Next;
					if (node == null) hasArgument = false;
				}
				else call.Arguments.Add(Atom.Null);
			}
			if (cell.IsTitle) TextRules.CaptureFirstArgument(call);         //  ref and deref native funcs
			if (cell.IsAuthor) TextRules.CaptureSecondArgument(call);
			return call;
		}
		internal Expression BuildLambda(LinkedListNode<Cell> node)
		{
			// Builds module use for a tagged cell. A qualified cell becomes a sequence targeting
			// its module, any other a call of the method named by its Source, which is also added
			// to LibraryNames. Arguments are the item contents of the following cells, at most as
			// many as the module has fields under its Tag, stopping at the first cell with no
			// item; a sequence with no items is marked empty.
			var cell = node.Value;
			var module = cell.Tag;
			string tag = module.Tag;
			string source = cell.Source;
			if (cell.IsQualified)
			{
				var sequence = new SequenceNode { Target = module };
				node = node.Next;
				int last = ComponentRegistry.moduleFields[tag].Count - 1;
				if (node != null)
				{
					sequence.Items = new List<Item>();
					for (int index = 0; index <= last; index++)
					{
						Item argument;
						if ((argument = node.Value.Content as Item) != null)
						{
							sequence.Items.Add(argument);
							node = node.Next;
							if (node == null) break;
						}
						else { break; }
					}
				}
				sequence.IsEmpty = sequence.Items == null || sequence.Items.Count == 0;
				return sequence;
			}
			else
			{
				var call = new CallNode { Target = module, MethodName = source };
				SymbolTable.LibraryNames.Add(source);        //  HACK!
				node = node.Next;
				int last = ComponentRegistry.moduleFields[tag].Count - 1;
				if (node != null)
				{
					call.Arguments = new List<Item>();
					for (int index = 0; index <= last; index++)
					{
						Item argument;
						if ((argument = node.Value.Content as Item) != null)
						{
							call.Arguments.Add(argument);
							node = node.Next;
							if (node == null) break;
						}
						else { break; }
					}
				}
				return call;
			}
		}
		#endregion
	}
}
