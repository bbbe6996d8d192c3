/*
 * Rebuilds a Rhino plane from two comma-separated text strings, the form PlaneToPose and
 * GeometryExtract emit. The quaternion rotates World XY, then the origin is placed at the parsed
 * point.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Globalization;
using System.Linq;

namespace CollaborativeGeometry
{
  public class PlaneFromQuaternion : GH_Component
  {

    public PlaneFromQuaternion()
      : base("PlaneFromQuaternion", "PfQ",
          "Description",
          "Collaborative Geometry", "Geometry")
    {
    }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddTextParameter("Origin", "O", "Origin of the plane", GH_ParamAccess.item);
      pManager.AddTextParameter("Quaternion", "Q", "Quaternion representing the plane orientation", GH_ParamAccess.item);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddPlaneParameter("Plane", "P", "Plane constructed from the quaternion", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      string origin = string.Empty;
      string quaternion = string.Empty;
      DA.GetData(0, ref origin);
      DA.GetData(1, ref quaternion);

      // Numbers are read with invariant culture, so "1.5,2,3" gives three values. The origin needs
      // at least three values and the quaternion at least four, or the indexing below throws.
      double[] existingOrigin = origin.Split(',').Select(o => Convert.ToDouble(o, CultureInfo.InvariantCulture)).ToArray();
      double[] existingQuaternion = quaternion.Split(',').Select(o => Convert.ToDouble(o, CultureInfo.InvariantCulture)).ToArray();

      // Components are taken in A, B, C, D order, the order PlaneToPose writes them. Example:
      // "1,0,0,0" is the identity and leaves World XY unrotated.
      Quaternion q = new Quaternion(existingQuaternion[0], existingQuaternion[1], existingQuaternion[2], existingQuaternion[3]);
      Transform t = Transform.Unset;
      q.GetRotation(out t);
      Plane newPlane = Plane.WorldXY;
      newPlane.Transform(t);
      // The origin is set after the rotation so that the rotation does not move it.
      newPlane.Origin = new Point3d(existingOrigin[0], existingOrigin[1], existingOrigin[2]);

      DA.SetData(0, newPlane);
    }

    protected override System.Drawing.Bitmap Icon => null;

    public override Guid ComponentGuid => new Guid("34C2C2BD-BD6F-44B2-90A0-19F4D0294DD1");
  }
}
