using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BonsaiInstallation;
using CollaborativeGeometry;
using CuroboPathPlanner;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Servers;
using WebSocketSharp;
using Xunit;

// Rhino3dm's Sphere.ToBrep is not safe to call from two threads at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ServiceTests
{
  static int FreePort()
  {
    var listener = new TcpListener(IPAddress.Loopback, 0);
    listener.Start();
    int port = ((IPEndPoint)listener.LocalEndpoint).Port;
    listener.Stop();
    return port;
  }

  static TimberBranch Stick(double z, params Plane[] planes) => new TimberBranch
  {
    collision_box = new Dictionary<string, double[]> { ["center"] = new[] { 0.5, 0, z }, ["quat"] = new[] { 1.0, 0, 0, 0 } },
    orientable_planes = planes.ToList()
  };

  static double FirstJoint(object pose) => double.Parse(((string)pose).Split(',')[0]);

  [Fact]
  public void CuroboCallPlansFromTheLastPoseOrFromHome()
  {
    int port = FreePort();
    using var service = new PlanningService(port);
    string url = $"http://localhost:{port}";
    var obstacles = new[]
    {
      new CuboidObstaclesComponent().Solve("table", new[] { 0.8, 0, -0.05, 1, 0, 0, 0 }, new[] { 1.2, 1.2, 0.1 })[0][0],
      new SphereObstacleComponent().Solve("ball", new Point3d(500, 300, 400), 100.0)[0][0]
    };
    var targets = new[] { "1,1,0.5,1,0,0,0", "0,1,0.5,1,0,0,0" };
    var call = new CuroboCall();

    var first = call.Solve(url, null, targets, obstacles, Stick(0.1));
    var next = call.Solve(url, null, targets, obstacles, Stick(0.1));
    // Setting the sixth input to true makes the plan start from home, 0,-1.5708,1.5708,0,1.5708,0,
    // rather than from the last pose of the previous solve.
    var home = call.Solve(url, null, targets, obstacles, Stick(0.1), true);
    var bad = call.Solve(url, null, new[] { "1,2" }, obstacles, Stick(0.1));
    var german = GeometryTests.InGerman(() => call.Solve(url, null, new[] { "0.5,1,0.5,1,0,0,0" }, obstacles, Stick(0.1), true));
    // Nothing listens on a fresh free port, so the call fails with a reason and no trajectory.
    var down = new CuroboCall().Solve($"http://localhost:{FreePort()}", null, targets, obstacles, Stick(0.1));

    Assert.Equal("True", first[0][0]);
    Assert.Contains("table", (string)first[1][0]);
    Assert.Contains("ball", (string)first[1][0]);
    Assert.Equal(3, first[2].Count);
    Assert.Equal(Math.PI / 2, FirstJoint(first[2][2]), 9);
    // Solving the same component again starts where its last plan ended.
    Assert.Equal(first[2][2], next[2][0]);
    Assert.Equal("0,-1.5708,1.5708,0,1.5708,0", home[2][0]);
    Assert.Equal("False", bad[0][0]);
    Assert.Contains("7 numbers", (string)bad[1][0]);
    Assert.Empty(bad[2]);
    Assert.Equal("0,-1.5708,1.5708,0,1.5708,0", german[2][0]);
    Assert.Equal(Math.Atan2(1, 0.5), FirstJoint(german[2][1]), 9);
    Assert.Equal("False", down[0][0]);
    Assert.NotEmpty((string)down[1][0]);
    Assert.Empty(down[2]);
  }

  [Fact]
  public void CuroboCallBridgePlansBothSticksOnlyWhenRequested()
  {
    int port = FreePort();
    var sticks = new[]
    {
      Stick(0.3, new Plane(new Point3d(0, 1000, 0), Vector3d.XAxis), new Plane(new Point3d(1000, 0, 0), Vector3d.ZAxis)),
      Stick(0.1, new Plane(new Point3d(0, 1000, 0), Vector3d.ZAxis))
    };

    // With the first input false, every output stays empty. With it true but no server started
    // yet, the call reports false.
    var idle = new CuroboCallBridge().Solve(false, $"http://localhost:{port}", null, null, 1000.0, sticks, sticks);
    var down = new CuroboCallBridge().Solve(true, $"http://localhost:{port}", null, null, 1000.0, sticks, sticks);
    List<object>[] outputs, failed, german;
    using (new PlanningService(port))
    {
      outputs = new CuroboCallBridge().Solve(true, $"http://localhost:{port}", null, null, 1000.0, sticks, sticks);
      failed = new CuroboCallBridge().Solve(true, $"http://localhost:{port}", null, null, 1000.0, new[] { sticks[0], Stick(0.1) }, sticks);
      german = GeometryTests.InGerman(() => new CuroboCallBridge().Solve(true, $"http://localhost:{port}", null, null, 1000.0, sticks, sticks));
    }

    Assert.All(idle, Assert.Empty);
    Assert.Equal(true, outputs[0][0]);
    Assert.Equal(3, outputs[2].Count);
    Assert.Equal(2, outputs[3].Count);
    Assert.Equal(Math.PI / 4, FirstJoint(outputs[2][1]), 9);
    Assert.Equal(Math.PI / 2, FirstJoint(outputs[3][1]), 9);
    Assert.Equal(2, outputs[4][0]);
    Assert.Equal(false, down[0][0]);
    Assert.NotEmpty((string)down[1][0]);
    Assert.Equal(false, failed[0][0]);
    Assert.Equal("stick_2: no target", failed[1][0]);
    Assert.Empty(failed[2]);
    Assert.Equal(outputs[2], german[2]);
  }

  /// <summary>
  /// Only the first solve passes fetch. Later solves repeat up to 50 times, 100 ms apart, until the
  /// first output holds both items.
  /// </summary>
  static List<object>[] SolveUntilPoolHolds(GeometryPoolComponent pool, string url, bool fetch)
  {
    List<object>[] outputs = pool.Solve(url, true, fetch);
    for (int tries = 0; outputs[0].Count < 2 && tries < 50; tries++)
    {
      Thread.Sleep(100);
      outputs = pool.Solve(url, true);
    }
    return outputs;
  }

  [Fact]
  public void SubmittedGeometryReachesEveryPool()
  {
    int port = FreePort();
    var server = new PoolServer(port);
    string url = $"ws://localhost:{port}";
    var breps = new[] { new Box(Plane.WorldXY, new Interval(0, 5), new Interval(0, 5), new Interval(0, 5)).ToBrep(), new Box(Plane.WorldXY, new Interval(0, 4), new Interval(0, 2), new Interval(0, 1)).ToBrep() };
    var planes = new[] { new Plane(new Point3d(1, 2, 3), Vector3d.XAxis), Plane.WorldXY };
    var colours = new[] { Color.FromArgb(255, 0, 0), Color.FromArgb(0, 0, 255) };
    var pool = new GeometryPoolComponent();
    var fetcher = new GeometryPoolComponent();
    try
    {
      var connected = pool.Solve(url, true);
      new SubmitGeometry().Solve(breps, planes, new[] { "alice", "bob" }, colours, new[] { "first", "second" }, connected[2][0], true);
      var items = SolveUntilPoolHolds(pool, url, false)[0].Cast<CollabGeom>().ToList();
      // The fetcher connects after the items were submitted, so it can see them only through its
      // fetch request.
      fetcher.Solve(url, true);
      var fetched = SolveUntilPoolHolds(fetcher, url, true)[0].Cast<CollabGeom>();

      Assert.Equal("Connected to " + url, connected[1][0]);
      Assert.IsType<WebSocket>(connected[2][0]);
      Assert.Equal(new[] { "alice", "bob" }, items.Select(i => i.creator));
      Assert.Equal(new[] { "first", "second" }, items.Select(i => i.msg));
      Assert.Equal(colours, items.Select(i => i.color));
      // Unlike the obstacle components, no 0.001 scale is applied here, so the plane origin (1, 2,
      // 3) is stored as 1, 2, 3.
      Assert.Equal(new[] { 1.0, 2, 3 }, items[0].coordinates["coordinates"]);
      Assert.Equal(new[] { 0.5, 0.5, 0.5, 0.5 }, items[0].coordinates["quaternion"]);
      Assert.Equal(breps[1].GetBoundingBox(true).Max, items[1].geometry.GetBoundingBox(true).Max);
      Assert.Equal(items.Select(i => i.guid), fetched.Select(i => i.guid));
      Assert.Equal("Disconnected", pool.Solve(url, false)[1][0]);
    }
    finally
    {
      fetcher.Solve(url, false);
      server.Dispose();
    }
  }

  [Fact]
  public void PoolComponentsReportTheErrorsTheyCheck()
  {
    var submit = new SubmitGeometry();
    // One Brep is given against two planes, and the only error reported is the length mismatch.
    submit.Solve(new[] { new Box(Plane.WorldXY, new Interval(0, 1), new Interval(0, 1), new Interval(0, 1)).ToBrep() }, new[] { Plane.WorldXY, Plane.WorldXY }, new[] { "a" }, new[] { Color.Red }, new[] { "m" }, new WebSocket("ws://localhost:1"), true);
    var status = new GeometryPoolComponent().Solve("not a url", true)[1][0];
    var unreachable = new GeometryPoolComponent();
    string deadUrl = $"ws://localhost:{FreePort()}";
    var refused = unreachable.Solve(deadUrl, true)[1][0];
    // A second solve of the same failed component still reports a connection failure.
    var again = unreachable.Solve(deadUrl, true)[1][0];
    var idle = new GeometryPoolComponent().Solve(deadUrl, false)[1][0];

    Assert.Equal(new[] { "Input lists must have the same length." }, submit.RuntimeMessages(GH_RuntimeMessageLevel.Error));
    Assert.StartsWith("Connection failed: ", (string)status);
    Assert.StartsWith("Connection failed: ", (string)refused);
    Assert.StartsWith("Connection failed: ", (string)again);
    Assert.Equal("Disconnected", idle);
  }
}
