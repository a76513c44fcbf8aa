// Stand-in for the host CAD program's code template: the real one runs the subassembly's XAML
// inside the host; this one only writes one line a call.
using System;

namespace Autodesk.SubassemblyComposer.CivilRuntime
{
    public class %SubassemblyClassName_Proxy%
    {
        private const string Source = "%SubassemblyClassName_Proxy% from %XamlFileName_Proxy%.xaml, version %Version_Proxy%";

        public void Draw() { Console.WriteLine("Draw: " + Source); }

        public void GetLogicalNames() { Console.WriteLine("GetLogicalNames: " + Source); }

        public void GetInputParameters() { Console.WriteLine("GetInputParameters: " + Source); }

        public void GetOutputParameters() { Console.WriteLine("GetOutputParameters: " + Source); }
    }
}
