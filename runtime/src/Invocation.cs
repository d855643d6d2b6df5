namespace till.runtime
{
  using System.Collections.Generic;

  internal class Invocation
    {
    public ObjectReference Target;
    public bool IsPending;
    public List<NodeReference> Arguments = new List<NodeReference>();
    }
  }
