namespace till.runtime
{
  using System.Collections.Generic;

  internal class ObjectReference
    {
    public string Name;
    public int Index;
    public string TypeName;

    public List<NodeReference> Members = new List<NodeReference>();
    }
  }
