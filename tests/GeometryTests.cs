/*
 * Checks the components that compute on their own, with no service: the cuboid and sphere obstacle
 * JSON, the round trip from a plane to a pose and back, and reading properties from a CollabGeom.
 * Each test builds a component, solves it with inputs in param order and reads
 * outputs[param][item]. InGerman runs a solve under de-DE, and the tests compare its text with the
 * invariant form. The components must therefore write and read numbers with a dot whatever the
 * locale.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using CollaborativeGeometry;
using CuroboPathPlanner;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rhino.Geometry;
using Xunit;

public class GeometryTests
{
  /// <summary>
  /// Solves as Rhino does under a locale that writes a comma as the decimal separator.
  /// </summary>
  internal static List<object>[] InGerman(Func<List<object>[]> solve)
  {
    // CurrentCulture belongs to the thread, so the finally block restores it even when the solve
    // throws, which keeps later tests on that thread in their own locale.
    CultureInfo culture = CultureInfo.CurrentCulture;
    CultureInfo.CurrentCulture = new CultureInfo("de-DE");
    try { return solve(); }
    finally { CultureInfo.CurrentCulture = culture; }
  }

  [Fact]
  public void CuboidObstacleCarriesNamePoseAndDims()
  {
    var outputs = new CuboidObstaclesComponent().Solve("table", new[] { 0.8, 0, -0.05, 1, 0, 0, 0 }, new[] { 1.2, 1.2, 0.1 });

    var json = JObject.Parse(JsonConvert.SerializeObject(outputs[0][0]));
    Assert.Equal("table", (string)json["name"]);
    Assert.Equal(new[] { 0.8, 0, -0.05, 1, 0, 0, 0 }, json["pose"].ToObject<double[]>());
    Assert.Equal(new[] { 1.2, 1.2, 0.1 }, json["dims"].ToObject<double[]>());
  }

  [Fact]
  public void SphereObstacleScalesPoseAndRadiusButNotItsBrep()
  {
    var outputs = new SphereObstacleComponent().Solve("ball", new Point3d(1000, 2000, 3000), 50.0);

    var json = JObject.Parse((string)outputs[2][0]);
    Assert.Contains("\n", (string)outputs[2][0]);
    // Pose and radius are scaled by 0.001, so centre (1000, 2000, 3000) becomes 1, 2, 3 and radius
    // 50 becomes 0.05. The Brep keeps the input units, and its box starts at 950, 1950, 2950.
    Assert.Equal(new[] { 1, 2, 3, 1.0, 0, 0, 0 }, json["pose"].ToObject<double[]>());
    Assert.Equal(0.05, (double)json["radius"], 9);
    Assert.Equal(json, JObject.Parse(JsonConvert.SerializeObject(outputs[0][0])));
    BoundingBox box = ((Brep)outputs[1][0]).GetBoundingBox(true);
    Assert.True(box.Min.EpsilonEquals(new Point3d(950, 1950, 2950), 1e-9));
  }

  [Fact]
  public void PlaneToPoseAndBack()
  {
    var plane = new Plane(new Point3d(1000, 2000, 3000), new Vector3d(1, 1, 0), new Vector3d(-1, 1, 1));

    var pose = new PlaneToPose().Solve(plane, 0.001);
    var back = (Plane)new PlaneFromQuaternion().Solve(pose[0][0], pose[1][0])[0][0];
    var german = InGerman(() => new PlaneToPose().Solve(new Plane(new Point3d(1500, 2000, 3000), Vector3d.XAxis), 0.001));
    var germanBack = InGerman(() => new PlaneFromQuaternion().Solve(german[0][0], german[1][0]));

    Assert.Equal("1,2,3", pose[0][0]);
    Assert.Equal(7, ((string)pose[2][0]).Split(',').Length);
    Assert.Equal(pose[0][0] + "," + pose[1][0], pose[2][0]);
    Assert.True(back.XAxis.EpsilonEquals(plane.XAxis, 1e-9) && back.YAxis.EpsilonEquals(plane.YAxis, 1e-9));
    Assert.Equal(new Point3d(1, 2, 3), back.Origin);
    // A plane whose normal is the X axis gives the quaternion 0.5, 0.5, 0.5, 0.5. Under de-DE the
    // origin 1.5 is still written with a dot, and commas only separate the values.
    Assert.Equal("1.5,2,3,0.5,0.5,0.5,0.5", german[2][0]);
    Assert.Equal(new Point3d(1.5, 2, 3), ((Plane)germanBack[0][0]).Origin);
  }

  [Fact]
  public void GeometryExtractGivesChosenPropertiesOrAllTwelve()
  {
    Brep brep = new Box(Plane.WorldXY, new Interval(0, 1), new Interval(0, 2), new Interval(0, 3)).ToBrep();
    var geom = new CollabGeom(brep, new Plane(new Point3d(1, 2, 3), Vector3d.XAxis), "alice", Color.FromArgb(255, 0, 0), "hello");
    var extract = new GeometryExtract();

    var chosen = extract.Solve(geom, new[] { "Creator", "Coordinates", "Quaternion", "Color", "Message" });
    var all = extract.Solve(geom);
    var german = InGerman(() => extract.Solve(geom, new[] { "Quaternion" }));

    // The geometry output is the same Brep instance that was passed in, not a copy.
    Assert.Same(brep, chosen[0][0]);
    Assert.Equal(new object[] { "alice", "1,2,3", "0.5,0.5,0.5,0.5", Color.FromArgb(255, 0, 0), "hello" }, chosen[1]);
    // With no property list given, the output holds all twelve properties, and the first of them
    // is Brep.
    Assert.Equal(12, all[1].Count);
    Assert.Equal("Brep", all[1][0]);
    Assert.Equal("0.5,0.5,0.5,0.5", german[1][0]);
  }
}
