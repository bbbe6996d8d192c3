/*
 * Converts a plane into pose strings: a scaled origin, a rotation quaternion relative to World XY,
 * and both joined into one seven-value string.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;

namespace CollaborativeGeometry
{
  public class PlaneToPose : GH_Component
  {

    public PlaneToPose()
      : base("PlaneToPose", "PtP",
          "Description",
          "Collaborative Geometry", "Geometry")
    {
    }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddPlaneParameter("Plane", "P", "Plane to convert to pose", GH_ParamAccess.item);
      pManager.AddNumberParameter("Scale", "S", "Scale pose values", GH_ParamAccess.item, 1);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddTextParameter("Origin", "O", "Origin of the pose", GH_ParamAccess.item);
      pManager.AddTextParameter("Quaternion", "Q", "Quaternion representing the plane orientation", GH_ParamAccess.item);
      pManager.AddTextParameter("Pose", "Pose", "Combined pose string", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      Plane plane = Plane.Unset;
      double scale = 1.0;
      if (!DA.GetData(0, ref plane)) return;
      if (!DA.GetData(1, ref scale)) return;

      // Only the position is scaled; the orientation is unaffected.
      Point3d origin = plane.Origin * scale;
      // Moving the plane to the world origin leaves only its orientation for the quaternion. Plane
      // is a struct, so the input value is not changed.
      plane.Origin = Point3d.Origin;
      var q = Quaternion.Rotation(Plane.WorldXY, plane);
      string poseOrigin = FormattableString.Invariant($"{origin.X},{origin.Y},{origin.Z}");
      string quaternion = FormattableString.Invariant($"{q.A},{q.B},{q.C},{q.D}");
      // Example: World XY at (1,2,3) with scale 1000 gives "1000,2000,3000" and "1,0,0,0",
      // combined as "1000,2000,3000,1,0,0,0".
      string pose = poseOrigin+"," + quaternion;

      DA.SetData(0, poseOrigin);
      DA.SetData(1, quaternion);
      DA.SetData(2, pose);
    }

    protected override System.Drawing.Bitmap Icon => null;

    public override Guid ComponentGuid => new Guid("ECCC152B-AB38-4E76-B658-7795FD685BDB");
  }
}
