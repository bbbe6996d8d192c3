/*
 * Sends one motion-planning request to a REST service and turns its reply into joint-pose strings.
 * Each solve reads the inputs and builds a MotionRequest from the robot file, a start pose,
 * comma-separated targets, obstacles and the stick's collision-box pose. It posts that request to
 * /generate and parses the reply into a JResponse. The lastPose field carries state between
 * solves: a returned trajectory's final row becomes the next request's start, and the FromHome
 * input first overwrites it with the parsed home pose.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using BonsaiInstallation;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Globalization;
using Quaternion = Rhino.Geometry.Quaternion;
using Plane = Rhino.Geometry.Plane;
using Rhino.Geometry;

namespace CuroboPathPlanner
{
    public class CuroboCall : GH_Component
    {
        /// <summary>
        /// Start joint values used before any trajectory has been returned; six numbers, one per
        /// axis.
        /// </summary>
        public List<double> lastPose = new List<double>() { 0, -1.5708, 1.5708, 0, 1.5708, 0 };

        public CuroboCall()
          : base("CuroboCall", "CbCall",
            "Description",
            "Curobo", "REST")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("URL", "U", "The URL to call", GH_ParamAccess.item);
            pManager.AddTextParameter("Robot", "R", "The robot configuration file, e.g., 'ur10e.yml'", GH_ParamAccess.item, "ur10e.yml");
            pManager.AddTextParameter("Targets", "Ts", "The target of the call, e.g., 'robot' or 'planner'", GH_ParamAccess.list);
            pManager.AddGenericParameter("Obstacles", "O", Description, GH_ParamAccess.list);
            pManager.AddGenericParameter("Stick", "S", "", GH_ParamAccess.item);
            pManager.AddBooleanParameter("FromHome", "FH", "", GH_ParamAccess.item, false);
            pManager.AddTextParameter("HomePose", "HP", "", GH_ParamAccess.item, "0.0,-1.5708,1.5708,0.0,1.5708,0.0");
            pManager.AddBooleanParameter("visualize", "viz", "", GH_ParamAccess.item, false);
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("OK", "OK", "The response from the REST call", GH_ParamAccess.item);
            pManager.AddTextParameter("Error", "E", "Any error message from the call", GH_ParamAccess.item);
            pManager.AddTextParameter("Poses", "P", "The number of poses returned by the planner", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)

        {
            string url = "";
            string robot = "";
            List<string> target = new List<string>();
            List<Obstacle> curoboObstacles = new List<Obstacle>();
            TimberBranch stick = null;
            bool FromHome = false;
            string HomePose = "";
            bool visualize = false;

            DA.GetData(0, ref url);
            DA.GetData(1, ref robot);
            DA.GetDataList(2, target);
            DA.GetDataList(3, curoboObstacles);
            DA.GetData(4, ref stick);
            DA.GetData(5, ref FromHome);
            DA.GetData(6, ref HomePose);
            DA.GetData(7, ref visualize);

            // Without a stick no request is sent and the outputs stay unset for this solve.
            if (stick == null) return;

            GH_Structure<IGH_Goo> structure = new GH_Structure<IGH_Goo>();

            if (FromHome == true)
            {
                // Parsing uses the invariant culture, so the home string needs dots as decimal
                // separators; a non-numeric entry makes Convert throw.
                lastPose = HomePose.Split(',').Select(o => Convert.ToDouble(o, CultureInfo.InvariantCulture)).ToList();
            }

            List<double[]> trajs = new List<double[]>();
            foreach (var t in target)
            {
                // Each target string becomes one array, e.g. "0.1,0.2,0.3" gives [0.1, 0.2, 0.3];
                // an array keeps whatever length its string has.
                trajs.Add(t.Split(',').Select(o => Convert.ToDouble(o, CultureInfo.InvariantCulture)).ToArray());
            }

            // TimeSpan(1, 1, 1) is one hour, one minute and one second, so a slow planner can
            // block this solve for up to that long.
            var options = new RestClientOptions(url)
            {
                Timeout = new TimeSpan(1, 1, 1)
            };
            using var client = new RestClient(options);
            var request = new RestRequest("/generate", Method.Post);
            request.AddHeader("Content-Type", "application/json");

            // Extract center and quaternion from the collision box
            double[] center = stick.collision_box["center"];
            double[] quat = stick.collision_box["quat"];

            // Combine into pose array
            double[] pose = new double[7];
            for (int i = 0; i < pose.Length; i++)
            {
                // Indices 0-2 take the box center and 3-6 the quaternion, giving [x, y, z, q0, q1,
                // q2, q3]; both dictionary entries must exist and hold at least three and four
                // values.
                pose[i] = i < 3 ? center[i] : quat[i - 3];
            }
            String body = new MotionRequest( robot, lastPose, trajs, curoboObstacles, pose, visualize).ToJson();
            request.AddStringBody(body, DataFormat.Json);

            var response = client.Execute(request);

            // cleaning up the response
            JResponse jres = null;
            // A null body is replaced by an empty string; both the resulting null and a
            // JsonException leave jres null.
            try { jres = JsonConvert.DeserializeObject<JResponse>(response.Content ?? ""); }
            catch (JsonException) { }
            // An unreachable service or a body that is no JSON object is reported as an error.
            if (jres == null)
            {
                DA.SetData(0, false);
                DA.SetData(1, response.ErrorMessage ?? response.Content);
                DA.SetDataTree(2, structure);
                return;
            }
            if (jres.traj == null)
            {
                // OK is true only when the res string has more than one character.
                DA.SetData(0, jres.res.Length > 1);
                DA.SetData(1, jres.reason);
                DA.SetDataTree(2, structure);
            }
            else
            {
                List<string> trajList = new List<string>();
                foreach (var traj in jres.traj)
                {
                    // Each row is joined with commas in the invariant culture, so one row of joint
                    // values becomes one string item.
                    trajList.Add(string.Join(",", traj.Select(v => v.ToString(CultureInfo.InvariantCulture))));
                }

                // Storing the final row makes the next solve start where this trajectory ended,
                // unless FromHome resets it.
                lastPose = jres.traj.Last().ToList();
                DA.SetData(0, jres.res.Length > 1);
                DA.SetData(1, jres.reason);
                DA.SetDataList(2, trajList);
            }



        }

        protected override System.Drawing.Bitmap Icon => null;

        public override System.Guid ComponentGuid => new System.Guid("0124121e-310b-4a16-a522-c6776f7ac463");
    }
}
