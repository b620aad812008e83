/*
 * Runs the subassembly end to end by starting the example host as a separate mono process, then
 * checking its combined output and the proxy DLL written beside it. The constructor builds a fresh
 * temp folder, Run starts the host there and checks its exit status, and Dispose deletes the
 * folder. The tests cover the first build, a rebuild only for a newer template, running without
 * the template, and a template that does not compile.
 */
namespace Subassembly.Tests
{
    // The static constructor runs once a process, so each case runs the example host with mono
    // in a fresh folder holding the host, the subassembly DLL and the template.
    public class ProxyTests : System.IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own random folder.
        /// </summary>
        readonly string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());

        public ProxyTests()
        {
            System.IO.Directory.CreateDirectory(dir);
            foreach (string file in new string[] { "ExampleHost.exe", "RStO12_Tafel_1_Zeile_3_V2019_1.dll", "ProxyDllTemplate.tpl" })
            {
                System.IO.File.Copy(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, file), System.IO.Path.Combine(dir, file));
            }
        }

        public void Dispose()
        {
            System.IO.Directory.Delete(dir, true);
        }

        string Proxy => System.IO.Path.Combine(dir, "12367d8132344c038d1c0fd520de156a_Proxy.dll");

        string Template => System.IO.Path.Combine(dir, "ProxyDllTemplate.tpl");

        string Run(bool succeeds)
        {
            var info = new System.Diagnostics.ProcessStartInfo("mono", "ExampleHost.exe") { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (var process = System.Diagnostics.Process.Start(info))
            {
                // Stderr is read asynchronously while stdout is read to the end, so a full stderr
                // pipe cannot block the host.
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd() + error.Result;
                process.WaitForExit();
                // The host output is the failure message, so a failed run shows what the host
                // printed.
                Xunit.Assert.True(succeeds == (process.ExitCode == 0), output);
                return output;
            }
        }

        static void AssertFourCalls(string output, string suffix = "")
        {
            foreach (string call in new string[] { "Draw", "GetLogicalNames", "GetInputParameters", "GetOutputParameters" })
            {
                // The suffix lets a test require text that only a rebuilt template produces.
                Xunit.Assert.Contains(call + ": RStO12_Tafel_1_Zeile_3_V2019_1 12367d8132344c038d1c0fd520de156a 13.0.613.0" + suffix, output);
            }
        }

        [Xunit.Fact]
        public void FirstLoadBuildsTheProxyAndForwardsTheFourCalls()
        {
            Xunit.Assert.False(System.IO.File.Exists(Proxy));
            AssertFourCalls(Run(true));
            Xunit.Assert.True(System.IO.File.Exists(Proxy));
        }

        [Xunit.Fact]
        public void ProxyIsRebuiltOnlyWhenTheTemplateIsNewer()
        {
            Run(true);
            System.DateTime built = System.IO.File.GetLastWriteTime(Proxy);
            AssertFourCalls(Run(true));
            // An unchanged write time shows that the second run reused the proxy.
            Xunit.Assert.Equal(built, System.IO.File.GetLastWriteTime(Proxy));

            System.IO.File.WriteAllText(Template, System.IO.File.ReadAllText(Template).Replace("%Version_Proxy%", "%Version_Proxy% refreshed"));
            // The template's write time is set 10 seconds past the proxy's, so the host sees it as
            // newer.
            System.IO.File.SetLastWriteTime(Template, built.AddSeconds(10));
            AssertFourCalls(Run(true), " refreshed");
        }

        [Xunit.Fact]
        public void ExistingProxyServesTheCallsWithoutTemplate()
        {
            Run(true);
            // Once the template is deleted, the calls can only succeed through the proxy built by
            // the first run.
            System.IO.File.Delete(Template);
            AssertFourCalls(Run(true));
        }

        [Xunit.Fact]
        public void TemplateThatDoesNotCompileFailsTheTypeInitializer()
        {
            System.IO.File.WriteAllText(Template, "not C#");
            string output = Run(false);
            Xunit.Assert.Contains("TypeInitializationException", output);
            Xunit.Assert.Contains("Failed to compile assembly from source!", output);
        }
    }
}
