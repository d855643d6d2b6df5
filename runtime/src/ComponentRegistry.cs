namespace till.runtime
{
  using System.Collections.Generic;
  using System.Data.SqlClient;
  using System.Net.Sockets;

internal class ComponentRegistry
  {
  internal static List<string> ModuleNames = new List<string> { "process", "mssqldb", "netserver", "netclient" };
  internal static Dictionary<string, ModuleBase> moduleInstances = new Dictionary<string, ModuleBase> {
    { "process", null },
    { "mssqldb", null },
    { "netserver", null },
    { "netclient", null }
    };

  internal static Dictionary<string, List<Item>> moduleFields = new Dictionary<string, List<Item>> {
    { "process", new List<Item>
      {
      new Scalar("path"),
      new Item("arg"),
      new Scalar("exitcode")
      }
    },
    { "mssqldb", new List<Item>  {
      new Scalar("connstr"),
      new Scalar("sqlerror")
      }
    },
    { "netserver", new List<Item>  {
      new Scalar("address"),
      new Scalar("port"),
      new Scalar("disconnectanyway"),
      new Scalar("started"),
      new Scalar("neterror")
      }
    },
    { "netclient", new List<Item>  {
      new Scalar("address"),
      new Scalar("port"),
      new Scalar("connectanyway"),
      new Scalar("connected"),
      new Scalar("neterror")
      }
    },
    };

  internal static Dictionary<string, List<string>> moduleCommands = new Dictionary<string, List<string>> {
    { "process", new List<string> { "execute", "run", "stop" } },
    { "mssqldb", new List<string> { "connect", "disconnect", "connected", "execute", "all", "value", "list" } },
    { "netserver", new List<string> { "addcommand", "start" } },
    { "netclient", new List<string> { "connect", "disconnect", "sendtext" ,"senddata" } }
    };

  internal static void ClearInstances()
    {
    foreach(var name in ModuleNames) moduleInstances[name] = null;
    }

  internal static ModuleBase CreateModule(string tag)
    {
    switch (tag)
      {
      case "process": return new ProcessRunner { Tag = tag };
      case "mssqldb": return new SqlDatabase { Tag = tag };
      case "netserver": return new TcpServer { Tag = tag };
      case "netclient": return new TcpSender { Tag = tag };
      default: return null;
      }
    }

  internal static ModuleBase GetOrCreateModule(string tag, bool shared, out bool created)
    {
    ModuleBase module = null;

    if (shared)
      module = moduleInstances[tag];

    created = !shared || module == null;

    if (created)
      {
      switch (tag)
        {
        case "process": 
          module = new ProcessRunner { Tag = tag };
          break;
        case "mssqldb": 
          module = new SqlDatabase { Tag = tag };
          break;
        case "netserver": 
          module = new TcpServer { Tag = tag };
          break;
        case "netclient": 
          module = new TcpSender { Tag = tag };
          break;
        }
      if (shared)
        moduleInstances[tag] = module;
      SymbolTable.Register(module);
      }

    return module;
    }

  internal static Item ExecuteInvocation(SequenceNode node)
    {
    var module = node.Target;

    if (!node.IsEmpty)
      {
      var arguments = node.Items;
      for (int i=0; i<arguments.Count; i++)
        {
        var argument = arguments[i];
        var field = module.Arguments[i];

        Scalar fieldScalar = null;
        Scalar argumentScalar = argument as Scalar;
        if ( (fieldScalar = field as Scalar) != null && argumentScalar != null)
          ScalarFactory.CopyScalarValue(fieldScalar, Interpreter.ToScalar(argumentScalar));
        else
          {
          GroupItem fieldGroup = null;
          GroupItem argumentGroup = argument as GroupItem;
          if ( (fieldGroup = field as GroupItem) != null && argumentGroup != null)
            ListFactory.ReplaceItems(fieldGroup, argumentGroup.Children, true);
          else
            module.Arguments[i] = argument;
          }
        }
      }
      
    module.Initialize();
    return module;
    }

  internal static Item InvokeMethod(ModuleBase module, string methodName, List<Item> arguments)
    {
    Item result = null;
    switch (module.Tag)
      {
      // PROCESS
      case "process":
        var process = module as ProcessRunner;

        switch (methodName)
          {
          case "execute":
            return ScalarFactory.BoolScalar(process.StartProcess());
            
          case "run":
            return ScalarFactory.StringScalar(process.ReadOutput());

          case "stop":
            process.Stop();
            break;
          }
        break;

      // MSSQLDB
      case "mssqldb":

        var database = module as SqlDatabase;

        switch (methodName)
          {
          case "all":
            return database.QueryRows(ItemChecks.ItemToText(arguments[0]));
            
          case "connect":
            database.Connect();
            break;

          case "connected":
            return ScalarFactory.BoolScalar(database.IsOpen());

          case "disconnect":
            database.Disconnect();
            break;

          case "execute":
            return ScalarFactory.BoolScalar(database.ExecuteCommand(ItemChecks.ItemToText(arguments[0])));

          case "list":
            return database.QueryResult(ItemChecks.ItemToText(arguments[0]));

          case "value":
            return database.QueryScalar(ItemChecks.ItemToText(arguments[0]));
          }
        break;

      // NETSERVER
      case "netserver":

        var server = module as TcpServer;

        switch (methodName)
          {
          case "start":
            server.Listen();
            break;

          case "addcommand":
            return AddCommand(server, arguments);
          }
        break;

      // NETCLIENT
      case "netclient":

        var client = module as TcpSender;

        switch (methodName)
          {
          case "connect":
            client.Connect();
            break;

          case "disconnect":
            client.Disconnect();
            break;

          case "sendtext":
            return SendText(client, arguments);

          case "senddata":
            return SendData(client, arguments);
          }
        break;
      }
    return result;  
    }

  private static Item AddCommand(TcpServer server, List<Item> arguments)
    {
    if ((byte)arguments.Count >= 2)
      {
      byte[] request = CollectionUtil.ToByteArray(arguments[0] as GroupItem);
      byte[] response = CollectionUtil.ToByteArray(arguments[1] as GroupItem);

      server.AddResponse(request, response);
      }

    return null;
    }

  private static Item SendText(TcpSender client, List<Item> arguments)
    {
    byte count = (byte)arguments.Count;
    if (count == 0) return null;

    if (count == 1)
      return client.SendText(ItemChecks.ItemToText(arguments[0]), false).ToNode();

    return client.SendText(ItemChecks.ItemToText(arguments[0]), ItemChecks.ItemIsTruthy(arguments[1])).ToNode();
    }

  private static Item SendData(TcpSender client, List<Item> arguments)
    {
    byte count = (byte)arguments.Count;
    if (count == 0) return null;

    byte[] data = CollectionUtil.ToByteArray(arguments[0] as GroupItem);

    if (count == 1)
      return client.SendBytes(data, false).ToNode();

    return client.SendBytes(data, ItemChecks.ItemIsTruthy(arguments[1])).ToNode();
    }
  }
}
