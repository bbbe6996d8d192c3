/*
 * Builds spherical obstacles for the planner request. The component scales the input center and
 * radius into a SphereObstacle, then outputs it with a Brep preview and its indented JSON text.
 * The call component later collects it as an Obstacle.
 */
using Grasshopper.Kernel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace CuroboPathPlanner
{
    internal class SphereObstacle : Obstacle
    {
        public string name { get; set; }
        public List<double> pose { get; set; }
        public double radius { get; set; }

        public SphereObstacle() { }

        public SphereObstacle(string name, List<double> pose, double radius)
        {
            this.name = name;
            this.pose = pose;
            this.radius = radius;
        }

        /// <summary>
        /// Serializes, then reparses and reformats the text so the JSON output is indented; the
        /// content stays the same.
        /// </summary>
        public string ToJson()
        {
             string jsonString= JsonConvert.SerializeObject(this);
            return JToken.Parse(jsonString).ToString(Formatting.Indented);
        }

        public override string ToString()
        {
            return "Curobo obstacle object: " + name;
        }
    }

    public class SphereObstacleComponent : GH_Component
    {
        public SphereObstacleComponent()
          : base("SphereObstacleComponent", "SO",
            "Description",
            "Curobo", "World")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "N", "CuboidObstacle Name", GH_ParamAccess.item);
            pManager.AddPointParameter("Center", "C", "obj pose", GH_ParamAccess.item);
            pManager.AddNumberParameter("Radius", "R", "object dimensions", GH_ParamAccess.item);
            pManager.AddNumberParameter("Scale", "S", "object scale",GH_ParamAccess.item, 0.001);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Obstacle", "O", "obstacle object", GH_ParamAccess.item);
            pManager.AddBrepParameter("Sphere", "S", "Sphere representation of the obstacle", GH_ParamAccess.item);
            pManager.AddTextParameter("JSON", "J", "JSON representation of the obstacle", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string name = "";
            Point3d center=new Point3d();
            double radius = 0;
            double scale = 0.001;

            DA.GetData(0, ref name);
            DA.GetData(1, ref center);
            DA.GetData(2, ref radius);
            DA.GetData(3, ref scale);

            // The position is scaled and followed by the identity quaternion 1, 0, 0, 0. With
            // center (500, 0, 250), radius 100 and scale 0.001, the pose is [0.5, 0, 0.25, 1, 0,
            // 0, 0] and the radius is 0.1.
            SphereObstacle obstacle = new SphereObstacle(name, new List<double> { 
                center.X * scale, center.Y * scale, center.Z * scale, 1, 0, 0, 0 }, radius * scale);
            DA.SetData(0, obstacle);
            // The preview uses the unscaled center and radius, so it lines up with the model
            // geometry.
            DA.SetData(1, new Sphere(center, radius).ToBrep());
            DA.SetData(2, obstacle.ToJson());
        }

        protected override Bitmap Icon => SystemIcons.Information.ToBitmap();

        public override System.Guid ComponentGuid => new System.Guid("4ECC7006-B3BB-4DC6-8C68-444933A31DA7");
    }
}
