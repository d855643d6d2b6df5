using System.Collections.Generic;

namespace till.runtime
{
    // The JSON form of a compiled program that StateExporter writes and StateLoader reads back;
    // each class is named in SaveData or in another of these classes.
    class SymbolInfo
    {
        public string Name;
        public int Offset;
        public Channel ValueType;
        public Bank ReturnType;
        public bool IsPublic;
        public bool IsSealed;
        public bool IsVirtual;
    }
    class BinaryNode
    {
        public Group Target;
        public NodeReference Left;
        public NodeReference Right;
    }
    class ExecStep
    {
        public Group Target;
        public double Amount;
        public LiteralValue Source;
        public bool IsChecked, IsStatic, IsNullable, IsAsync, IsUnsafe, IsOptional, IsVolatile;
    }
    class ProgramBody
    {
        public CalculatorData Block = new CalculatorData();
    }
    class CalculatorData
    {
        public List<ExecStep> Tokens = new List<ExecStep>();
    }
    class VarAssignment
    {
        public NodeReference Target;
        public LiteralValue Value;
    }
    class RefAssignment
    {
        public NodeReference Target;
        public FunctionDefinition Value;
    }
    class TypedAssignment
    {
        public NodeReference Target;
        public ClassDef Value;
    }
    class Branch
    {
        public Stage Kind;
        public bool IsNegated;
        public NodeReference Operand;
    }
    class ArgumentList
    {
        public Threshold Owner;
        public bool IsVariadic;
        public bool IsBoxed;
        public List<NodeReference> Arguments = new List<NodeReference>();
    }
    class ProgramUnit
    {
        public string Name;
        public ArgumentList Root;
        public List<SymbolInfo> Entries = new List<SymbolInfo>();
        public List<NodeReference> Statements = new List<NodeReference>();
    }
    class BinaryCompare
    {
        public NodeReference TrueBranch, FalseBranch;
        public bool IsChecked, IsNullable, IsOptional, IsNegated;
        public Pane Operator;
        public NodeReference Left, Right, Operand;
    }
    class ListCompare
    {
        public ArgumentList LeftList, RightList;
        public bool IsChecked, IsNullable, IsOptional, IsNegated;
        public Pane Operator;
        public NodeReference Left, Right, Operand;
    }
    class OperationDecl
    {
        public FunctionDefinition Header;
        public NodeReference Body;
        public bool IsReachable, IsExported, IsOverride;
        public List<NodeReference> Parameters = new List<NodeReference>();
    }
    class MethodDecl : OperationDecl
    {
        public List<FunctionDefinition> Overloads = new List<FunctionDefinition>();
    }
    class WhileLoop
    {
        public FunctionDefinition Header;
        public int Count;
        public NodeReference Step;
        public bool IsStatic, IsAsync, IsOverride, IsVirtual, IsSealed, IsEnabled;
    }
    class ForLoop : WhileLoop
    {
        public NodeReference Condition;
    }
    class ParameterBinding
    {
        public ArgumentList Arguments;
        public LiteralValue Source;
        public LiteralValue Destination;
        public FieldDef Info;
        public bool IsOut;
    }
    class ChainedCall
    {
        public ArgumentList Args;
        public FunctionDefinition Method;
        public NodeReference Receiver;
    }
    class SymbolEntry
    {
        public int Id;
        public string Name;
        public FieldDef Symbol;
        public int Rank;
    }
    class TypeDecl
    {
        public ClassDef Owner;
        public bool IsReachable;
        public List<SymbolEntry> Fields = new List<SymbolEntry>();
    }
    class TypeTable
    {
        public bool IsReachable;
        public List<ClassDef> Classes = new List<ClassDef>();
        public List<TypeDecl> Types = new List<TypeDecl>();
        public List<SymbolEntry> Symbols = new List<SymbolEntry>();
    }
    class PropertyDecl
    {
        public ClassDef Owner;
        public string Name;
        public NodeReference InitialValue, Modifier;
        public bool IsStatic, IsReadOnly;
        public FieldDef TypeRef;
        public TypeDecl Container;
    }
    class ClassDef
    {
        public string Name;
        public int Offset, Id;
        public bool IsPublic, IsStatic, IsReadOnly;
        public string BaseName;
        public List<string> Interfaces = new List<string>();
        public List<FieldDef> FieldDefs = new List<FieldDef>();
    }
    class FieldDef
    {
        public Code TypeRef;
        public int Rank;
        public string Name;
        public int Offset, Id;
        public bool IsPublic, IsStatic, IsReadOnly;
    }
    class ModuleDecl
    {
        public string Name;
        public List<NodeReference> Members = new List<NodeReference>();
    }
}
