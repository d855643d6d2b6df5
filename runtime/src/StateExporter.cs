using System;
using System.Collections.Generic;
using System.Linq;

namespace till.runtime
{
    class StateExporter
    {
        internal static SaveData Snapshot;
        internal static int IfCount;
        internal static int BlockCount;
        internal static int AssignmentCount;
        internal static int CompoundAssignmentCount;
        internal static int ExpressionStatementCount;
        internal static int ConstantCount;
        internal static int TypeCount;
        internal static int ArrayLiteralCount;
        internal static int ObjectCreationCount;
        internal static int MethodCallCount;
        internal static int MemberAccessCount;
        internal static int ExternalMemberAccessCount;
        internal static int CastCount;
        internal static int LambdaCount;
        internal static int BinaryCount;
        internal static int UnaryCount;
        internal static int TryCount;
        internal static int WhileCount;
        internal static int ForeachCount;
        internal static int SwitchCount;
        internal static int ArgumentListCount;
        internal static int ClassCount;
        internal static int BreakCount;
        internal static int ThrowCount;
        internal static int YieldCount;
        internal static int AwaitCount;
        internal static int LocalValueCount;
        internal static int ListValueCount;
        internal static int DictionaryValueCount;
        internal static int ValueNodeCount;
        internal static void ResetCounters()
        {
            Snapshot = new SaveData();

            IfCount = 0;
            BlockCount = 0;
            AssignmentCount = 0;
            CompoundAssignmentCount = 0;
            ExpressionStatementCount = 0;
            ConstantCount = 0;
            TypeCount = 0;
            ArrayLiteralCount = 0;
            ObjectCreationCount = 0;
            MethodCallCount = 0;
            MemberAccessCount = 0;
            ExternalMemberAccessCount = 0;
            CastCount = 0;
            LambdaCount = 0;
            BinaryCount = 0;
            UnaryCount = 0;
            TryCount = 0;
            WhileCount = 0;
            ForeachCount = 0;
            SwitchCount = 0;
            ArgumentListCount = 0;
            ClassCount = 0;
            BreakCount = 0;
            ThrowCount = 0;
            YieldCount = 0;
            AwaitCount = 0;
            LocalValueCount = 0;
            ListValueCount = 0;
            DictionaryValueCount = 0;
            ValueNodeCount = 0;
        }
        public static string ExportToJson()
        {
            ResetCounters();

            if (SymbolTable.Executor.MainScope != null)
                Snapshot.SourceName = SymbolTable.Executor.MainScope.Name;

            ExportLocalKeys();
            AddNodes(SymbolTable.Executor.Items, Snapshot.Nodes);

            ExportTypes();

            return Newtonsoft.Json.JsonConvert.SerializeObject(Snapshot);
        }

        internal static void AddNodes(List<Expression> nodes, List<NodeReference> target)
        {
            foreach (var i in nodes)
                target.Add(ConvertNode(i));
        }
        internal static void AddNullableNodes(List<Item> nodes, List<NodeReference> target)
        {
            if (nodes == null)
                return;
            foreach (var i in nodes)
                target.Add(ConvertNode(i));
        }
        internal static void AddLocalValues(List<Scalar> values, List<LiteralValue> target)
        {
            foreach (var i in values)
                target.Add(ConvertLocalValue(i));
        }

        internal static void ExportTypes()
        {
            SymbolTable.Executor.Scopes.Values.ToList().ForEach(scope =>
            {
                var module = new ModuleDecl
                {
                    Name = scope.Name
                };
                AddNodes(scope.Slot.Items, module.Members);

                Snapshot.Modules.Add(module);
            });
        }
        internal static void ExportLocalKeys()
        {
            foreach (var i in SymbolTable.RuntimeValues)
                Snapshot.LocalKeys.Add(new SymbolInfo
                {
                    Name = i.Value.Name,
                    Offset = i.Key,
                    ValueType = Channel.Secondary,
                    ReturnType = SymbolTable.SymbolsById[i.Key].Access
                });
        }

