/*
 * Turns one pooled collaborative geometry into a Brep output plus a list of chosen properties. It
 * builds a name-to-value table from the object's fields, then walks the requested names in order.
 * The type is formatted as text, and the position and rotation arrays become comma-separated
 * invariant-culture strings, so they can feed the plane-from-quaternion component directly.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CollaborativeGeometry
{
  public class GeometryExtract : GH_Component
  {

    public GeometryExtract()
      : base("GeometryExtract", "GmEx",
          "Description",
          "Collaborative Geometry", "Geometry")
    {
    }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      // Item access: when a whole pool list is connected, Grasshopper runs one solve per geometry.
      pManager.AddGenericParameter("Geometry Pool", "Pool", "List of collaborative geometries", GH_ParamAccess.item);
      // The default single empty string means return every property.
      pManager.AddTextParameter("Properties", "Props", "Properties to extract from the geometry", GH_ParamAccess.list, new List<string> { "" });
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddBrepParameter("Geometry", "G", "Extracted geometry from the pool", GH_ParamAccess.item);
      pManager.AddGenericParameter("Properties", "Props", "Extracted properties of the geometry", GH_ParamAccess.list);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      CollabGeom geom = null;
      List<string> props = new List<string>();

      if (!DA.GetData(0, ref geom)) return;
      if (!DA.GetDataList(1, props)) return;

      if (geom == null)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No geometry provided.");
        return;
      }

      // Both pose arrays are looked up in the coordinates dictionary, so a geometry lacking the
      // "coordinates" or "quaternion" key throws here before any output is set.
      var properties = new Dictionary<string, object>
      {
          { "Geometry Type", geom.geom_type },
          { "Geometry", geom.geometry },
          { "GUID", geom.guid },
          { "Coordinates", geom.coordinates["coordinates"] },
          { "Quaternion", geom.coordinates["quaternion"] },
          { "Robot Reachable", geom.robot_reachable },
          { "Robot Path", geom.robot_path },
          { "Creation Time", geom.creation_time },
          { "Last Modified Time", geom.last_modified_time },
          { "Creator", geom.creator },
          { "Color", geom.color },
          { "Message", geom.msg }
      };

      // Example: input [""] becomes all twelve keys in the order declared above; a name outside
      // these keys makes the indexer below throw.
      if (props.Count == 1 && string.IsNullOrEmpty(props[0])) props = properties.Keys.ToList();
      var filteredResults = new List<object>();

      foreach (var prop in props)
      {
        switch (prop)
        {
          case "Geometry Type":
            filteredResults.Add(properties["Geometry Type"].ToString());
            break;
          case "Coordinates":
          case "Quaternion":
            // Example: [1.5, 2, 3] becomes "1.5,2,3" whatever the machine's decimal separator.
            double[] propValue = properties[prop] as double[];
            // Convert double array to a string
            string propString = string.Join(",", propValue.Select(v => v.ToString(CultureInfo.InvariantCulture)));
            filteredResults.Add(propString);
            break;
          default:
            filteredResults.Add(properties[prop]);
            break;
        }
      }

      DA.SetData(0, geom.geometry);
      DA.SetDataList(1, filteredResults);
    }

    protected override System.Drawing.Bitmap Icon => null;

    public override Guid ComponentGuid => new Guid("4295681A-7CF2-4E6B-9E69-C72DC927CD9D");
  }
}
