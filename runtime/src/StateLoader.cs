using System;
using System.Collections.Generic;
using System.Linq;

namespace till.runtime
{
    /// <summary>
    /// Rebuilds a compiled program from the JSON that StateExporter writes: the inverse of each
    /// ConvertX. An item with an id is made once and shared by every place that names it; a
    /// reference to a runtime slot is that slot; statements are linked to their blocks as
    /// Structurer links them.
    /// </summary>
    class StateLoader
    {
        static SaveData data;
        static int lastId;

        internal static void Load(string json)
        {
            data = Newtonsoft.Json.JsonConvert.DeserializeObject<SaveData>(json);
            SymbolTable.Reset();
            ComponentRegistry.ClearInstances();
            var executor = SymbolTable.Executor = new GuardedSequence();
            lastId = 0;

            foreach (var key in data.LocalKeys)
            {
                SymbolTable.DeclareTyped(key.Name, key.Offset, key.ReturnType);
                lastId = Math.Max(lastId, key.Offset);
            }
            foreach (var module in data.Modules)
            {
                var scope = new Scope(module.Name);
                executor.Scopes.Add(module.Name, scope);
                scope.Slot.Lookup = scope;
                Fill(scope.Slot, module.Members);
            }
            Fill(executor, data.Nodes);
            if (data.SourceName != null) executor.MainScope = executor.Scopes[data.SourceName];
            SymbolTable.LastId = lastId;
        }

        static void Fill(Sequence owner, List<NodeReference> statements)
        {
            foreach (var reference in statements)
            {
                var statement = Node(reference);
                owner.Items.Add(statement);
                if (statement == null) continue;
                statement.Owner = owner;
                TextRules.ExecuteStatement(statement, owner);
            }
        }

        static Sequence Block(ArgumentList list, Sequence made)
        {
            if (list == null) return made;
            var sequence = new Sequence(list.Owner) { KeepLast = list.IsVariadic, IsPending = list.IsBoxed };
            Fill(sequence, list.Arguments);
            return sequence;
        }

        static List<Item> Items(List<NodeReference> references) => references.Select(reference => Node(reference) as Item).ToList();

