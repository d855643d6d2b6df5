namespace till.runtime
{
  using System.Collections.Generic;

  internal class CommandStatement
    {
    public string Name;
    public ObjectReference Target;
    public string MethodName;
    public List<NodeReference> Arguments = new List<NodeReference>();
    }
  }
