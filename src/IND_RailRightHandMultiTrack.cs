/*
 * Builds a proxy library from a text template beside the host program the first time this class is
 * used, then loads it and forwards four calls to it through reflection. The static constructor
 * recompiles the library when it is absent or older than the template, writing a class name, an
 * identifier and a version string into the template text before compiling. InitializeMethods then
 * binds the four methods and creates one proxy instance. Every instance method shares that static
 * state and calls its target with no arguments.
 */
namespace Subassembly
{
	using System;
	using System.IO;
    using System.Reflection;
    using System.Windows.Forms;
    using System.CodeDom.Compiler;
    using Microsoft.CSharp;

    internal class IND_RailRightHandMultiTrack
    {
        /// <summary>
        /// The single proxy instance shared by every object of this class; the MethodInfo fields
        /// below are all invoked on it.
        /// </summary>
        static private object _subassemblyProxy = null;
        private static MethodInfo _DrawMethod = null;
        private static MethodInfo _GetLogicalNamesMethod = null;
        private static MethodInfo _GetInputParametersMethod = null;
        private static MethodInfo _GetOutputParametersMethod = null;
         
        static IND_RailRightHandMultiTrack()
        {
            string thisExecutingFolder = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The library is expected beside this assembly, while the template is looked up beside
            // the host executable, so the two may live in different folders.
            string _ProxyAssembly = Path.Combine(thisExecutingFolder, "a41ff76f3b13482d8b45c762cbc1e22f_Proxy.dll");
            string hostFolder = Path.GetDirectoryName(Application.ExecutablePath);
            string _ProxyTemplate = Path.Combine(hostFolder, "ProxyDllTemplate.tpl");
            bool needCompile = false;
            if (!File.Exists(_ProxyAssembly)) needCompile = true;
            else
            {
                if (File.Exists(_ProxyTemplate))
                {
                    DateTime assemblyLastModifyTime = File.GetLastWriteTime(_ProxyAssembly);
                    DateTime templateLastModifyTime = File.GetLastWriteTime(_ProxyTemplate);
                    // Example: a library last written before the template was last saved has the
                    // earlier time, so the comparison is true and the library is rebuilt.
                    if (assemblyLastModifyTime < templateLastModifyTime) needCompile = true;
                }
                else
                {
                    // When the library exists but the template is not beside the host, the library
                    // is kept as it is and its methods are bound below as on every other path.
                }
            }
            if (needCompile)
            {
                string templateCodes = File.ReadAllText(_ProxyTemplate);
                {
                    string subassemblyName = "IND_RailRightHandMultiTrack";
                    string subassemblyXamlName = "a41ff76f3b13482d8b45c762cbc1e22f";
                    string versionFull = "13.3.854.0";
                    // Replace swaps every occurrence of the placeholder, so the template may use
                    // each placeholder any number of times.
                    templateCodes = templateCodes.Replace("%SubassemblyClassName_Proxy%", subassemblyName); 
                    templateCodes = templateCodes.Replace("%XamlFileName_Proxy%", subassemblyXamlName);
                    templateCodes = templateCodes.Replace("%Version_Proxy%", versionFull);
                }
                string requiredReferenceDLL_NameArray_1 = "System.Windows.Forms.dll";
            	string requiredReferenceDLL_NameArray_2 = "Microsoft.CSharp.dll";
            	string requiredReferenceDLL_NameArray_3 = "System.dll";
            	string[] requiredReferenceDLL_NameArray = {requiredReferenceDLL_NameArray_1,requiredReferenceDLL_NameArray_2,requiredReferenceDLL_NameArray_3};
                // The old library is deleted first so the compiler writes a fresh file at the same
                // path.
                if (File.Exists(_ProxyAssembly)) File.Delete(_ProxyAssembly);
                CompileCodes(templateCodes, requiredReferenceDLL_NameArray, _ProxyAssembly);
            }
            {
                // Runs on every path, after any compile, so the methods are bound from whatever
                // library is now on disk.
                InitializeMethods(_ProxyAssembly);
            }
        }
        
        private static void InitializeMethods(string dllFile)
        {
            try
            {
            	//Load Dll File into code domain;
                Assembly loadedAssembly = Assembly.LoadFrom(dllFile);
                // Passing true makes a missing type throw, and the catch below passes it on as the
                // cause of the failed load.
                Type classType = loadedAssembly.GetType("Autodesk.SubassemblyComposer.CivilRuntime.IND_RailRightHandMultiTrack",true);
                // GetMethod by name alone throws AmbiguousMatchException when the proxy type has
                // overloads of that name; the catch wraps that like any other load failure.
                _DrawMethod = classType.GetMethod("Draw");
                _GetLogicalNamesMethod = classType.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = classType.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = classType.GetMethod("GetOutputParameters");
                _subassemblyProxy = Activator.CreateInstance(classType);

            } catch (Exception ex){ 
                throw new ApplicationException("Failed to load proxy assembly!", ex);
            }
            
        }

        private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
        {
            // The third argument asks for debug information, and the output path makes the
            // compiler write the assembly to that file.
            CompilerParameters cp = new CompilerParameters(assembliesReferenced, outputDLLPath, true);
            cp.GenerateExecutable = false;
            using (CSharpCodeProvider codeProvider = new CSharpCodeProvider())
            {
                CompilerResults cr = codeProvider.CompileAssemblyFromSource(cp, new string[] { sourceCodes });
                // Only errors stop the build; HasErrors is false when the compiler reports
                // warnings alone.
                if (cr.Errors.HasErrors)
                {
                    throw new ApplicationException("Failed to compile assembly from source!" + cr.Errors.ToString());
                }
            }
        }
        	
		public void Draw()
        {
            // The empty argument array suits only a parameterless target, any returned value is
            // discarded, and an exception thrown inside the target arrives wrapped in
            // TargetInvocationException.
            _DrawMethod.Invoke(_subassemblyProxy, new object[]{});
        }
		public void GetLogicalNames()
        {
            _GetLogicalNamesMethod.Invoke(_subassemblyProxy, new object[]{});
        }
		public void GetOutputParameters()
        {
            _GetOutputParametersMethod.Invoke(_subassemblyProxy, new object[]{});
        }
		public void GetInputParameters()
        {
            _GetInputParametersMethod.Invoke(_subassemblyProxy, new object[]{});
        }
    }
}
