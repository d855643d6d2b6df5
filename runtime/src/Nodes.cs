namespace till.runtime
{
  using System.Collections.Generic;

  internal class RecordReference : Expression
    {
    internal Expression Parent = null;
    internal MapValue Record = null;

    internal RecordReference(MapValue record) { this.Record = record; }
    internal override Item ResolveSelf() { return Interpreter.EvaluateDictionaryIndex(this); }
    }

  internal class ListReference : Expression
    {
    internal Expression Parent = null;
    internal GroupItem List = null;

    internal ListReference(GroupItem list) { this.List = list; }
    internal override Item ResolveSelf() { return Interpreter.EvaluateListIndex(this); }
    }

  internal class UnaryExpression : Expression
    {
    internal Stage Kind;
    internal bool IsNegated;
    internal Expression Operand = null;

    internal UnaryExpression() { }
    internal override Item ResolveSelf() { return Interpreter.ExecuteOutput(this); }
    }

  internal class InvocableNode : Expression
    {
    internal Sequence Slot = null;

    public InvocableNode() { }
    }

  internal class IfStatement : Assignable
    {
    internal Sequence ThenOperand = null;
    internal Sequence ElseOperand = null;

    internal IfStatement()
      {
      ThenOperand = new Sequence(Threshold.Nineteen);
      ElseOperand = new Sequence(Threshold.Eighteen);
      }

    internal override void SetOwner(Sequence owner)
      {
      base.SetOwner(owner);
      if (IsLocal) ThenOperand.SetOwner(owner);
      if (!IsGlobal) return;
      ElseOperand.SetOwner(owner);
      }

    internal override Item ResolveSelf() { return Interpreter.EvaluateBranch(this); }
    }

  internal class AssignStatement : Assignable
    {
    internal Sequence Target;
    internal Expression Left = null;
    internal Expression Right = null;

    internal AssignStatement() { Target = new Sequence(Threshold.Seventeen); }

    internal override void SetOwner(Sequence owner)
      {
      base.SetOwner(owner);
      if (IsLocal) Left.SetOwner(owner);
      if (IsGlobal) Right.SetOwner(owner);
      Target.Owner = owner;
      }

    internal override Item ResolveSelf() { return Interpreter.EvaluateConditional(this); }
    }

  internal class BlockStatement : FunctionDeclaration
    {
    internal override Item ResolveSelf() { return Interpreter.EvaluateListClear(this); }

    internal List<GroupItem> Items = new List<GroupItem>();
    }

  internal class RecordFieldNode : InvocableNode
    {
    internal MapValue Record;
    internal Scalar Key;
    internal Item Value;

    internal RecordFieldNode(MapValue record, Scalar key, Item value)
      {
      this.Record = record;
      this.Key = key;
      this.Value = value;
      Slot = new Sequence(Threshold.Fifty);
      }

    internal override Item ResolveSelf() { return Interpreter.EvaluateDictionaryLoop(this); }
    }

  internal class ListAddNode : InvocableNode
    {
    internal GroupItem List;
    internal Item Value;

    internal ListAddNode(GroupItem list, Item value)
      {
      this.List = list;
      this.Value = value;
      Slot = new Sequence(Threshold.Fifty);
      }

    internal override Item ResolveSelf() { return Interpreter.EvaluateListForEach(this); }
    }

  internal class VariableAssignment : InvocableNode
    {
    internal Scalar Variable;
    internal Scalar Reference;
    internal Item Source;
    internal bool IsReference;

    internal VariableAssignment(Scalar variable)
      {
      this.Variable = variable;
      this.Variable.ScalarType = Phase.Int;
      Slot = new Sequence(Threshold.Fifty);
      }

    internal void SetSource(Item source)
      {
      if (source.IsLocked)
      {
        this.Source = source;
        this.IsReference = false;
      } else {
        Scalar scalar = source as Scalar;
        if (scalar != null)
        {
          this.Reference = scalar;
          this.IsReference = true;
        } else {
          this.Source = source;
          this.IsReference = false;
        }
      }
      }

    internal override Item ResolveSelf() { return Interpreter.EvaluateForLoop(this); }
    }

internal class ScriptException : System.Exception
  {
  internal const string MissingQuoteMessage = "missing or incorrect quote in line:";
  internal const string DuplicateFunctionMessage = "duplicate function in the application!";
  internal const string InvalidTokenMessage = "invalid token!";
  internal const string ModuleNotFoundMessage = "module not found!";
  internal const string InvalidStatementMessage = "invalid statement!";
  internal const string InvalidFunctionParameterMessage = "invalid parameter in function!";
  internal const string InvalidListStatementMessage = "invalid list statement!";
  internal const string InvalidObjectTokenMessage = "object token is not a system module , nor a record variable!";
  internal const string RecordPropertyMissingMessage = "record property is missing!";
  internal const string IllegalFunctionArgumentMessage = "illegal function argument!";
  internal const string InvalidRecordStatementMessage = "invalid record statement!";
  internal const string LoopWithoutStatementsMessage = "loop without statements!";
  internal const string NullDenominatorMessage = "division of null denominator variable!";
  internal const string DivisionByZeroMessage = "division by zero!";
  internal const string DivisionByNullMessage = "division by null variable!";
  internal const string DivisionTypeMismatchMessage = "division of variables that have incorrect type!";
  internal const string DivisionTypeMismatchAltMessage = "division of variables that have incorrect type!";
  internal const string ListScalarsOnlyMessage = "all items in a list declaration must be scalars!";
  internal const string IndexOutOfRangeMessage = "index out of range!";
  internal const string NothingToAddMessage = "nothing to add to list!";
  internal const string NothingToAddAltMessage = "nothing to add to list!";
  internal const string InvalidListItemTypeMessage = "invalid type for list item!";
  internal const string ListItemTypeMismatchMessage = "items that are added to a list must be of the same type!";
  internal const string RecordKeyExistsMessage = "record key already exists!";
  internal const string ProcessExecuteErrorMessage = "process.execute error";
  internal const string ProcessRunErrorMessage = "process.run error";
  internal const string ProcessStopErrorMessage = "process.stop error";
  internal const string IoCopyErrorMessage = "io.copy error";
  internal const string StorageKeyMissingMessage = "storage item key is missing!";
  internal const string NonIntegralValueMessage = "non-integral value!";
  internal const string NonNumericValueMessage = "non-numeric value!";
  internal const string NegativeNumericValueMessage = "negative numeric value!";
  internal const string VariableTypeNotApplicableMessage = "variable type not applicable!";
  internal const string InappropriateMultiLineMessage = "inappropriate multi-line statement composition or ending!";

  internal static System.Exception CreateVariableError(string message, Expression expression)
    {
    var text = message;
    var name = expression.Name ?? "";
    if (StringHelper.HasText(name))
      text += "\n\nvariable: " + name;

    return new System.Exception(text);
    }

  internal static System.Exception CreateMissingQuoteError(string line)
    {
    return new System.Exception(MissingQuoteMessage + "\n\n" + line);
    }

  internal static System.Exception CreateDuplicateFunctionError(string name)
    {
    return new System.Exception(DuplicateFunctionMessage + "\n\nfunction: " + name);
    }

  internal static System.Exception CreateInvalidTokenError(string name)
    {
    return new System.Exception(InvalidTokenMessage + "\n\ntoken: " + name);
    }

  internal static System.Exception CreateModuleNotFoundError(string path)
    {
    return new System.Exception(ModuleNotFoundMessage + "\n\nmodule path: " + path);
    }

  internal static System.Exception CreateFunctionStatementError(string function, Clause clause)
    {
    return new System.Exception("invalid statement in function!\n\nfunction: " + function + "\nstatement: " + clause.Body);
    }

  internal static System.Exception CreateStatementError(Clause clause)
    {
    return new System.Exception(InvalidStatementMessage + "\n\nstatement: " + clause.Body);
    }

  internal static System.Exception CreateRecordPropertyError(string name)
    {
    return new System.Exception(RecordPropertyMissingMessage + "\n\nrecord: " + name);
    }

  internal static System.Exception CreateIllegalArgumentError(Clause clause, string name)
    {
    return new System.Exception(IllegalFunctionArgumentMessage + "\n\nstatement: " + clause.Body + "\nvariable: " + name);
    }

  internal static System.Exception CreateIndexError(Item item, int index)
    {
    var text = IndexOutOfRangeMessage;
    var name = item.Name ?? "";

    if (StringHelper.HasText(name))
      text += "\n\nlist: " + name;

    return new System.Exception(text + "\nindex: " + index.ToString());
    }

  internal static System.Exception CreateEmptyListError(Item item)
    {
    var text = NothingToAddMessage;
    var name = item.Name ?? "";

    if (StringHelper.HasText(name))
      text += "\n\nlist: " + name;

    return new System.Exception(text);
    }

  internal static System.Exception CreateInvalidNumberError(int number, string name)
    {
    return new System.Exception(
      "invalid number" + string.Format(" ({0}) ", number) + "in list '" + name + "'");
    }

  internal static System.Exception CreateInvalidDataError(string data, string name)
    {
    return new System.Exception(
      "invalid data (" + data + ") in list '" + name + "'");
    }

  internal static System.Exception CreateInvalidDataTypeError(string name)
    {
    return new System.Exception("invalid data type in list '" + name + "'");
    }

  internal static System.Exception CreateRecordKeyError(Item item, string key)
    {
    var text = RecordKeyExistsMessage;
    var name = item.Name ?? "";

    if (StringHelper.HasText(name))
      text += "\n\nrecord: " + name;

    return new System.Exception(text + "\nkey: " + key);
    }

  internal static System.Exception CreateArgumentTypeError(string function, string parameter, string argument)
    {
    var text = "illegal function argument type!";
    text += "\n\nfunction: " + function;
    text += "\nparameter: " + parameter;
    text += "\nargument: " + argument;
    return new System.Exception(text);
    }

  internal static System.Exception CreateParameterAssignError(string parameter)
    {
    var text = "this function parameter cannot be assigned to!";
    text += "\n\nparameter: " + parameter;
    return new System.Exception(text);
    }

  public ScriptException() { }
  }
}
