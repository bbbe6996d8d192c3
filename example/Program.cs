// Does Grasshopper's part for both plug-ins and no more: loads their assemblies as the host does,
// lists what they hold, then solves their components wired as on a canvas and prints each output.
// Usage: dotnet run --project example [planningUrl] [poolUrl]
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using BonsaiInstallation;
using Grasshopper.Kernel;
using Rhino.Geometry;

string planningUrl = args.Length > 0 ? args[0] : "http://localhost:5000";
string poolUrl = args.Length > 1 ? args[1] : "ws://localhost:8080";

var components = new Dictionary<string, Type>();
foreach (string file in new[] { "CuroboPathPlanner.dll", "CollaborativeGeometry.dll" })
{
  Assembly assembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, file));
  // OrderBy puts false before true, so each assembly's GH_AssemblyInfo types come first and its
  // Loaded line prints ahead of its components.
  foreach (Type type in assembly.GetExportedTypes().Where(t => !t.IsAbstract).OrderBy(t => !typeof(GH_AssemblyInfo).IsAssignableFrom(t)))
  {
    if (typeof(GH_AssemblyInfo).IsAssignableFrom(type))
    {
      var info = (GH_AssemblyInfo)Activator.CreateInstance(type);
      Console.WriteLine($"Loaded {info.Name} {info.AssemblyVersion}");
    }
    else if (typeof(GH_Component).IsAssignableFrom(type))
    {
      var component = (GH_Component)Activator.CreateInstance(type);
      // Creating each component once reads its names and registers its params. The map keeps the
      // type keyed by Name, so a later type with the same Name replaces an earlier one, and Create
      // throws for a name that was not loaded.
      components[component.Name] = type;
      Console.WriteLine($"  {component.Name} ({component.NickName}) in {component.Category} / {component.SubCategory}");
    }
  }
}

GH_Component Create(string name) => (GH_Component)Activator.CreateInstance(components[name]);

// Solves once with the inputs in param order and prints each output with its items joined. It then
// prints that solve's warnings and errors, and returns the outputs so later calls can wire them in
// as a canvas would.
List<object>[] Run(GH_Component component, params object[] inputs)
{
  List<object>[] outputs = component.Solve(inputs);
  Console.WriteLine(component.Name + ":");
  for (int i = 0; i < outputs.Length; i++)
    Console.WriteLine($"  {component.Params.Output[i].Name}: {string.Join(" | ", outputs[i])}");
  foreach (string message in component.RuntimeMessages(GH_RuntimeMessageLevel.Warning).Concat(component.RuntimeMessages(GH_RuntimeMessageLevel.Error)))
    Console.WriteLine("  ! " + message);
  return outputs;
}

// The box centre takes x as given, but the planes take x times 1000. For example, Stick(0.5, 0.1)
// gives a centre of (0.5, 0, 0.1) and planes at (500, 300, 200) and (500, -300, 200).
TimberBranch Stick(double x, double z) => new TimberBranch
{
  collision_box = new Dictionary<string, double[]> { ["center"] = new[] { x, 0, z }, ["quat"] = new[] { 1.0, 0, 0, 0 } },
  orientable_planes = new List<Plane> { new Plane(new Point3d(x * 1000, 300, 200), Vector3d.ZAxis), new Plane(new Point3d(x * 1000, -300, 200), Vector3d.ZAxis) }
};

var cuboid = Run(Create("CuboidObstaclesComponent"), "table", new[] { 0.8, 0, -0.05, 1, 0, 0, 0 }, new[] { 1.2, 1.2, 0.1 });
var sphere = Run(Create("SphereObstacleComponent"), "ball", new Point3d(500, 300, 400), 100.0);
// A null input takes that param's registered default. The obstacles list is made from the first
// item of each obstacle component's first output.
Run(Create("CuroboCall"), planningUrl, null, new[] { "0.6,0.2,0.3,0,1,0,0", "0.4,-0.4,0.3,0,1,0,0" }, new[] { cuboid[0][0], sphere[0][0] }, Stick(0.5, 0.1));

var sticks = new[] { Stick(0.5, 0.1), Stick(0.7, 0.2) };
Run(Create("CuroboCallBridge"), true, planningUrl, null, null, 10.0, sticks, sticks);

GH_Component pool = Create("GeometryPool");
// Output 2 holds the connection that is handed to SubmitGeometry; FirstOrDefault gives null when
// that output is empty.
object client = Run(pool, poolUrl, true)[2].FirstOrDefault();
Run(Create("SubmitGeometry"),
  new[] { new Sphere(Point3d.Origin, 50).ToBrep(), new Box(Plane.WorldXY, new Interval(0, 100), new Interval(0, 50), new Interval(0, 20)).ToBrep() },
  new[] { new Plane(new Point3d(100, 200, 300), Vector3d.XAxis), Plane.WorldXY },
  new[] { "alice", "bob" }, new[] { Color.FromArgb(255, 0, 0), Color.FromArgb(0, 0, 255) }, new[] { "first", "second" }, client, true);
// Polls without printing, every 100 ms for at most 50 tries, until the pool's first output holds
// both submitted items, which come back from the server only after a delay.
for (int tries = 0; pool.Solve(poolUrl, true, true)[0].Count < 2 && tries < 50; tries++) Thread.Sleep(100);
var items = Run(pool, poolUrl, true);
Run(Create("GeometryExtract"), items[0].FirstOrDefault());
// Solving with false disconnects the pool.
Run(pool, poolUrl, false);

var pose = Run(Create("PlaneToPose"), new Plane(new Point3d(1000, 2000, 3000), new Vector3d(1, 1, 0), new Vector3d(-1, 1, 1)), 0.001);
Run(Create("PlaneFromQuaternion"), pose[0][0], pose[1][0]);
