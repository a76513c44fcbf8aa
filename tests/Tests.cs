/*
 * Runs the host under mono in a fresh temporary folder for each test and checks what it prints and
 * whether the proxy DLL exists. The constructor copies the host, the subassembly and the template
 * into that folder, and Dispose deletes it. RunHost launches the host and captures its output.
 * WriteTemplate rewrites the template and dates it relative to the proxy DLL, so most tests run
 * the host once first to create that proxy.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    // The static constructor runs once per process, so each run is a host process of its own in a
    // fresh folder holding Host.exe, Subassembly.dll and the template.
    public class SubassemblyTests : IDisposable
    {
        private const string Source = "Graben_verbaut_Bettungstyp_1_gemaess_DINEN1610_V2020 from dc830643f881460fb1af07727b4edb23.xaml, version 13.2.1758.0";
        /// <summary>
        /// Expected output: one line per call, in the order the host invokes them, each holding the
        /// call name, ": " and Source.
        /// </summary>
        private static readonly string Calls = string.Join("", Array.ConvertAll(
            new[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" }, m => m + ": " + Source + Environment.NewLine));

        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private string Template => Path.Combine(_folder, "ProxyDllTemplate.tpl");
        private string ProxyDll => Path.Combine(_folder, "dc830643f881460fb1af07727b4edb23_Proxy.dll");

        public SubassemblyTests()
        {
            Directory.CreateDirectory(_folder);
            foreach (string file in new[] { "Host.exe", "Subassembly.dll", "ProxyDllTemplate.tpl" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(_folder, file));
        }

        public void Dispose() => Directory.Delete(_folder, true);

        private int RunHost(out string output)
        {
            var start = new ProcessStartInfo("mono", "Host.exe")
            {
                WorkingDirectory = _folder, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            using (Process host = Process.Start(start))
            {
                // Stderr is read asynchronously while stdout is read to its end, so a full stderr
                // pipe cannot block the host. Stdout comes first in the result and stderr is
                // appended, not interleaved.
                var error = host.StandardError.ReadToEndAsync();
                output = host.StandardOutput.ReadToEnd() + error.Result;
                host.WaitForExit();
                return host.ExitCode;
            }
        }

        private void WriteTemplate(string text, int minutesFromProxyDll)
        {
            File.WriteAllText(Template, text);
            // A negative offset makes the template older than the proxy and a positive one newer,
            // for example -1 is one minute before it.
            File.SetLastWriteTime(Template, File.GetLastWriteTime(ProxyDll).AddMinutes(minutesFromProxyDll));
        }

        [Fact]
        public void FirstRunBuildsTheProxyAndForwardsTheFourCalls()
        {
            Assert.Equal(0, RunHost(out string output));
            Assert.Equal(Calls, output);
            Assert.True(File.Exists(ProxyDll));
        }

        [Fact]
        public void ProxyIsKeptUntilTheTemplateIsNewer()
        {
            RunHost(out _);
            string changed = File.ReadAllText(Template).Replace("version", "release");

            // An older template leaves the proxy in use, so the output keeps "version".
            WriteTemplate(changed, -1);
            RunHost(out string output);
            Assert.Equal(Calls, output);

            WriteTemplate(changed, 1);
            RunHost(out output);
            Assert.Equal(Calls.Replace("version", "release"), output);
        }

        [Fact]
        public void ABrokenNewerTemplateFailsWithTheCompilerErrors()
        {
            RunHost(out _);
            // Dropping the closing parenthesis makes the template fail to compile.
            WriteTemplate(File.ReadAllText(Template).Replace("public void Draw()", "public void Draw("), 1);
            Assert.NotEqual(0, RunHost(out string output));
            Assert.Contains("Failed to compile assembly from source!", output);
            Assert.Contains("error CS", output);
            Assert.False(File.Exists(ProxyDll));
        }

        [Fact]
        public void WithoutTemplateOrProxyTheLoadFailsNamingTheTemplate()
        {
            // The host has not run yet, so there is no proxy either.
            File.Delete(Template);
            Assert.NotEqual(0, RunHost(out string output));
            Assert.Contains("FileNotFoundException", output);
            Assert.Contains("ProxyDllTemplate.tpl", output);
        }
    }
}