        internal static NodeReference ConvertNode(Expression node)
        {
            switch (node)
            {
                case null:
                    return null;
                case Assignment assignment:
                    Snapshot.Ifs.Add(ConvertIfStatement(assignment));
                    return new NodeReference { Kind = Code.Assignment, Slot = IfCount++ };
                case CalculationNode calculation:
                    Snapshot.Blocks.Add(ConvertBlock(calculation));
                    return new NodeReference { Kind = Code.CalculationNode, Slot = BlockCount++ };
                case VariableReference variableReference:
                    Snapshot.Assignments.Add(ConvertAssignment(variableReference));
                    return new NodeReference { Kind = Code.VariableReference, Slot = AssignmentCount++ };
                case ListReference listReference:
                    Snapshot.CompoundAssignments.Add(ConvertCompoundAssignment(listReference));
                    return new NodeReference { Kind = Code.ListReference, Slot = CompoundAssignmentCount++ };
                case RecordReference recordReference:
                    Snapshot.ExpressionStatements.Add(ConvertExpressionStatement(recordReference));
                    return new NodeReference { Kind = Code.RecordReference, Slot = ExpressionStatementCount++ };
                case UnaryExpression unary:
                    Snapshot.Constants.Add(ConvertConstant(unary));
                    return new NodeReference { Kind = Code.UnaryExpression, Slot = ConstantCount++ };
                case Scope scope:
                    Snapshot.Types.Add(ConvertType(scope));
                    return new NodeReference { Kind = Code.Scope, Slot = TypeCount++ };
                case FunctionCall functionCall:
                    Snapshot.ArrayLiterals.Add(ConvertArrayLiteral(functionCall));
                    return new NodeReference { Kind = Code.FunctionCall, Slot = ArrayLiteralCount++ };
                case SequenceNode sequence:
                    Snapshot.ObjectCreations.Add(ConvertObjectCreation(sequence));
                    return new NodeReference { Kind = Code.SequenceNode, Slot = ObjectCreationCount++ };
                case CallNode call:
                    Snapshot.MethodCalls.Add(ConvertMethodCall(call));
                    return new NodeReference { Kind = Code.CallNode, Slot = MethodCallCount++ };
                case AssignStatement assignStatement:
                    Snapshot.MemberAccesses.Add(ConvertMemberAccess(assignStatement));
                    return new NodeReference { Kind = Code.AssignStatement, Slot = MemberAccessCount++ };
                case IfStatement ifStatement:
                    Snapshot.ExternalMemberAccesses.Add(ConvertExternalMemberAccess(ifStatement));
                    return new NodeReference { Kind = Code.IfStatement, Slot = ExternalMemberAccessCount++ };
                case BlockStatement blockStatement:
                    Snapshot.Lambdas.Add(ConvertLambda(blockStatement));
                    return new NodeReference { Kind = Code.BlockStatement, Slot = LambdaCount++ };
                case FunctionDeclaration functionDeclaration:
                    Snapshot.Casts.Add(ConvertCast(functionDeclaration));
                    return new NodeReference { Kind = Code.FunctionDeclaration, Slot = CastCount++ };
                case IndirectReference indirectReference:
                    Snapshot.Unaries.Add(ConvertUnary(indirectReference));
                    return new NodeReference { Kind = Code.IndirectReference, Slot = UnaryCount++ };
                case SlotReference slotReference:
                    Snapshot.Binaries.Add(ConvertBinary(slotReference));
                    return new NodeReference { Kind = Code.SlotReference, Slot = BinaryCount++ };
                case VariableAssignment variableAssignment:
                    Snapshot.Tries.Add(ConvertTry(variableAssignment));
                    return new NodeReference { Kind = Code.VariableAssignment, Slot = TryCount++ };
                case Declaration declaration:
                    Snapshot.Whiles.Add(ConvertWhile(declaration));
                    return new NodeReference { Kind = Code.Declaration, Slot = WhileCount++ };
                case ListAddNode listAdd:
                    Snapshot.Foreaches.Add(ConvertForeach(listAdd));
                    return new NodeReference { Kind = Code.ListAddNode, Slot = ForeachCount++ };
                case RecordFieldNode recordField:
                    Snapshot.Switches.Add(ConvertSwitch(recordField));
                    return new NodeReference { Kind = Code.RecordFieldNode, Slot = SwitchCount++ };
                case ListNode listNode:
                    Snapshot.Classes.Add(ConvertClass(listNode));
                    return new NodeReference { Kind = Code.ListNode, Slot = ClassCount++ };
                case BlockNode blockNode:
                    Snapshot.ArgumentLists.Add(ConvertArgumentList(blockNode));
                    return new NodeReference { Kind = Code.BlockNode, Slot = ArgumentListCount++ };
                case ValueNode valueNode:
                    Snapshot.Throws.Add(ConvertThrow(valueNode));
                    return new NodeReference { Kind = Code.ValueNode, Slot = ThrowCount++ };
                case BranchNode branchNode:
                    Snapshot.Awaits.Add(ConvertAwait(branchNode));
                    return new NodeReference { Kind = Code.BranchNode, Slot = AwaitCount++ };
                case OperatorNode operatorNode:
                    Snapshot.Yields.Add(ConvertYield(operatorNode));
                    return new NodeReference { Kind = Code.OperatorNode, Slot = YieldCount++ };
                case ExpressionNode expressionNode:
                    Snapshot.Breaks.Add(ConvertBreak(expressionNode));
                    return new NodeReference { Kind = Code.ExpressionNode, Slot = BreakCount++ };
                case Scalar scalar:
                    if (scalar.Width > 0)
                        return new NodeReference { Name = node.Name, Kind = Code.Scalar, Depth = scalar.Width };
                    Snapshot.LocalValues.Add(ConvertLocalValue(scalar));
                    return new NodeReference { Name = node.Name, Kind = Code.Scalar, Slot = LocalValueCount++ };
                case GroupItem group:
                    if (group.Width > 0)
                        return new NodeReference { Name = node.Name, Kind = Code.GroupItem, Depth = group.Width };
                    Snapshot.ListValues.Add(ConvertListValue(group));
                    return new NodeReference { Name = node.Name, Kind = Code.GroupItem, Slot = ListValueCount++ };
                case MapValue map:
                    if (map.Width > 0)
                        return new NodeReference { Name = node.Name, Kind = Code.MapValue, Depth = map.Width };
                    Snapshot.DictionaryValues.Add(ConvertDictionaryValue(map));
                    return new NodeReference { Name = node.Name, Kind = Code.MapValue, Slot = DictionaryValueCount++ };
                case Item item:
                    if (item.Width > 0)
                        return new NodeReference { Name = node.Name, Kind = Code.Item, Depth = item.Width };
                    Snapshot.ValueNodes.Add(ConvertValueNode(item));
                    return new NodeReference { Name = node.Name, Kind = Code.Item, Slot = ValueNodeCount++ };
                default:
                    break;
            }
            return null;
        }
        internal static SymbolInfo ConvertLocalKey(Atom node)
        {
            return new SymbolInfo
            {
                Name = node.Name,
                Offset = node.Ordinal,
                ValueType = node.Kind,
                IsPublic = node.IsNull,
                IsSealed = node.IsFixed,
                IsVirtual = node.IsHidden
            };
        }
        internal static BinaryNode ConvertIfStatement(Assignment node)
        {
            return new BinaryNode
            {
                Target = node.Kind,
                Left = ConvertNode(node.Operand),
                Right = ConvertNode(node.Target)
            };
        }
        internal static ExecStep ConvertStatementItem(Token node)
        {
            return new ExecStep
            {
                Target = node.Operator,
                Amount = node.Magnitude,
                Source = ConvertLocalValue(node.Reference),
                IsChecked = node.IsReference,
                IsStatic = node.IsConstant,
                IsNullable = node.IsComputed,
                IsAsync = node.IsPending,
                IsUnsafe = node.IsBoolean,
                IsOptional = node.BoolValue,
                IsVolatile = node.IsFalse
            };
        }

