namespace Example
{
    using System;
    using System.IO;
    using System.Reflection;

    // Stands in for the host: loads the subassembly beside this exe, creates it by name and makes
    // the host's four calls on that one object.
    internal static class Program
    {
        private static void Main()
        {
            string folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            Assembly subassembly = Assembly.LoadFrom(Path.Combine(folder, "Subassembly.dll"));
            Type type = subassembly.GetType("Subassembly.IND_RailRightHandMultiTrack", true);
            object instance = Activator.CreateInstance(type);
            foreach (string method in new[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" })
            {
                type.GetMethod(method).Invoke(instance, new object[] { });
            }
        }
    }
}
