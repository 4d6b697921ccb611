// Stand-in for the host's proxy template, which lies beside the host's executable. The subassembly
// fills in the three placeholders and compiles this source into its proxy library.
namespace Autodesk.SubassemblyComposer.CivilRuntime
{
    using System;

    public class %SubassemblyClassName_Proxy%
    {
        public void Draw()
        {
            Say("Draw");
        }

        public void GetLogicalNames()
        {
            Say("GetLogicalNames");
        }

        public void GetInputParameters()
        {
            Say("GetInputParameters");
        }

        public void GetOutputParameters()
        {
            Say("GetOutputParameters");
        }

        private void Say(string method)
        {
            Console.WriteLine(method + ": %SubassemblyClassName_Proxy% %XamlFileName_Proxy% %Version_Proxy%");
        }
    }
}