        static Expression Node(NodeReference reference)
        {
            if (reference == null) return null;
            int slot = reference.Slot;
            switch (reference.Kind)
            {
                case Code.Assignment:
                    var ifs = data.Ifs[slot];
                    return new Assignment { Kind = ifs.Target, Operand = Node(ifs.Left), Target = Node(ifs.Right) };
                case Code.CalculationNode:
                    var calculation = new CalculationNode();
                    foreach (var step in data.Blocks[slot].Block.Tokens)
                        calculation.Engine.Tokens.AddLast(new Token(step.Amount)
                        {
                            Operator = step.Target, Reference = Scalar(step.Source), IsReference = step.IsChecked,
                            IsConstant = step.IsStatic, IsComputed = step.IsNullable, IsPending = step.IsAsync,
                            IsBoolean = step.IsUnsafe, BoolValue = step.IsOptional, IsFalse = step.IsVolatile
                        });
                    return calculation;
                case Code.VariableReference:
                    var assignment = data.Assignments[slot];
                    return new VariableReference { Subscript = Node(assignment.Target), Variable = Scalar(assignment.Value) };
                case Code.ListReference:
                    var compound = data.CompoundAssignments[slot];
                    return new ListReference(List(compound.Value)) { Parent = Node(compound.Target) };
                case Code.RecordReference:
                    var typed = data.ExpressionStatements[slot];
                    return new RecordReference(Map(typed.Value)) { Parent = Node(typed.Target) };
                case Code.UnaryExpression:
                    var constant = data.Constants[slot];
                    return new UnaryExpression { Kind = constant.Kind, IsNegated = constant.IsNegated, Operand = Node(constant.Operand) };
                case Code.Scope:
                    var type = data.Types[slot];
                    var call = new Scope(type.Name);
                    call.Slot = Block(type.Root, call.Slot);
                    for (int i = 0; i < type.Entries.Count; i++)
                        call.Bindings.Add(Atom(type.Entries[i]), Node(type.Statements[i]));
                    return call;
                case Code.FunctionCall:
                    var literal = data.ArrayLiterals[slot];
                    var function = new FunctionCall(literal.Name);
                    function.Arguments.AddRange(literal.Elements.Select(Node));
                    return function;
                case Code.SequenceNode:
                    var creation = data.ObjectCreations[slot];
                    return new SequenceNode { Target = Module(creation.Target), IsEmpty = creation.IsPending, Items = creation.Arguments.Count == 0 ? null : Items(creation.Arguments) };
                case Code.CallNode:
                    var method = data.MethodCalls[slot];
                    return new CallNode { Name = method.Name, Target = Module(method.Target), MethodName = method.MethodName, Arguments = method.Arguments.Count == 0 ? null : Items(method.Arguments) };
                case Code.AssignStatement:
                    var access = data.MemberAccesses[slot];
                    var inline = new AssignStatement
                    {
                        Left = Node(access.TrueBranch), Right = Node(access.FalseBranch), IsLocal = access.IsChecked, IsGlobal = access.IsNullable, IsArray = access.IsOptional,
                        Place = Condition(access.IsNegated, access.Operator, access.Left, access.Right, access.Operand)
                    };
                    if (inline.Left != null) inline.Left.Owner = inline.Target;
                    if (inline.Right != null) inline.Right.Owner = inline.Target;
                    return inline;
                case Code.IfStatement:
                    var external = data.ExternalMemberAccesses[slot];
                    var branch = new IfStatement
                    {
                        IsLocal = external.IsChecked, IsGlobal = external.IsNullable, IsArray = external.IsOptional,
                        Place = Condition(external.IsNegated, external.Operator, external.Left, external.Right, external.Operand)
                    };
                    branch.ThenOperand = Block(external.LeftList, branch.ThenOperand);
                    branch.ElseOperand = Block(external.RightList, branch.ElseOperand);
                    return branch;
                case Code.FunctionDeclaration:
                    return Declaration(new FunctionDeclaration(), data.Casts[slot]);
                case Code.BlockStatement:
                    var lambda = data.Lambdas[slot];
                    var block = Declaration(new BlockStatement(), lambda);
                    block.Items.AddRange(lambda.Overloads.Select(List));
                    return block;
                case Code.SlotReference:
                    return Find(new SlotReference(List(data.Binaries[slot].Header)), data.Binaries[slot]);
                case Code.IndirectReference:
                    var unary = data.Unaries[slot];
                    var indirect = Find(new IndirectReference(List(unary.Header)), unary);
                    indirect.Operand = Node(unary.Condition);
                    return indirect;
                case Code.VariableAssignment:
                    var attempt = data.Tries[slot];
                    var loop = new VariableAssignment(Scalar(attempt.Source)) { Reference = Scalar(attempt.Destination), Source = Field(attempt.Info, null), IsReference = attempt.IsOut };
                    loop.Slot = Block(attempt.Arguments, loop.Slot);
                    return loop;
                case Code.Declaration:
                    var work = data.Whiles[slot];
                    var repeat = new Declaration { Variable = Scalar(work.Owner), HasInitializer = work.IsActive };
                    repeat.Slot = Block(work.Scope, repeat.Slot);
                    return repeat;
                case Code.ListAddNode:
                    var chained = data.Foreaches[slot];
                    var each = new ListAddNode(List(chained.Method), Node(chained.Receiver) as Item);
                    each.Slot = Block(chained.Args, each.Slot);
                    return each;
                case Code.RecordFieldNode:
                    var cases = data.Switches[slot];
                    var members = new RecordFieldNode(Map(cases.Target), Scalar(cases.Value), Node(cases.Expression) as Item);
                    members.Slot = Block(cases.Items, members.Slot);
                    return members;
                case Code.BlockNode:
                    return Frame(data.ArgumentLists[slot]);
                case Code.ListNode:
                    var table = data.Classes[slot];
                    var listNode = new ListNode { IsEmpty = table.IsReachable, Items = table.Symbols.Select(Field).ToList() };
                    listNode.Entries.AddRange(table.Classes.Select(Map));
                    listNode.Children.AddRange(table.Types.Select(Frame));
                    return listNode;
                case Code.ExpressionNode:
                    var stop = data.Breaks[slot];
                    return Property(new ExpressionNode(Map(stop.Target)), stop.Label, stop.Operand, stop.IsGeneric, stop.IsStatic);
                case Code.OperatorNode:
                    var yield = data.Yields[slot];
                    var set = Property(new OperatorNode(Map(yield.Target)), yield.Label, yield.Operand, yield.IsGeneric, yield.IsStatic);
                    set.Operand = Node(yield.Result);
                    return set;
                case Code.BranchNode:
                    var wait = data.Awaits[slot];
                    var assign = Property(new BranchNode(Map(wait.Owner)), wait.Name, wait.InitialValue, wait.IsStatic, wait.IsReadOnly);
                    assign.Operand = Node(wait.Modifier);
                    assign.Condition = Field(wait.TypeRef, null);
                    assign.Body = Frame(wait.Container);
                    return assign;
                case Code.ValueNode:
                    var error = data.Throws[slot];
                    return Property(new ValueNode(Map(error.Target)), error.Message, error.Operand, error.IsGeneric, error.IsStatic);
                case Code.Scalar:
                    return reference.Depth > 0 ? Slot(reference.Depth, () => new Scalar(reference.Name)) : Scalar(data.LocalValues[slot]);
                case Code.GroupItem:
                    return reference.Depth > 0 ? Slot(reference.Depth, () => new GroupItem(reference.Name)) : List(data.ListValues[slot]);
                case Code.MapValue:
                    return reference.Depth > 0 ? Slot(reference.Depth, () => new MapValue(reference.Name)) : Map(data.DictionaryValues[slot]);
                case Code.Item:
                    return reference.Depth > 0 ? Slot(reference.Depth, () => new Item(reference.Name)) : Field(data.ValueNodes[slot], Item.Default);
            }
            return null;
        }

