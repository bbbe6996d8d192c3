/*
 * Carries the body of a /generate request. Newtonsoft writes each public field under its own name,
 * and writes each obstacle in world_objs by its runtime type, so a cuboid adds name, pose and dims
 * and a sphere adds name, pose and radius.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace CuroboPathPlanner
{
    internal class MotionRequest
    {
        public String robot_model;
        public List<double> start;
        public List<double[]> targets;
        public List<Obstacle> world_objs;
        public double[] stick_pose;
        public bool visualize;

        public MotionRequest() { }

        public MotionRequest(string robot_model, List<double> start, List<double[]> targets, 
            List<Obstacle> world_objs, double[] stick_pose, bool visualize)
        {
            this.robot_model = robot_model;
            this.start = start;
            this.targets = targets;
            this.world_objs = world_objs;
            this.stick_pose = stick_pose;
            this.visualize = visualize;
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
