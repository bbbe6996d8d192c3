// Stand-in for the Grasshopper host (Grasshopper inside Rhino), a CAD host that is not rebuilt here.
// It holds only the members that the plug-ins call, and the host's part of running a component:
// registering its params when it is created, and solving it once for a set of input values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;

namespace Grasshopper.Kernel
{
  public enum GH_ParamAccess { item, list }

  /// <summary>
  /// Only Warning and Error exist here, while Grasshopper's enum also has Blank and Remark.
  /// </summary>
  public enum GH_RuntimeMessageLevel { Warning, Error }

  public interface IGH_DataAccess
  {
    bool GetData<T>(int index, ref T destination);
    bool GetDataList<T>(int index, List<T> list);
    bool SetData(int index, object data);
    bool SetDataList(int index, IEnumerable data);
    bool SetDataTree(int index, object tree);
  }

  public abstract class GH_AssemblyInfo
  {
    public abstract string Name { get; }
    public abstract Bitmap Icon { get; }
    public abstract string Description { get; }
    public abstract Guid Id { get; }
    public abstract string AuthorName { get; }
    public abstract string AuthorContact { get; }
    public abstract string AssemblyVersion { get; }
  }

  public abstract class GH_Component
  {
    readonly List<(GH_RuntimeMessageLevel Level, string Text)> messages = new List<(GH_RuntimeMessageLevel, string)>();

    protected GH_Component(string name, string nickname, string description, string category, string subCategory)
    {
      Name = name;
      NickName = nickname;
      Description = description;
      Category = category;
      SubCategory = subCategory;
      Params = (new List<GH_Param>(), new List<GH_Param>());
      RegisterInputParams(new GH_InputParamManager(Params.Input));
      RegisterOutputParams(new GH_OutputParamManager(Params.Output));
    }

    public string Name { get; }
    public string NickName { get; }
    public string Description { get; }
    public string Category { get; }
    public string SubCategory { get; }
    public (List<GH_Param> Input, List<GH_Param> Output) Params { get; }
    public abstract Guid ComponentGuid { get; }
    protected virtual Bitmap Icon => null;

    protected abstract void RegisterInputParams(GH_InputParamManager pManager);
    protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
    protected abstract void SolveInstance(IGH_DataAccess DA);

    public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text) => messages.Add((level, text));

    public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level) =>
      messages.Where(m => m.Level == level).Select(m => m.Text).ToList();

    /// <summary>
    /// One solve as the host runs it: inputs holds a value for each input param (null for
    /// nothing, one item, or a list for a list-access param); empty inputs take their registered
    /// default, and an input still empty skips the solve with a warning. Returns each output's
    /// values.
    /// </summary>
    public List<object>[] Solve(params object[] inputs)
    {
      messages.Clear();
      var access = new DataAccess(Params.Input.Count, Params.Output);
      for (int i = 0; i < Params.Input.Count; i++)
      {
        GH_Param param = Params.Input[i];
        access.Inputs[i] = Items(param, i < inputs.Length ? inputs[i] : null);
        if (access.Inputs[i].Count == 0) access.Inputs[i] = Items(param, param.Default);
        if (access.Inputs[i].Count == 0)
          AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input parameter {param.NickName} failed to collect data");
      }
      // Any empty input skips the solve here, because this stub has no optional params;
      // Grasshopper skips the solve only for empty inputs that are not marked optional.
      if (messages.Count > 0) return access.Outputs;
      try
      {
        SolveInstance(access);
      }
      catch (Exception ex)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Solution exception:" + ex.Message);
      }
      return access.Outputs;
    }

    static List<object> Items(GH_Param param, object value)
    {
      if (value == null) return new List<object>();
      if (param.Access == GH_ParamAccess.list && value is IEnumerable list && !(value is string))
        return list.Cast<object>().ToList();
      return new List<object> { value };
    }

    public abstract class GH_ParamManager
    {
      readonly List<GH_Param> parameters;

      protected GH_ParamManager(List<GH_Param> parameters) { this.parameters = parameters; }

      protected int Add(string name, string nickname, string description, GH_ParamAccess access, Type type, object defaultValue = null)
      {
        parameters.Add(new GH_Param(name, nickname, description, access, type, defaultValue));
        return parameters.Count - 1;
      }

      public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, string defaultValue = null) =>
        Add(name, nickname, description, access, typeof(string), defaultValue);

      public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double? defaultValue = null) =>
        Add(name, nickname, description, access, typeof(double), defaultValue);

      public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool? defaultValue = null) =>
        Add(name, nickname, description, access, typeof(bool), defaultValue);

      public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) =>
        Add(name, nickname, description, access, typeof(object));

      public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access) =>
        Add(name, nickname, description, access, typeof(Rhino.Geometry.Plane));

      public int AddBrepParameter(string name, string nickname, string description, GH_ParamAccess access) =>
        Add(name, nickname, description, access, typeof(Rhino.Geometry.Brep));
    }

    public class GH_InputParamManager : GH_ParamManager
    {
      internal GH_InputParamManager(List<GH_Param> parameters) : base(parameters) { }

      public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, IEnumerable<string> defaultValues) =>
        Add(name, nickname, description, access, typeof(string), defaultValues);

      public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) =>
        Add(name, nickname, description, access, typeof(Rhino.Geometry.Point3d));

      public int AddColourParameter(string name, string nickname, string description, GH_ParamAccess access) =>
        Add(name, nickname, description, access, typeof(Color));
    }

    public class GH_OutputParamManager : GH_ParamManager
    {
      internal GH_OutputParamManager(List<GH_Param> parameters) : base(parameters) { }

      public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) =>
        Add(name, nickname, description, access, typeof(int));
    }
  }
}

