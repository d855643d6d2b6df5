namespace till.runtime
{
  internal class ParameterDefinition
    {
    public string Name;
    public int Index;
    public bool IsOptional;
    public bool IsByReference;
    public bool IsReadOnly;
    }
  }
