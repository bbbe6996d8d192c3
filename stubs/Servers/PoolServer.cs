// Small working geometry-pool server, standing in for the one that the Collaborative Geometry
// plug-in talks to. Messages are the MessageBase JSON of messages.cs: "action" as its number and
// "payload" a list of geometry objects, which the pool keeps as JSON.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Servers
{
  public class PoolServer : WebSocketBehavior
  {
    // Numbers of MessageType.Create and MessageType.GetAll.
    const int Create = 1, GetAll = 5;

    List<JToken> pool;

    public static WebSocketServer Start(int port)
    {
      var pool = new List<JToken>();
      var server = new WebSocketServer(IPAddress.Loopback, port, false);
      server.AddWebSocketService<PoolServer>("/", session => session.pool = pool);
      server.Start();
      return server;
    }

    /// <summary>
    /// Create keeps each item whose guid the pool does not hold yet and broadcasts those items to
    /// every client; GetAll answers the sender with the whole pool.
    /// </summary>
    protected override void OnMessage(MessageEventArgs e)
    {
      JObject message = JObject.Parse(e.Data);
      JArray payload = message["payload"] as JArray ?? new JArray();
      lock (pool)
      {
        switch ((int)message["action"])
        {
          case Create:
            var added = payload.Where(item => pool.All(held => (string)held["guid"] != (string)item["guid"])).ToList();
            pool.AddRange(added);
            Sessions.Broadcast(Message(Create, added));
            break;
          case GetAll:
            Send(Message(GetAll, pool));
            break;
        }
      }
    }

    static string Message(int action, IEnumerable<JToken> items) =>
      new JObject { ["action"] = action, ["payload"] = new JArray(items) }.ToString(Formatting.None);
  }
}