namespace Grasshopper.Kernel.Parameters
{
  /// <summary>
  /// A registered param: what the canvas shows, the type its values take, and its default.
  /// </summary>
  public record GH_Param(string Name, string NickName, string Description, GH_ParamAccess Access, Type Type, object Default);
}

namespace Grasshopper.Kernel.Types
{
  /// <summary>
  /// Empty here, unlike Grasshopper's IGH_Goo, which declares members for the type name, validity
  /// and casting.
  /// </summary>
  public interface IGH_Goo { }
}

namespace Grasshopper.Kernel.Data
{
  /// <summary>
  /// An empty data tree; setting it on an output clears that output.
  /// </summary>
  public class GH_Structure<T> where T : Types.IGH_Goo { }
}

namespace Grasshopper
{
  /// <summary>
  /// The host's data access for one solve; values not already of the asked type are converted
  /// as plain values are (a number to text and back).
  /// </summary>
  public sealed class DataAccess : IGH_DataAccess
  {
    readonly List<GH_Param> outputs;

    internal DataAccess(int inputCount, List<GH_Param> outputs)
    {
      this.outputs = outputs;
      Inputs = new List<object>[inputCount];
      Outputs = outputs.Select(o => new List<object>()).ToArray();
    }

    internal List<object>[] Inputs { get; }
    internal List<object>[] Outputs { get; }

    public bool GetData<T>(int index, ref T destination)
    {
      if (Inputs[index].Count == 0 || !TryConvert(Inputs[index][0], typeof(T), out object value)) return false;
      destination = (T)value;
      return true;
    }

    public bool GetDataList<T>(int index, List<T> list)
    {
      foreach (object item in Inputs[index])
        if (TryConvert(item, typeof(T), out object value)) list.Add((T)value);
      return Inputs[index].Count > 0;
    }

    public bool SetData(int index, object data) => SetDataList(index, new[] { data });

    public bool SetDataList(int index, IEnumerable data)
    {
      Outputs[index] = data.Cast<object>().Select(o => TryConvert(o, outputs[index].Type, out object value) ? value : o).ToList();
      return true;
    }

    public bool SetDataTree(int index, object tree)
    {
      // The tree argument is ignored and the output is left empty, unlike Grasshopper, which
      // outputs the tree's items.
      Outputs[index] = new List<object>();
      return true;
    }

    static bool TryConvert(object value, Type type, out object result)
    {
      result = value;
      if (value == null) return false;
      if (type.IsInstanceOfType(value)) return true;
      try
      {
        result = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        return true;
      }
      catch (Exception ex) when (ex is InvalidCastException || ex is FormatException || ex is OverflowException)
      {
        return false;
      }
    }
  }
}
