/*
 * Asks a bridge-generation REST service for trajectories that handle two sticks, and returns both
 * pose lists and the order it reports. When Request is true, SolveInstance parses the home pose
 * and lets CreateJson build the body from the first two entries of the stick lists. It then posts
 * the body to /generate_bridge and splits the stick_1 and stick_2 trajectories into comma-joined
 * strings. CreateJson offsets each orientable plane along its normal and converts it with
 * PlaneToPose into a scaled position plus quaternion, while StickPose adds each stick's
 * collision-box pose.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using BonsaiInstallation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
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
    public class CuroboCallBridge : GH_Component
    {
        public List<double> lastPose = new List<double>() { 0, -1.5708, 1.5708, 0, 1.5708, 0 };

        public CuroboCallBridge()
          : base("CuroboCallBridge", "CuroboCallBridge",
            "Description",
            "Curobo", "REST")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Request", "Req", "Whether to send the request", GH_ParamAccess.item, false);
            pManager.AddTextParameter("URL", "URL", "The URL of the Curobo Bridge Generation API", GH_ParamAccess.item, "http://localhost:5000");
            pManager.AddTextParameter("Home Position", "HP", "6-axis values", GH_ParamAccess.item, "0.0, -1.5708, 1.5708, 0.0, 1.5708, 0.0");
            pManager.AddBooleanParameter("Visualize", "Viz", "Whether to visualize the result", GH_ParamAccess.item, false);
            pManager.AddNumberParameter("Tool Offset", "off", "The tool offset in millimeters", GH_ParamAccess.item, 0.0);
            pManager.AddGenericParameter("PreviewSticks", "pvSticks", "", GH_ParamAccess.list);
            pManager.AddGenericParameter("ParentSticks", "prSticks", "The timber branches to be used", GH_ParamAccess.list);
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddBooleanParameter("Success", "Suc", "Whether the request was successful", GH_ParamAccess.item);
            pManager.AddTextParameter("Response", "Res", "The response from the Curobo Bridge Generation API", GH_ParamAccess.item);
            pManager.AddTextParameter("Poses_1", "P1", "The poses for stick 1", GH_ParamAccess.list);
            pManager.AddTextParameter("Poses_2", "P2", "The poses for stick 2", GH_ParamAccess.list);
            pManager.AddIntegerParameter("order", "Odr", "order of assembly", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool request = false;
            string url = "";
            string HP = "";
            bool visualize = false;
            double toolOffset = 0;

            List<TimberBranch> branches = new List<TimberBranch>();
            List<TimberBranch> parents = new List<TimberBranch>();
            
            DA.GetData(0, ref request);
            DA.GetData(1, ref url);
            DA.GetData(2, ref HP);
            DA.GetData(3, ref visualize);
            DA.GetData(4, ref toolOffset);
            DA.GetDataList(5, branches);
            DA.GetDataList(6, parents);
            // Nothing is sent unless Request is true, so that input controls when the service is
            // called; otherwise the outputs stay unset.
            if (!request) return;

            // The query is lazy: the home string is only parsed when CreateJson's JArray
            // enumerates it, so a malformed entry throws there.
            var doubles = from x in HP.Split(',')
                         select Convert.ToDouble(x, CultureInfo.InvariantCulture);

            string bridge_json = (CreateJson(doubles, visualize, toolOffset, branches, branches)).ToString();
            // TimeSpan(1, 1, 1) allows just over one hour before the call times out.
            var options = new RestClientOptions(url)
            {
                Timeout = new TimeSpan(1, 1, 1)
            };
            using var client = new RestClient(options);
            var request2 = new RestRequest("/generate_bridge", Method.Post);
            request2.AddHeader("Content-Type", "application/json");

            request2.AddStringBody(bridge_json, DataFormat.Json);
            
            var response = client.Execute(request2);

            string content = response.Content;
            // A failed request or a body that is no JSON object is reported as a failure.
            JObject res;
            // A null body is parsed as an empty string, which JObject.Parse rejects, so an
            // unreachable service also takes the failure branch.
            try { res = JObject.Parse(content ?? ""); }
            catch (JsonReaderException)
            {
                DA.SetData(0, false);
                DA.SetData(1, response.ErrorMessage ?? content);
                return;
            }

            // A stick without a traj array gives no poses.
            JArray traj1 = res["stick_1"]?["traj"] as JArray ?? new JArray();
            JArray traj2 = res["stick_2"]?["traj"] as JArray ?? new JArray();

            // Each inner element must be an array of numbers; e.g. [0.1, -1.5708] becomes
            // "0.1,-1.5708".
            List<string> cell_values1 = traj1.Select(inner => string.Join(",", ((JArray)inner).Select(v => ((double)v).ToString(CultureInfo.InvariantCulture)))).ToList();
            List<string> cell_values2 = traj2.Select(inner => string.Join(",", ((JArray)inner).Select(v => ((double)v).ToString(CultureInfo.InvariantCulture)))).ToList();

            // Success reflects the HTTP outcome, not the reason text returned in the body.
            DA.SetData(0, response.IsSuccessful);
            DA.SetData(1, res["reason"]);
            DA.SetDataList(2, cell_values1);
            DA.SetDataList(3, cell_values2);
            DA.SetData(4, res["order"]);
        }

        protected override System.Drawing.Bitmap Icon => null;

        public override System.Guid ComponentGuid => new System.Guid("0D87B899-1AA9-4264-9C17-5E971EC317CF");

        /// <summary>
        /// Scales the origin, then zeroes it on the local copy (Plane is a struct) so the
        /// quaternion is only the rotation from world XY to the plane's axes. With scale 0.001 an
        /// origin (100, 0, 20) yields [0.1, 0, 0.02, A, B, C, D], where A is the quaternion's
        /// scalar part.
        /// </summary>
        private double[] PlaneToPose(Rhino.Geometry.Plane pl, double scale)
        {
            Point3d original = pl.Origin * scale;
            pl.Origin = Point3d.Origin;
            Quaternion quat = Quaternion.Rotation(Plane.WorldXY, pl);
            double[] posevec = {original.X,original.Y,original.Z,
            quat.A,quat.B,quat.C,quat.D};
            return posevec;
        }
        /// <summary>
        /// Needs at least two entries in both lists, since indices 0 and 1 are read from each. The
        /// items of HP are added to start as separate array elements, and each target pose array
        /// likewise becomes one flat inner array. The queries are deferred, so the offset and
        /// conversion run while the targets are added.
        /// </summary>
        public JObject CreateJson(System.Collections.IEnumerable HP, bool visualize, double toolOffset,
            List<TimberBranch> branches,List<TimberBranch> parents)
        {
            IEnumerable<Plane> collisions1 = from o in branches[0].orientable_planes
                                             select new Plane(o) {
                                                 // Moves the origin toolOffset model units along the
                                                 // plane normal, e.g. origin (100, 0, 0), normal (0,
                                                 // 0, 1) and offset 20 give (100, 0, 20); the
                                                 // orientation is unchanged.
                                                 Origin = o.Origin + o.Normal*toolOffset
                                             };
            IEnumerable<Plane> collisions2 = from o in branches[1].orientable_planes
                                             select new Plane(o)
                                             {
                                                 Origin = o.Origin + o.Normal * toolOffset
                                             };
            IEnumerable<double[]> poses1 = from o in collisions1
                                          select PlaneToPose(o,0.001);
            IEnumerable<double[]> poses2 = from o in collisions2
                                          select PlaneToPose(o,0.001);

            JObject jo = new JObject
            {
                ["start"] = new JArray { HP },
                ["visualize"] = visualize
            };

            JObject stick1 = new JObject();
            JArray targets1 = new JArray();
            foreach (var o in poses1)
            {
                targets1.Add(new JArray { o });
            }
            stick1["targets"] = targets1;
            stick1["stick_pose"] =new JArray{ StickPose(parents[0]) };

            JObject stick2 = new JObject();
            JArray targets2 = new JArray();
            foreach (var o in poses2)
            {
                targets2.Add(new JArray { o });
            }
            stick2["targets"] = targets2;
            stick2["stick_pose"] = new JArray { StickPose(parents[1]) };

            jo["stick_1"] = stick1;
            jo["stick_2"] = stick2;

            return jo;
        }

        /// <summary>
        /// Uses the same layout as the call component: box center at indices 0-2, quaternion at
        /// 3-6.
        /// </summary>
        private double[] StickPose(TimberBranch stick)
        {
            double[] center = stick.collision_box["center"];
            double[] quat = stick.collision_box["quat"];

            // Combine into pose array
            double[] pose = new double[7];
            for (int i = 0; i < pose.Length; i++)
            {
                pose[i] = i < 3 ? center[i] : quat[i - 3];
            }
            return pose;
        }

    }
}
