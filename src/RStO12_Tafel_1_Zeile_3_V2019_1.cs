/*
 * Builds a proxy assembly from a template file when needed, filling in placeholders and compiling
 * it with the CodeDom C# compiler. It then loads the assembly and forwards four parameterless
 * calls to one shared proxy instance through reflection. The static constructor runs once per
 * application domain: it decides whether to regenerate the DLL, compiles it if so, and then binds
 * the method handles and the instance. All instances of this class share that static state, so
 * every call reaches the same underlying object.
 */
namespace Subassembly
{
    class RStO12_Tafel_1_Zeile_3_V2019_1
    {
        /// <summary>
        /// Single proxy object created by InitializeMethods and used as the target of every
        /// forwarded call.
        /// </summary>
        static object _subassemblyProxy = null;
        /// <summary>
        /// Handles set by InitializeMethods from the proxy type's public methods, matched by name.
        /// </summary>
        static System.Reflection.MethodInfo _DrawMethod = null;
        static System.Reflection.MethodInfo _GetLogicalNamesMethod = null;
        static System.Reflection.MethodInfo _GetInputParametersMethod = null;
        static System.Reflection.MethodInfo _GetOutputParametersMethod = null;

        static RStO12_Tafel_1_Zeile_3_V2019_1()
        {
            // The proxy DLL sits beside the executing assembly, while the template sits beside the
            // host executable, so the two may lie in different folders.
            string dllFile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "12367d8132344c038d1c0fd520de156a_Proxy.dll");
            string proxyTemplateFile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), "ProxyDllTemplate.tpl");

            // Regenerate when the DLL is missing, or when the template exists and was written
            // later than the DLL; if the template is missing but the DLL exists, the existing DLL
            // is kept.
            bool bGenerateNewProxyDll = false;
            if (!System.IO.File.Exists(dllFile))
            {
                bGenerateNewProxyDll = true;
            }
            else if(System.IO.File.Exists(proxyTemplateFile))
            {
                // since the proxy.dll exists, let's check if it's updated with the template file by comparing the last modified time.
                System.DateTime dllLastModifiedTime = System.IO.File.GetLastWriteTime(dllFile);
                System.DateTime templateFileLastModifiedTime = System.IO.File.GetLastWriteTime(proxyTemplateFile);

                // For example, a template saved after the DLL was last written makes this
                // comparison true, so the DLL is rebuilt.
                if (dllLastModifiedTime < templateFileLastModifiedTime)
                {
                    // proxy.dll is not updated.
                    bGenerateNewProxyDll = true;
                }
            }

            if (bGenerateNewProxyDll)
            {
                // let's generate a new proxy dll based on our proxy.dll template file.
                string proxySourceCode = System.IO.File.ReadAllText(proxyTemplateFile);

                // Each Replace swaps every occurrence of its placeholder, tying the generated
                // source to this class name, the file identifier and the version.
                string newProxySourceCode = proxySourceCode.Replace("%SubassemblyClassName_Proxy%", "RStO12_Tafel_1_Zeile_3_V2019_1");
                newProxySourceCode = newProxySourceCode.Replace("%XamlFileName_Proxy%", "12367d8132344c038d1c0fd520de156a");
                newProxySourceCode = newProxySourceCode.Replace("%Version_Proxy%", "13.0.613.0");

                // Only these assemblies are named as references when the generated source is
                // compiled.
                string[] assembliesReferenced = new string[] { "System.Windows.Forms.dll", "Microsoft.CSharp.dll", "System.dll" };

                // Removing the old file first means the compiler writes a fresh file at the same
                // path.
                if(System.IO.File.Exists(dllFile))
                {
                    // if there's an outdated proxy.dll, let's remove it first.
                    System.IO.File.Delete(dllFile);
                }

                CompileCodes(newProxySourceCode, assembliesReferenced, dllFile);
            }

            // Runs whether or not a new DLL was built, loading whichever file is now at dllFile.
            InitializeMethods(dllFile);
        }

        private static void InitializeMethods(string dllFile)
        {
            // Any load, lookup or construction failure is thrown on with its cause, as a compile
            // error is, so the type fails with TypeInitializationException.
            try
            {
                System.Reflection.Assembly asm = System.Reflection.Assembly.LoadFrom(dllFile);
                // Passing true makes GetType throw when the type is absent instead of returning
                // null.
                System.Type t = asm.GetType("Autodesk.SubassemblyComposer.CivilRuntime.RStO12_Tafel_1_Zeile_3_V2019_1", true);

                _DrawMethod = t.GetMethod("Draw");
                _GetLogicalNamesMethod = t.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = t.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = t.GetMethod("GetOutputParameters");

                // Needs a public parameterless constructor on the proxy type.
                _subassemblyProxy = System.Activator.CreateInstance(t);
            }
            catch(System.Exception e)
            {
                throw new System.ApplicationException("Failed to load the proxy assembly " + dllFile, e);
            }
        }

        private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
        {
            // The third argument asks for debug information, and GenerateExecutable set to false
            // produces a library at outputDLLPath.
            var parameters = new System.CodeDom.Compiler.CompilerParameters(assembliesReferenced, outputDLLPath, true);
            parameters.GenerateExecutable = false;
            using (var provider = new Microsoft.CSharp.CSharpCodeProvider())
            {
                var res = provider.CompileAssemblyFromSource(parameters, sourceCodes);
                // Only errors stop the build; warnings are not checked.
                if (res.Errors.HasErrors)
                    throw new System.ApplicationException("Failed to compile assembly from source!" + res.Errors.ToString());
            }
        }

        /// <summary>
        /// Invokes the proxy's Draw with no arguments; exceptions thrown inside the target arrive
        /// wrapped in TargetInvocationException.
        /// </summary>
        public void Draw()
        {
            _DrawMethod.Invoke(_subassemblyProxy, null);   
        }

        /// <summary>
        /// Same forwarding pattern as Draw, against the shared proxy object.
        /// </summary>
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