        internal static ProgramBody ConvertBlock(CalculationNode node)
        {
            var result = new ProgramBody();
            for (var i = node.Engine.Tokens.First; i != null; i = i.Next)
                result.Block.Tokens.Add(ConvertStatementItem(i.Value));
            return result;
        }

        internal static VarAssignment ConvertAssignment(VariableReference node)
        {
            return new VarAssignment
            {
                Target = ConvertNode(node.Subscript),
                Value = ConvertLocalValue(node.Variable)
            };
        }
        internal static RefAssignment ConvertCompoundAssignment(ListReference node)
        {
            return new RefAssignment
            {
                Target = ConvertNode(node.Parent),
                Value = ConvertListValue(node.List)
            };
        }
        internal static TypedAssignment ConvertExpressionStatement(RecordReference node)
        {
            return new TypedAssignment
            {
                Target = ConvertNode(node.Parent),
                Value = ConvertDictionaryValue(node.Record)
            };
        }
        internal static Branch ConvertConstant(UnaryExpression node)
        {
            var result = new Branch
            {
                Kind = node.Kind,
                IsNegated = node.IsNegated
            };
            if (node.IsNegated)
                result.Operand = ConvertNode(node.Operand);
            return result;
        }

        internal static ArgumentList ConvertListSource(Sequence node)
        {
            if (node == null)
                return null;

            var result = new ArgumentList
            {
                Owner = node.Mode,
                IsVariadic = node.KeepLast,
                IsBoxed = node.IsPending
            };
            node.Items.ForEach(item => result.Arguments.Add(ConvertNode(item)));
            return result;
        }
        internal static ProgramUnit ConvertType(Scope node)
        {
            var result = new ProgramUnit
            {
                Name = node.Name,
                Root = ConvertListSource(node.Slot),
            };
            foreach (var i in node.Bindings)
            {
                var key = ConvertLocalKey(i.Key);
                var value = ConvertNode(i.Value);
                result.Entries.Add(key);
                result.Statements.Add(value);
            }
            return result;
        }
        internal static ArrayLiteralData ConvertArrayLiteral(FunctionCall node)
        {
            var result = new ArrayLiteralData
            {
                Name = node.Name,
            };
            AddNodes(node.Arguments, result.Elements);
            return result;
        }

