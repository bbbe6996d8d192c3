/*
 * Describes one shared geometry record: its kind, Brep, identity, pose, robot data, timestamps,
 * author, color and note. The pose constructor derives a quaternion relative to World XY from a
 * plane. It stores that quaternion beside the origin in the coordinates dictionary, the layout
 * that GeometryExtract reads back.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace CollaborativeGeometry
{
  public enum GeometryType
  {
    Point,
    Line,
    Circle,
    Arc,
    Polygon,
    Polyline,
    Surface,
    Brep,
    Mesh,
    Text,
    Unsupported
  }

  public class CollabGeom
  {
    public GeometryType geom_type { get; set; }
    public Brep geometry { get; set; }
    public Guid guid { get; set; }
    public Dictionary<string, double[]> coordinates { get; set; }
    public bool robot_reachable { get; set; }
    public double[][] robot_path { get; set; }
    /// <summary>
    /// MaxValue marks a time not yet set; the pose constructor and FromJson both overwrite it.
    /// </summary>
    public DateTime creation_time { get; set; } = DateTime.MaxValue;
    public DateTime last_modified_time { get; set; } = DateTime.MaxValue;
    public string creator { get; set; }
    public Color color { get; set; }
    public string msg { get; set; }
    public CollabGeom() { }
    public CollabGeom(Brep geometry, Plane pose, string creator, Color color, string msg = "")
    {
      // Only the Surface, Brep and Mesh object types map to a kind; any other type becomes
      // Unsupported.
      switch (geometry.ObjectType)
      {
        case Rhino.DocObjects.ObjectType.Surface:
          geom_type = GeometryType.Surface;
          break;
        case Rhino.DocObjects.ObjectType.Brep:
          geom_type = GeometryType.Brep;
          break;
        case Rhino.DocObjects.ObjectType.Mesh:
          geom_type = GeometryType.Mesh;
          break;
        default:
          geom_type = GeometryType.Unsupported;
          break;
      }
      this.geometry = geometry;
      guid = Guid.NewGuid();
      coordinates = new Dictionary<string, double[]>
      {
        { "coordinates", new double[] { pose.OriginX, pose.OriginY, pose.OriginZ } }
      };
      // pose is a struct copy, so clearing its origin affects only this constructor; the
      // quaternion then captures rotation alone.
      pose.Origin = Point3d.Origin;
      var qPose = Quaternion.Rotation(Plane.WorldXY, pose);
      coordinates.Add("quaternion", new double[] { qPose.A, qPose.B, qPose.C, qPose.D });
      robot_reachable = false;
      // Six rows, each left null.
      robot_path = new double[6][];
      this.creator = creator;
      this.color = color;
      creation_time = DateTime.UtcNow;
      last_modified_time = DateTime.UtcNow;
      this.msg = msg;
    }
  }
}
