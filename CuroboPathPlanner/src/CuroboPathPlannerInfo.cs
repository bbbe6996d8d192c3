/*
 * Describes the plugin to Grasshopper: its name, a fixed identifier, and empty description and
 * author fields. The version shown is read from the loaded assembly at runtime.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;

namespace CuroboPathPlanner
{
    public class CuroboPathPlannerInfo : GH_AssemblyInfo
    {
        public override string Name => "CuroboPathPlanner";
        public override Bitmap Icon => null;
        public override string Description => "";
        public override Guid Id => new Guid("08a683d1-9ff1-4f5a-aa8f-7da904ecefca");
        public override string AuthorName => "";
        public override string AuthorContact => "";
        public override string AssemblyVersion => GetType().Assembly.GetName().Version.ToString();
    }
}
