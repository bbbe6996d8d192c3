/*
 * Holds a planner reply that Newtonsoft deserializes from the keys traj, res and reason; any key
 * missing from the JSON leaves its property null. FromJson and ToJson convert in either direction
 * with default settings.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace CuroboPathPlanner
{
    internal class JResponse
    {
        public List<double[]> traj { get; set; }
        public string res { get; set; }
        public string reason { get; set; }

        public JResponse() { }

        public JResponse(List<double[]> traj, string res, string reason)
        {
            this.traj = traj;
            this.res = res;
            this.reason = reason;
        }

        public override string ToString()
        {
            return $"Trajectory: {traj}, Result: {res}, Reason: {reason}";
        }

        public static JResponse FromJson(string json)
        {
            return JsonConvert.DeserializeObject<JResponse>(json);
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
