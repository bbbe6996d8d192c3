/*
 * Packages parallel lists of Breps, poses, creators, colors and messages into collaborative
 * geometries. While Submit is true, it sends them over the supplied WebSocket as one Create
 * message. Item i of every list describes one object, so the lists must line up. The client input
 * is meant to receive the socket output by the pool component.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using WebSocketSharp;
using System.Drawing;
using System.Linq;

namespace CollaborativeGeometry
{
  public class SubmitGeometry : GH_Component
  {

    public SubmitGeometry()
      : base("SubmitGeometry", "SbGm",
          "Description",
          "Collaborative Geometry", "Pool")
    {
    }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddBrepParameter("Brep", "B", "Geometry to submit", GH_ParamAccess.list);
      pManager.AddPlaneParameter("Plane", "P", "Plane of the geometry pose", GH_ParamAccess.list);
      pManager.AddTextParameter("Creator", "C", "Name of the creator", GH_ParamAccess.list);
      pManager.AddColourParameter("Color", "Col", "Color of the geometry", GH_ParamAccess.list);
      pManager.AddTextParameter("Message", "Msg", "Optional message", GH_ParamAccess.list);
      // Item access: one socket serves every list in the solve.
      pManager.AddGenericParameter("Client", "Cl", "Websocket Client", GH_ParamAccess.item);
      pManager.AddBooleanParameter("Submit", "S", "Submit the geometry to the server", GH_ParamAccess.item, false);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      var brep = new List<Brep>();
      var plane = new List<Plane>();
      var creator = new List<string>();
      var colors = new List<System.Drawing.Color>();
      var msg = new List<string>();
      WebSocket client = null;
      bool submit = false;

      if (!DA.GetDataList(0, brep)) return;
      if (!DA.GetDataList(1, plane)) return;
      if (!DA.GetDataList(2, creator)) return;
      if (!DA.GetDataList(3, colors)) return;
      if (!DA.GetDataList(4, msg)) return;
      if (!DA.GetData(5, ref client)) return;
      if (!DA.GetData(6, ref submit)) return;

      // Example: three Breps with two planes stops here, and nothing is sent.
      if (brep.Count != plane.Count || brep.Count != creator.Count || brep.Count != colors.Count || brep.Count != msg.Count)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Input lists must have the same length.");
        return;
      }

      if(client == null)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "WebSocket client is not connected.");
        return;
      }

      // Submit is read as a state, not a trigger: each solve while it is true sends the whole
      // batch again, and each object gets a freshly generated guid.
      if(submit)
      {
        List<CollabGeom> payloadList = new List<CollabGeom>();
        for (int i = 0; i < brep.Count; i++)
        {
          CollabGeom geom = new CollabGeom(brep[i], plane[i], creator[i], colors[i], msg[i]);
          payloadList.Add(geom);
        };
        // One message carries every object of the batch, serialized through MessageBase.ToJson.
        var message = new MessageBase(MessageType.Create, payloadList);
        client.Send(message.ToJson());
      }
    }

    protected override System.Drawing.Bitmap Icon => null;

    public override Guid ComponentGuid => new Guid("154C73C3-70F5-4929-A002-9D09274465F8");
  }
}