        static Condition Condition(bool isCompare, Pane comparison, NodeReference left, NodeReference right, NodeReference operand)
        {
            if (isCompare) return new CompareExpression(Node(left)) { Operator = comparison, Right = Node(right) };
            return operand != null ? new TruthTest(Node(operand)) : null;
        }

        static T Declaration<T>(T node, OperationDecl declaration) where T : FunctionDeclaration
        {
            node.List = List(declaration.Header);
            node.Body = Node(declaration.Body);
            node.IsEnabled = declaration.IsReachable;
            node.IsGenerator = declaration.IsExported;
            node.IsReturning = declaration.IsOverride;
            node.ParameterTypes = Items(declaration.Parameters);
            return node;
        }

        static T Find<T>(T node, WhileLoop loop) where T : SlotReference
        {
            node.Index = loop.Count;
            node.Source = Node(loop.Step);
            node.IsIndexed = loop.IsStatic;
            node.IsResolved = loop.IsAsync;
            node.IsDeferred = loop.IsOverride;
            node.IsCached = loop.IsVirtual;
            node.IsDirty = loop.IsSealed;
            node.IsAssigned = loop.IsEnabled;
            return node;
        }

        static T Property<T>(T node, string text, NodeReference source, bool isLiteral, bool isReference) where T : ExpressionNode
        {
            node.Text = text;
            node.Source = Node(source);
            node.IsLiteral = isLiteral;
            node.IsReference = isReference;
            return node;
        }

        static BlockNode Frame(TypeDecl frame)
        {
            if (frame == null) return null;
            return new BlockNode { Map = Map(frame.Owner), IsEmpty = frame.IsReachable, Items = frame.Fields.Select(Field).ToList() };
        }

        /// <summary>A frame's field; the item of its id is made first when nothing named it yet.</summary>
        static SymbolSlot Field(SymbolEntry entry)
        {
            if (entry.Id > 0 && !SymbolTable.ItemsById.ContainsKey(entry.Id))
            {
                if (entry.Rank < data.LocalValues.Count && data.LocalValues[entry.Rank].Index == entry.Id) Scalar(data.LocalValues[entry.Rank]);
                else if (entry.Rank < data.ListValues.Count && data.ListValues[entry.Rank].Index == entry.Id) List(data.ListValues[entry.Rank]);
                else if (entry.Rank < data.DictionaryValues.Count && data.DictionaryValues[entry.Rank].Id == entry.Id) Map(data.DictionaryValues[entry.Rank]);
            }
            return new SymbolSlot { Id = entry.Id, Name = entry.Name, Record = Field(entry.Symbol, null) };
        }

