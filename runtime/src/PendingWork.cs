namespace till.runtime
{
  internal class PendingWork
    {
    public ArgumentList Scope;
    public LiteralValue Owner;
    public bool IsActive;
    }
  }