        internal static ObjectReference ConvertTypeReference(ModuleBase node)
        {
            var result = new ObjectReference
            {
                Name = node.Name,
                Index = node.Height,
                TypeName = node.Tag
            };
            AddNullableNodes(node.Arguments, result.Members);
            return result;
        }
        internal static Invocation ConvertObjectCreation(SequenceNode node)
        {
            var result = new Invocation
            {
                Target = ConvertTypeReference(node.Target),
                IsPending = node.IsEmpty
            };
            AddNullableNodes(node.Items, result.Arguments);
            return result;
        }
        internal static CommandStatement ConvertMethodCall(CallNode node)
        {
            var result = new CommandStatement
            {
                Name = node.Name,
                Target = ConvertTypeReference(node.Target),
                MethodName = node.MethodName
            };
            AddNullableNodes(node.Arguments, result.Arguments);
            return result;
        }
        internal static BinaryCompare ConvertMemberAccess(AssignStatement node)
        {
            var result = new BinaryCompare
            {
                TrueBranch = ConvertNode(node.Left),
                FalseBranch = ConvertNode(node.Right),
                IsChecked = node.IsLocal,
                IsNullable = node.IsGlobal,
                IsOptional = node.IsArray,
            };
            switch (node.Place)
            {
                case CompareExpression compare:
                    result.IsNegated = true;
                    result.Operator = compare.Operator;
                    result.Left = ConvertNode(compare.Left);
                    result.Right = ConvertNode(compare.Right);
                    break;
                case TruthTest test:
                    result.Operand = ConvertNode(test.Operand);
                    break;
            }

            return result;
        }
        internal static ListCompare ConvertExternalMemberAccess(IfStatement node)
        {
            var result = new ListCompare
            {
                LeftList = ConvertListSource(node.ThenOperand),
                RightList = ConvertListSource(node.ElseOperand),
                IsChecked = node.IsLocal,
                IsNullable = node.IsGlobal,
                IsOptional = node.IsArray,
            };
            switch (node.Place)
            {
                case CompareExpression compare:
                    result.IsNegated = true;
                    result.Operator = compare.Operator;
                    result.Left = ConvertNode(compare.Left);
                    result.Right = ConvertNode(compare.Right);
                    break;
                case TruthTest test:
                    result.Operand = ConvertNode(test.Operand);
                    break;
            }

            return result;
        }
        internal static OperationDecl ConvertCast(FunctionDeclaration node)
        {
            var result = new OperationDecl
            {
                Header = ConvertListValue(node.List),
                Body = ConvertNode(node.Body),
                IsReachable = node.IsEnabled,
                IsExported = node.IsGenerator,
                IsOverride = node.IsReturning,
            };
            AddNullableNodes(node.ParameterTypes, result.Parameters);
            return result;
        }
        internal static MethodDecl ConvertLambda(BlockStatement node)
        {
            var result = new MethodDecl
            {
                Header = ConvertListValue(node.List),
                Body = ConvertNode(node.Body),
                IsReachable = node.IsEnabled,
                IsExported = node.IsGenerator,
                IsOverride = node.IsReturning,
            };

            node.Items.ForEach(overload
                => result.Overloads.Add(ConvertListValue(overload)));
            AddNullableNodes(node.ParameterTypes, result.Parameters);
            return result;
        }

