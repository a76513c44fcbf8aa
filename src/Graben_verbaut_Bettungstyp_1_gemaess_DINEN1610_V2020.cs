using System;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.CSharp;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.IO;

namespace Subassembly
{
    /// <summary>
    /// Summary Information of Graben_verbaut_Bettungstyp_1_gemaess_DINEN1610_V2020
    ///
    /// GUID: dc830643-f881-460f-b1af-07727b4edb23
    /// Subassembly File Version: 13.2.1758.0
    /// </summary>
    internal class Graben_verbaut_Bettungstyp_1_gemaess_DINEN1610_V2020
    {
        private static object _subassemblyProxy;
        private static MethodInfo _DrawMethod;
        private static MethodInfo _GetLogicalNamesMethod;
        private static MethodInfo _GetInputParametersMethod;
        private static MethodInfo _GetOutputParametersMethod;
        
        static Graben_verbaut_Bettungstyp_1_gemaess_DINEN1610_V2020()
        {
            _subassemblyProxy = null;
            _DrawMethod = null;
            _GetLogicalNamesMethod = null;
            _GetInputParametersMethod = null;
            _GetOutputParametersMethod = null;
            
            string executingAssemblyDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string proxyDllPath = Path.Combine(executingAssemblyDir, "dc830643f881460fb1af07727b4edb23_Proxy.dll");

            // The template is looked up next to the host executable, while the library is written
            // next to this assembly; the two folders can differ.
            string codeTemplateFolder = Path.GetDirectoryName(Application.ExecutablePath);
            string codeTemplatePath = Path.Combine(codeTemplateFolder, @"ProxyDllTemplate.tpl");            

            bool needBuildProxyDll = false; 
            // 1) if target dll doesn't exist
            if (!File.Exists(proxyDllPath))
            {
                needBuildProxyDll = true;
            }
            // 2) if code template file exist, and code template is updated
            else if (File.Exists(codeTemplatePath))
            {
                DateTime proxyDllFileModifiedTime = File.GetLastWriteTime(proxyDllPath);
                DateTime codeTemplateModifiedTime = File.GetLastWriteTime(codeTemplatePath);
                // Rebuilds only when the template is strictly newer; an equal timestamp keeps the
                // existing library.
                if (proxyDllFileModifiedTime < codeTemplateModifiedTime)
                    needBuildProxyDll = true; // code template is newer than target dll
            }
            // 3) otherwise, skip compilation, dll is newest one
                
            // Build proxy dll
            if (needBuildProxyDll)
            {
                // Reached when the library is missing, whether or not the template exists; a
                // missing template makes ReadAllText throw FileNotFoundException, which escapes
                // the static constructor as TypeInitializationException and leaves this type
                // unusable for the process.
                string proxyCodes = File.ReadAllText(codeTemplatePath);
                proxyCodes = proxyCodes.Replace("%SubassemblyClassName_Proxy%", "Graben_verbaut_Bettungstyp_1_gemaess_DINEN1610_V2020");
                proxyCodes = proxyCodes.Replace("%XamlFileName_Proxy%", "dc830643f881460fb1af07727b4edb23");
                proxyCodes = proxyCodes.Replace("%Version_Proxy%", "13.2.1758.0");

                string[] referencedAssemblies = { "System.Windows.Forms.dll", "Microsoft.CSharp.dll", "System.dll" };
                // Deletes the old library before compiling, so a failed compile leaves no library
                // behind and the next load starts a fresh build. A library that another host process
                // has loaded is locked and can't be deleted: it is kept, and a later process rebuilds it.
                try
                {
                    if (File.Exists(proxyDllPath))
                        File.Delete(proxyDllPath);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    needBuildProxyDll = false;
                }
                if (needBuildProxyDll)
                    CompileCodes(proxyCodes, referencedAssemblies, proxyDllPath);
            }
            
            // Runs even when the build is skipped or fails to produce a file; if loading fails,
            // the error escapes the static constructor with its cause.
            InitializeMethods(proxyDllPath);
        }
        
        private static void InitializeMethods(string dllFile)
        {
            try
            {
                // LoadFrom locks the file for the life of the process, so a rebuild can only
                // happen in a later process.
                Assembly assembly = Assembly.LoadFrom(dllFile);
                Type theType = assembly.GetType("Autodesk.SubassemblyComposer.CivilRuntime.Graben_verbaut_Bettungstyp_1_gemaess_DINEN1610_V2020", true);
                
                _DrawMethod = theType.GetMethod("Draw");
                _GetLogicalNamesMethod = theType.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = theType.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = theType.GetMethod("GetOutputParameters");
                
                _subassemblyProxy = Activator.CreateInstance(theType);
                
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Failed to load the proxy library " + dllFile, ex);
            }
        }
        
        private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
        {
            //Build compiling parameters
            CompilerParameters objCompilerParameters = new CompilerParameters(assembliesReferenced, outputDLLPath, true);
            // Builds a library to disk rather than in memory so later processes can reuse it
            // without compiling.
            objCompilerParameters.GenerateExecutable = false;
            
            using (CSharpCodeProvider objCSharpCodeProvider = new CSharpCodeProvider())
            {   
                //Compile sources
                CompilerResults cr = objCSharpCodeProvider.CompileAssemblyFromSource(objCompilerParameters, sourceCodes);
                
                //Return compiling errors if have
                if (cr.Errors.HasErrors)
                {
                    string message = "Failed to compile assembly from source!";
                    foreach (CompilerError error in cr.Errors)
                        message += Environment.NewLine + error.ToString();
                    throw new ApplicationException(message);
                }
            }
        }

        /// <summary>
        /// Each forwarder needs the static constructor to have loaded the library, and it discards
        /// any return value.
        /// </summary>
        public void Draw()
        {
            _DrawMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetLogicalNames()
        {
            _GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetOutputParameters()
        {
            _GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetInputParameters()
        {
            _GetInputParametersMethod.Invoke(_subassemblyProxy, null);
        }
    }
}
