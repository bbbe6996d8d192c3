// Stand-in for Rhino's application object, part of the Rhino host that is not rebuilt here.
using System;

namespace Rhino
{
  public static class RhinoApp
  {
    public static void WriteLine(string message) => Console.WriteLine(message);
  }
}