        internal static WhileLoop ConvertBinary(SlotReference node)
        {
            return new WhileLoop
            {
                Header = ConvertListValue(node.List),
                Count = node.Index,
                Step = ConvertNode(node.Source),
                IsStatic = node.IsIndexed,
                IsAsync = node.IsResolved,
                IsOverride = node.IsDeferred,
                IsVirtual = node.IsCached,
                IsSealed = node.IsDirty,
                IsEnabled = node.IsAssigned
            };
        }
        internal static ForLoop ConvertUnary(IndirectReference node)
        {
            return new ForLoop
            {
                Header = ConvertListValue(node.List),
                Count = node.Index,
                Step = ConvertNode(node.Source),
                IsStatic = node.IsIndexed,
                IsAsync = node.IsResolved,
                IsOverride = node.IsDeferred,
                IsVirtual = node.IsCached,
                IsSealed = node.IsDirty,
                IsEnabled = node.IsAssigned,
                Condition = ConvertNode(node.Operand),
            };
        }
        internal static ParameterBinding ConvertTry(VariableAssignment node)
        {
            return new ParameterBinding
            {
                Arguments = ConvertListSource(node.Slot),
                Source = ConvertLocalValue(node.Variable),
                Destination = ConvertLocalValue(node.Reference),
                Info = ConvertValueNode(node.Source),
                IsOut = node.IsReference
            };
        }
        internal static PendingWork ConvertWhile(Declaration node)
        {
            return new PendingWork
            {
                Scope = ConvertListSource(node.Slot),
                Owner = ConvertLocalValue(node.Variable),
                IsActive = node.HasInitializer
            };
        }
        internal static ChainedCall ConvertForeach(ListAddNode node)
        {
            return new ChainedCall
            {
                Args = ConvertListSource(node.Slot),
                Method = ConvertListValue(node.List),
                Receiver = ConvertNode(node.Value),
            };
        }
        internal static SwitchData ConvertSwitch(RecordFieldNode node)
        {
            return new SwitchData
            {
                Items = ConvertListSource(node.Slot),
                Target = ConvertDictionaryValue(node.Record),
                Value = ConvertLocalValue(node.Key),
                Expression = ConvertNode(node.Value),
            };
        }
        internal static TypeDecl ConvertArgumentList(BlockNode node)
        {
            if (node == null)
                return null;
            
            var result = new TypeDecl
            {
                Owner = ConvertDictionaryValue(node.Map),
                IsReachable = node.IsEmpty
            };

            if (!node.IsEmpty)
            {
                node.Items.ForEach(i =>
                {
                    var entry = new SymbolEntry();
                    entry.Id = i.Id;
                    entry.Name = i.Name;
                    entry.Symbol = ConvertValueNode(i.Record);
                    entry.Rank = ConvertValueNode(SymbolTable.ItemsById[i.Id]).Rank;
                    result.Fields.Add(entry);
                });
            }
            return result;
        }
        internal static TypeTable ConvertClass(ListNode node)
        {
            var result = new TypeTable
            {
                IsReachable = node.IsEmpty,
            };

            node.Entries.ForEach(map => result.Classes.Add(ConvertDictionaryValue(map)));
            node.Children.ForEach(block => result.Types.Add(ConvertArgumentList(block)));

            if (!node.IsEmpty)
            {
                node.Items.ForEach(i =>
                {
                    var entry = new SymbolEntry();
                    entry.Id = i.Id;
                    entry.Name = i.Name;
                    entry.Symbol = ConvertValueNode(i.Record);
                    result.Symbols.Add(entry);
                });
            }
            return result;
        }
        internal static BreakData ConvertBreak(ExpressionNode node)
        {
            return new BreakData
            {
                Target = ConvertDictionaryValue(node.Map),
                Label = node.Text,
                Operand = ConvertNode(node.Source),
                IsGeneric = node.IsLiteral,
                IsStatic = node.IsReference
            };
        }
        internal static YieldData ConvertYield(OperatorNode node)
        {
            return new YieldData
            {
                Target = ConvertDictionaryValue(node.Map),
                Label = node.Text,
                Operand = ConvertNode(node.Source),
                IsGeneric = node.IsLiteral,
                IsStatic = node.IsReference,
                Result = ConvertNode(node.Operand)
            };
        }
        internal static PropertyDecl ConvertAwait(BranchNode node)
        {
            var result = new PropertyDecl();
            result.Owner = ConvertDictionaryValue(node.Map);
            result.Name = node.Text;
            result.InitialValue = ConvertNode(node.Source);
            result.IsStatic = node.IsLiteral;
            result.IsReadOnly = node.IsReference;
            result.Modifier = ConvertNode(node.Operand);
            result.TypeRef = ConvertValueNode(node.Condition);
            result.Container = ConvertArgumentList(node.Body);
            return result;

        }
        internal static ThrowData ConvertThrow(ValueNode node)
        {
            return new ThrowData
            {
                Target = ConvertDictionaryValue(node.Map),
                Message = node.Text,
                Operand = ConvertNode(node.Source),
                IsGeneric = node.IsLiteral,
                IsStatic = node.IsReference
            };
        }
        internal static LiteralValue ConvertLocalValue(Scalar node)
        {
            if (node == null)
                return null;
            return new LiteralValue
            {
                Name = node.Name,
                Depth = node.Width,
                Index = node.Height,
                IsNull = node.IsDefault,
                IsGeneric = node.IsVisible,
                IsStatic = node.IsLocked,
                Kind = node.ScalarType,
                Text = node.StringValue,
                Length = node.IntValue,
                BigValue = node.BigIntValue,
                DoubleValue = node.DoubleValue,
                IsNegative = node.BoolValue,
                IsVisible = node.IsSmallInt
            };
        }
        internal static FunctionDefinition ConvertListValue(GroupItem node)
        {
            if (node == null)
                return null;

            var result = new FunctionDefinition
            {
                Name = node.Name,
                LineNumber = node.Width,
                Index = node.Height,
                IsOptional = node.IsDefault,
                IsByReference = node.IsVisible,
                IsReadOnly = node.IsLocked
            };

            AddNullableNodes(node.Children, result.Parameters);
            return result;
        }
        internal static ClassDef ConvertDictionaryValue(MapValue node)
        {
            if (node == null)
                return null;

            var result = new ClassDef
            {
                Name = node.Name,
                Offset = node.Width,
                Id = node.Height,
                IsPublic = node.IsDefault,
                IsStatic = node.IsVisible,
                IsReadOnly = node.IsLocked,
                BaseName = node.Label
            };

            foreach (var i in node.Members)
            {
                result.Interfaces.Add(i.Key);
                result.FieldDefs.Add(ConvertValueNode(i.Value));
            }
            return result;
        }
        internal static FieldDef ConvertValueNode(Item node)
        {
            if (node == null || node.IsDefault)
                return null;

            var result = new FieldDef();
            switch (node)
            {
                case Scalar scalar:
                    Snapshot.LocalValues.Add(ConvertLocalValue(scalar));
                    result.TypeRef = Code.Scalar;
                    result.Rank = LocalValueCount++;
                    break;
                case GroupItem group:
                    Snapshot.ListValues.Add(ConvertListValue(group));
                    result.TypeRef = Code.GroupItem;
                    result.Rank = ListValueCount++;
                    break;
                case MapValue map:
                    Snapshot.DictionaryValues.Add(ConvertDictionaryValue(map));
                    result.TypeRef = Code.MapValue;
                    result.Rank = DictionaryValueCount++;
                    break;
                default:
                    result.Name = node.Name;
                    result.Offset = node.Width;
                    result.Id = node.Height;
                    result.IsPublic = node.IsDefault;
                    result.IsStatic = node.IsVisible;
                    result.IsReadOnly = node.IsLocked;
                    break;
            }
            return result;
        }
    }

