namespace till.runtime
{
  using System.Collections.Generic;

  internal class FunctionDefinition
    {
    public string Name;
    public int LineNumber;
    public int Index;
    public bool IsOptional;
    public bool IsByReference;
    public bool IsReadOnly;
    public List<NodeReference> Parameters = new List<NodeReference>();
    }
 }
