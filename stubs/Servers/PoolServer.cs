// Small working geometry-pool server, standing in for the one that the Collaborative Geometry
// plug-in talks to. Messages are the MessageBase JSON of messages.cs: "action" as its number and
// "payload" a list of geometry objects, which the pool keeps as JSON. It runs on the framework's
// HttpListener WebSockets: WebSocketSharp's server drops a client whose first message arrives
// while the session is still opening (Delegate.BeginInvoke is not supported on .NET).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servers
{
  public sealed class PoolServer : LoopbackServer
  {
    // Numbers of MessageType.Create and MessageType.GetAll.
    const int Create = 1, GetAll = 5;

    readonly List<JToken> pool = new List<JToken>();
    readonly List<WebSocket> clients = new List<WebSocket>();

    public PoolServer(int port) : base(port) { }

    protected override async Task Handle(HttpListenerContext context)
    {
      WebSocket socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
      lock (pool) clients.Add(socket);
      var buffer = new byte[8192];
      var message = new MemoryStream();
      try
      {
        while (true)
        {
          WebSocketReceiveResult result = await socket.ReceiveAsync(buffer, CancellationToken.None);
          if (result.MessageType == WebSocketMessageType.Close) break;
          message.Write(buffer, 0, result.Count);
          if (!result.EndOfMessage) continue;
          OnMessage(socket, JObject.Parse(Encoding.UTF8.GetString(message.ToArray())));
          message.SetLength(0);
        }
        await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
      }
      catch (WebSocketException)
      {
      }
      finally
      {
        lock (pool) clients.Remove(socket);
      }
    }

    /// <summary>
    /// Create keeps each item whose guid the pool does not hold yet and broadcasts those items to
    /// every client; GetAll answers the sender with the whole pool.
    /// </summary>
    void OnMessage(WebSocket sender, JObject message)
    {
      JArray payload = message["payload"] as JArray ?? new JArray();
      lock (pool)
      {
        switch ((int)message["action"])
        {
          case Create:
            var added = payload.Where(item => pool.All(held => (string)held["guid"] != (string)item["guid"])).ToList();
            pool.AddRange(added);
            foreach (WebSocket client in clients.Where(c => c.State == WebSocketState.Open))
              Send(client, Create, added);
            break;
          case GetAll:
            Send(sender, GetAll, pool);
            break;
        }
      }
    }

    static void Send(WebSocket client, int action, IEnumerable<JToken> items)
    {
      string json = new JObject { ["action"] = action, ["payload"] = new JArray(items) }.ToString(Formatting.None);
      client.SendAsync(Encoding.UTF8.GetBytes(json), WebSocketMessageType.Text, true, CancellationToken.None).GetAwaiter().GetResult();
    }
  }
}
