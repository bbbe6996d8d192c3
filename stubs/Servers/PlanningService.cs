// Stand-in for the robot motion-planning REST service, a GPU planner driving a robot that is not
// rebuilt here. It reads the bodies that CuroboCall and CuroboCallBridge send and answers from them
// without planning: the trajectory is the start state, then for each target the start with its
// first joint turned towards that target.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servers
{
  public sealed class PlanningService : LoopbackServer
  {
    public PlanningService(int port) : base(port) { }

    protected override Task Handle(HttpListenerContext context)
    {
      string body = new StreamReader(context.Request.InputStream).ReadToEnd();
      string path = context.Request.Url.AbsolutePath;
      Console.WriteLine($"POST {path}: {body}");
      (int status, JObject answer) = path == "/generate_bridge" ? GenerateBridge(JObject.Parse(body)) : Generate(JObject.Parse(body));
      byte[] bytes = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
      context.Response.StatusCode = status;
      context.Response.ContentType = "application/json";
      context.Response.OutputStream.Write(bytes);
      context.Response.Close();
      return Task.CompletedTask;
    }

    static (int, JObject) Generate(JObject body)
    {
      string error = Plan(body["start"], body["targets"], out JArray traj);
      if (error != null) return (200, new JObject { ["res"] = "", ["reason"] = error });
      var names = (body["world_objs"] as JArray ?? new JArray()).Select(o => (string)o["name"]);
      return (200, new JObject
      {
        ["res"] = "Success",
        ["reason"] = $"{traj.Count - 1} targets; world objects: {string.Join(", ", names)}",
        ["traj"] = traj
      });
    }

    static (int, JObject) GenerateBridge(JObject body)
    {
      string error1 = Stick(body, "stick_1", out JArray traj1, out double z1);
      string error2 = Stick(body, "stick_2", out JArray traj2, out double z2);
      if ((error1 ?? error2) is string error)
        return (400, new JObject { ["reason"] = error });
      return (200, new JObject
      {
        ["stick_1"] = new JObject { ["traj"] = traj1 },
        ["stick_2"] = new JObject { ["traj"] = traj2 },
        ["reason"] = $"stick_1: {traj1.Count - 1} targets; stick_2: {traj2.Count - 1} targets",
        ["order"] = z1 > z2 ? 2 : 1
      });
    }

    static string Stick(JObject body, string name, out JArray traj, out double z)
    {
      double[] pose = Numbers(body[name]?["stick_pose"], 7);
      z = pose?[2] ?? 0;
      string error = Plan(body["start"], body[name]?["targets"], out traj) ?? (pose == null ? "stick_pose must be 7 numbers" : null);
      return error == null ? null : $"{name}: {error}";
    }

    /// <summary>
    /// Returns why no trajectory can be made, or null with the trajectory.
    /// </summary>
    static string Plan(JToken startToken, JToken targetsToken, out JArray traj)
    {
      traj = new JArray();
      double[] start = Numbers(startToken, 6);
      if (start == null) return "start must be 6 numbers";
      if (!(targetsToken is JArray targets) || targets.Count == 0) return "no target";
      foreach (JToken token in targets)
        if (Numbers(token, 7) == null) return $"target {token.ToString(Formatting.None)} must be 7 numbers";
      traj.Add(new JArray(start));
      foreach (double[] target in targets.Select(t => Numbers(t, 7)))
      {
        double[] state = (double[])start.Clone();
        state[0] = Math.Atan2(target[1], target[0]);
        traj.Add(new JArray(state));
      }
      return null;
    }

    static double[] Numbers(JToken token, int count)
    {
      if (!(token is JArray values) || values.Count != count || values.Any(v => v.Type != JTokenType.Float && v.Type != JTokenType.Integer))
        return null;
      return values.Select(v => (double)v).ToArray();
    }
  }
}
