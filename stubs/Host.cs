// Stand-in for the host CAD program: loads the subassembly and makes the host's four calls on it
// by reflection, as the host does. It draws nothing and handles no error of its own.
using System;
using System.IO;
using System.Reflection;

namespace Host
{
    internal static class Program
    {
        private static void Main()
        {
            Assembly assembly = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Subassembly.dll"));
            Type theType = assembly.GetType("Subassembly.Graben_verbaut_Bettungstyp_1_gemaess_DINEN1610_V2020", true);
            object subassembly = Activator.CreateInstance(theType);

            foreach (string method in new[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" })
                theType.GetMethod(method).Invoke(subassembly, null);
        }
    }
}
