/*
 * Registers the plugin's assembly metadata with Grasshopper: a display name, a fixed identifying
 * Guid and a version read at runtime from the built assembly. Icon, description and author fields
 * are left empty.
 */
using Grasshopper;
using Grasshopper.Kernel;
using System;
using System.Drawing;
using System.Reflection;

namespace CollaborativeGeometry
{
  public class CollaborativeGeometryInfo : GH_AssemblyInfo
  {
    public override string Name => "Collaborative Geometry";

    public override Bitmap Icon => null;

    public override string Description => "";

    public override Guid Id => new Guid("b139f7a9-9017-452e-bb54-53eb073a2308");

    public override string AuthorName => "";

    public override string AuthorContact => "";

    public override string AssemblyVersion => GetType().Assembly.GetName().Version.ToString();
  }
}