    class SaveData
    {
        public string SourceName;
        public List<NodeReference> Nodes;
        public List<ModuleDecl> Modules;
        public List<SymbolInfo> LocalKeys;
        public List<BinaryNode> Ifs;
        public List<ProgramBody> Blocks;
        public List<VarAssignment> Assignments;
        public List<RefAssignment> CompoundAssignments;
        public List<TypedAssignment> ExpressionStatements;
        public List<Branch> Constants;
        public List<ProgramUnit> Types;
        public List<ArrayLiteralData> ArrayLiterals;
        public List<Invocation> ObjectCreations;
        public List<CommandStatement> MethodCalls;
        public List<BinaryCompare> MemberAccesses;
        public List<ListCompare> ExternalMemberAccesses;
        public List<OperationDecl> Casts;
        public List<MethodDecl> Lambdas;
        public List<WhileLoop> Binaries;
        public List<ForLoop> Unaries;
        public List<ParameterBinding> Tries;
        public List<PendingWork> Whiles;
        public List<ChainedCall> Foreaches;
        public List<SwitchData> Switches;
        public List<TypeDecl> ArgumentLists;
        public List<TypeTable> Classes;
        public List<BreakData> Breaks;
        public List<YieldData> Yields;
        public List<PropertyDecl> Awaits;
        public List<ThrowData> Throws;
        public List<LiteralValue> LocalValues;
        public List<FunctionDefinition> ListValues;
        public List<ClassDef> DictionaryValues;
        public List<FieldDef> ValueNodes;