        static Atom Atom(SymbolInfo info)
        {
            if (!SymbolTable.SymbolsById.TryGetValue(info.Offset, out Atom atom))
                atom = new Atom(info.Name) { Ordinal = info.Offset };
            atom.IsNull = info.IsPublic;
            atom.IsFixed = info.IsSealed;
            atom.IsHidden = info.IsVirtual;
            atom.Kind = info.ValueType;
            return atom;
        }

        static ModuleBase Module(ObjectReference reference)
        {
            if (reference == null) return null;
            if (SymbolTable.ItemsById.TryGetValue(reference.Index, out Item known) && known is ModuleBase same) return same;
            var module = ComponentRegistry.CreateModule(reference.TypeName);
            module.Name = reference.Name;
            Register(module, reference.Index);
            // A module without a name is the shared instance of its kind.
            if (reference.Name == null) ComponentRegistry.moduleInstances[module.Tag] = module;
            module.Arguments = Items(reference.Members);
            return module;
        }

        /// <summary>The runtime slot of an ordinal, or a stand-in that reads through to it.</summary>
        static Item Slot<T>(int ordinal, Func<T> create) where T : Item
        {
            if (SymbolTable.RuntimeValues.TryGetValue(ordinal, out Item value) && value.GetType() == typeof(T)) return value;
            T alias = create();
            alias.Width = ordinal;
            alias.IsLocked = true;
            return alias;
        }

        /// <summary>
        /// Makes an item once: an item with an id is shared by all that name it, one that stands
        /// for a runtime slot is that slot.
        /// </summary>
        static T Make<T>(int ordinal, int id, Func<T> create, Action<T> fill) where T : Item
        {
            if (id > 0 && SymbolTable.ItemsById.TryGetValue(id, out Item known) && known is T same) return same;
            if (id <= 0 && ordinal > 0 && SymbolTable.RuntimeValues.TryGetValue(ordinal, out Item value) && value.GetType() == typeof(T)) return (T)value;
            T item = create();
            if (id > 0) Register(item, id);
            fill(item);
            return item;
        }

        static void Register(Item item, int id)
        {
            if (SymbolTable.ItemsById.ContainsKey(id)) { item.Height = id; return; }
            SymbolTable.LastId = id - 1;
            SymbolTable.Register(item);
            lastId = Math.Max(lastId, id);
        }

        static Scalar Scalar(LiteralValue value)
        {
            if (value == null) return null;
            return Make(value.Depth, value.Index, () => new Scalar(value.Name)
            {
                Width = value.Depth, IsDefault = value.IsNull, IsVisible = value.IsGeneric, IsLocked = value.IsStatic,
                ScalarType = value.Kind, StringValue = value.Text, IntValue = value.Length, BigIntValue = value.BigValue,
                DoubleValue = value.DoubleValue, BoolValue = value.IsNegative, IsSmallInt = value.IsVisible
            }, scalar => { });
        }

        static GroupItem List(FunctionDefinition value)
        {
            if (value == null) return null;
            return Make(value.LineNumber, value.Index, () => new GroupItem(value.Name)
            {
                Width = value.LineNumber, IsDefault = value.IsOptional, IsVisible = value.IsByReference, IsLocked = value.IsReadOnly
            }, list => list.Children.AddRange(Items(value.Parameters)));
        }

        static MapValue Map(ClassDef value)
        {
            if (value == null) return null;
            return Make(value.Offset, value.Id, () => new MapValue(value.Name)
            {
                Width = value.Offset, IsDefault = value.IsPublic, IsVisible = value.IsStatic, IsLocked = value.IsReadOnly, Label = value.BaseName
            }, map => { for (int i = 0; i < value.Interfaces.Count; i++) map.Members[value.Interfaces[i]] = Field(value.FieldDefs[i], Item.Default); });
        }

        /// <summary>StateExporter writes null for a missing item and for a default one alike.</summary>
        static Item Field(FieldDef value, Item missing)
        {
            if (value == null) return missing;
            switch (value.TypeRef)
            {
                case Code.Scalar: return Scalar(data.LocalValues[value.Rank]);
                case Code.GroupItem: return List(data.ListValues[value.Rank]);
                case Code.MapValue: return Map(data.DictionaryValues[value.Rank]);
            }
            return Make(value.Offset, value.Id, () => new Item(value.Name)
            {
                Width = value.Offset, IsDefault = value.IsPublic, IsVisible = value.IsStatic, IsLocked = value.IsReadOnly
            }, item => { });
        }
    }
}
