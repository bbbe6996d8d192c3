// Stand-in for the stick class of another Grasshopper plug-in, which hands sticks into the Curobo
// components on the canvas: only the two members that they read.
using System.Collections.Generic;
using Rhino.Geometry;

namespace BonsaiInstallation
{
  public class TimberBranch
  {
    /// <summary>
    /// "center" holds 3 values and "quat" 4.
    /// </summary>
    public Dictionary<string, double[]> collision_box { get; set; }
    public List<Plane> orientable_planes { get; set; }
  }
}