        public SaveData()
        {
            Nodes = new List<NodeReference>();
            Modules = new List<ModuleDecl>();
            LocalKeys = new List<SymbolInfo>();
            Ifs = new List<BinaryNode>();
            Blocks = new List<ProgramBody>();
            Assignments = new List<VarAssignment>();
            CompoundAssignments = new List<RefAssignment>();
            ExpressionStatements = new List<TypedAssignment>();
            Constants = new List<Branch>();
            Types = new List<ProgramUnit>();
            ArrayLiterals = new List<ArrayLiteralData>();
            ObjectCreations = new List<Invocation>();
            MethodCalls = new List<CommandStatement>();
            MemberAccesses = new List<BinaryCompare>();
            ExternalMemberAccesses = new List<ListCompare>();
            Casts = new List<OperationDecl>();
            Lambdas = new List<MethodDecl>();
            Binaries = new List<WhileLoop>();
            Unaries = new List<ForLoop>();
            Tries = new List<ParameterBinding>();
            Whiles = new List<PendingWork>();
            Foreaches = new List<ChainedCall>();
            Switches = new List<SwitchData>();
            ArgumentLists = new List<TypeDecl>();
            Classes = new List<TypeTable>();
            Breaks = new List<BreakData>();
            Yields = new List<YieldData>();
            Awaits = new List<PropertyDecl>();
            Throws = new List<ThrowData>();
            LocalValues = new List<LiteralValue>();
            ListValues = new List<FunctionDefinition>();
            DictionaryValues = new List<ClassDef>();
            ValueNodes = new List<FieldDef>();
        }
    }

    class SwitchData
    {
        public ArgumentList Items;
        public ClassDef Target;
        public LiteralValue Value;
        public NodeReference Expression;
    }
    class ThrowData
    {
        public ClassDef Target;
        public string Message;
        public NodeReference Operand;
        public bool IsGeneric;
        public bool IsStatic;
    }
    class BreakData
    {
        public ClassDef Target;
        public string Label;
        public NodeReference Operand;
        public bool IsGeneric;
        public bool IsStatic;
    }
    class YieldData
    {
        public ClassDef Target;
        public string Label;
        public NodeReference Operand;
        public bool IsGeneric;
        public bool IsStatic;
        public NodeReference Result;
    }
    class LiteralValue
    {
        public string Name;
        public int Depth;
        public int Index;
        public bool IsNull;
        public bool IsGeneric;
        public bool IsStatic;
        public Phase Kind;
        public string Text;
        public int Length;
        public System.Numerics.BigInteger BigValue;
        public double DoubleValue;
        public bool IsNegative;
        public bool IsVisible = true;
    }
    class NodeReference
    {
        public string Name;
        public Code Kind;
        public int Depth;
        public int Slot;
    }
    class ArrayLiteralData
    {
        public string Name;
        public List<NodeReference> Elements;

        public ArrayLiteralData()
        {
            Elements = new List<NodeReference>();
        }
    }
}
