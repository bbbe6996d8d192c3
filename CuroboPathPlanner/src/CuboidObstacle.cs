/*
 * Builds box-shaped obstacle records for the planner's request. The Grasshopper component reads a
 * name and two number lists, wraps them unchanged in a CuboidObstacle and outputs it as a generic
 * item. The call component later collects such items as Obstacle values and serializes them into
 * its request body.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Drawing;

namespace CuroboPathPlanner
{
    /// <summary>
    /// Its public properties name, pose and dims become the JSON keys when the object is
    /// serialized, so renaming them changes the payload sent to the planner.
    /// </summary>
    internal class CuboidObstacle :Obstacle
    {
        public string name { get; set; }
        public List<double> pose { get; set; }
        public List<double> dims { get; set; }

        public CuboidObstacle() { }

        public CuboidObstacle(string name, List<double> pose, List<double> dims)
        {
            this.name = name;
            this.pose = pose;
            this.dims = dims;
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public override string ToString()
        {
            return "Curobo obstacle object: " + name;
        }
    }

    public class CuboidObstaclesComponent : GH_Component
    {
        public CuboidObstaclesComponent()
          : base("CuboidObstaclesComponent", "CO",
            "Description",
            "Curobo", "World")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "N", "CuboidObstacle Name", GH_ParamAccess.item);
            pManager.AddNumberParameter("Pose", "P", "obj pose", GH_ParamAccess.list);
            pManager.AddNumberParameter("Dims", "D", "object dimensions", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Objstacle", "O", "obstacle object", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string name = "";
            List<double> pos = new List<double>();
            List<double> dim = new List<double>();

            // If an input has no data, GetData and GetDataList leave the empty defaults in place,
            // so an obstacle is still produced with an empty name or empty lists.
            DA.GetData(0, ref name);
            DA.GetDataList(1, pos);
            DA.GetDataList(2, dim);

            CuboidObstacle obstacle = new CuboidObstacle(name, pos, dim);
            DA.SetData(0, obstacle);
        }

        protected override Bitmap Icon => SystemIcons.Warning.ToBitmap();

        public override System.Guid ComponentGuid => new System.Guid("0EED118B-69B6-4E6F-A61E-DB9D6DE99F0B");
    }
}
