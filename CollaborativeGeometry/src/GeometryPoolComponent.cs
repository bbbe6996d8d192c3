/*
 * Keeps a WebSocket connection to a geometry server and a local mirror of the server's geometry
 * pool. Each solve reads the Connect toggle and either opens the socket or closes it. While the
 * state is unchanged, it can optionally send a GetAll request. The pool list and the socket itself
 * are output so submit components can reuse the connection. Incoming messages are applied to Pool
 * in the socket's event handler, and both that handler and the outputs lock Pool. Replies do not
 * trigger a new solve, so fetched data appears on the next one.
 */
using Grasshopper.Kernel;
using Rhino;
using System;
using System.Collections.Generic;
using System.Linq;
using WebSocketSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CollaborativeGeometry
{
  public class GeometryPoolComponent : GH_Component
  {
    /// <summary>
    /// Null means disconnected; the three branches of SolveInstance keep this in step with the
    /// Connect toggle.
    /// </summary>
    public WebSocket WebSocket = null;
    public List<CollabGeom> Pool = new List<CollabGeom>();
    public GeometryPoolComponent()
      : base("GeometryPool", "GPool",
          "Description",
          "Collaborative Geometry", "Pool")
    {
    }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddTextParameter("Server URL", "URL", "WebSocket server URL", GH_ParamAccess.item, "ws://localhost:8080");
      pManager.AddBooleanParameter("Connect", "C", "Connect to the geometry pool", GH_ParamAccess.item, false);
      pManager.AddBooleanParameter("Fetch", "F", "Fetch geometries from the pool", GH_ParamAccess.item, false);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddGenericParameter("Geometry Pool", "Pool", "List of collaborative geometries", GH_ParamAccess.list);
      pManager.AddTextParameter("Status", "S", "Connection status", GH_ParamAccess.item);
      pManager.AddGenericParameter("Clients", "Clients", "Websocket Client", GH_ParamAccess.item); // Output for WebSocket client
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      string serverUrl = string.Empty;
      bool connect = false;
      bool fetch = false;

      if (!DA.GetData(0, ref serverUrl)) return;
      if (!DA.GetData(1, ref connect)) return;
      if (!DA.GetData(2, ref fetch)) return;

      // Opening happens only on the change to connected; while Connect stays true, later solves
      // fall through to the last branch.
      if (connect && WebSocket == null)
      {
        try
        {
          WebSocket = new WebSocket(serverUrl);
          WebSocket.OnOpen += WebSocket_OnOpen;
          WebSocket.OnMessage += WebSocket_OnMessage;
          WebSocket.Connect();
          // A refused or failed handshake closes the socket instead of throwing.
          if (WebSocket.ReadyState != WebSocketState.Open) throw new Exception("no connection to " + serverUrl);

          lock (Pool) DA.SetDataList(0, Pool);
          DA.SetData(1, "Connected to " + serverUrl);
          DA.SetData(2, WebSocket);
        }
        catch (Exception ex)
        {
          // Resetting to null lets the next solve with Connect true try again; the pool and client
          // outputs stay empty on this path.
          WebSocket = null;
          DA.SetData(1, "Connection failed: " + ex.Message);
        }
      }
      else if (!connect && WebSocket != null)
      {
        // Handlers are detached before closing, so a message delivered after this point no longer
        // reaches Pool.
        WebSocket.OnOpen -= WebSocket_OnOpen;
        WebSocket.OnMessage -= WebSocket_OnMessage;
        WebSocket.Close();
        WebSocket = null;
        DA.SetData(1, "Disconnected");
      }
      else
      {
        // Fetch acts as a level, not a trigger: every solve with it true sends another GetAll, and
        // the reply later replaces the whole pool.
        if (fetch && WebSocket != null) WebSocket.Send(MessageBase.FetchMessage().ToJson());

        lock (Pool) DA.SetDataList(0, Pool);
        DA.SetData(1, WebSocket != null ? "Already connected" : "Disconnected");
        DA.SetData(2, WebSocket);
      }
    }

    void WebSocket_OnMessage(object sender, MessageEventArgs e)
    {
      var msg = MessageBase.FromJson(e.Data);
      lock (Pool)
      switch (msg.action)
      {
        case MessageType.Create:
          // Create merges by guid. Example: a pool holding A that receives A and B adds only B.
          var existingGuids = Pool.Select(o => o.guid).ToList();
          var newObjects = msg.payload.Where(o => !existingGuids.Contains(o.guid));
          Pool.AddRange(newObjects);
          break;
        case MessageType.Update:
          break;
        case MessageType.Delete:
          break;
        case MessageType.Get:
          break;
        case MessageType.GetAll:
          // GetAll treats the payload as the full server state and replaces the pool wholesale.
          Pool.Clear();
          Pool.AddRange(msg.payload);
          break;
        case MessageType.Response:
          break;
      }
    }

    void WebSocket_OnOpen(object sender, System.EventArgs e)
    {
      RhinoApp.WriteLine("WebSocket connection established.");
    }

    protected override System.Drawing.Bitmap Icon => null;

    public override Guid ComponentGuid => new Guid("51f76749-c3d2-4909-a79d-fc98dad31a32");
  }
}
