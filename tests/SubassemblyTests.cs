/*
 * Runs the example host as a child process in a fresh temporary folder for each test, then checks
 * its combined output and the generated library file beside it. Each test copies the host, the
 * subassembly and the template into that folder and starts the host one or more times. Output is
 * compared with the four expected call lines, and the library's write time shows whether a start
 * rebuilt it. Disposing the test deletes the folder.
 */
namespace Subassembly.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using Xunit;

    // The static constructor runs once a process, so each start is the example host in a folder
    // of its own.
    public class SubassemblyTests : IDisposable
    {
        /// <summary>
        /// Each of the four host calls is expected to print its method name followed by this suffix
        /// and a newline.
        /// </summary>
        private const string Line = ": IND_RailRightHandMultiTrack a41ff76f3b13482d8b45c762cbc1e22f 13.3.854.0";
        /// <summary>
        /// A new GUID per test instance keeps the folders apart, so tests never share a library or
        /// template.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private string Library => Path.Combine(_folder, "a41ff76f3b13482d8b45c762cbc1e22f_Proxy.dll");
        private string Template => Path.Combine(_folder, "ProxyDllTemplate.tpl");

        public SubassemblyTests()
        {
            Directory.CreateDirectory(_folder);
            foreach (string file in new[] { "Example.exe", "Subassembly.dll", "ProxyDllTemplate.tpl" })
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(_folder, file));
            }
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private string Start(int exitCode = 0)
        {
            var start = new ProcessStartInfo("mono", "Example.exe")
            {
                WorkingDirectory = _folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (Process process = Process.Start(start))
            {
                // Reading stderr asynchronously while stdout is read to the end keeps the child
                // from blocking on a full error pipe.
                var error = process.StandardError.ReadToEndAsync();
                // Stderr text is appended after all of stdout, so any errors come at the end of
                // the returned string.
                string output = process.StandardOutput.ReadToEnd() + error.Result;
                process.WaitForExit();
                // The output is the failure message, so a wrong exit code shows what the host
                // printed.
                Assert.True(exitCode == process.ExitCode, output);
                return output;
            }
        }

        private void AssertCallsServed(string output)
        {
            Assert.Equal(
                "GetLogicalNames" + Line + "\nGetInputParameters" + Line + "\nGetOutputParameters" + Line + "\nDraw" + Line + "\n",
                output);
        }

        [Fact]
        public void FirstStartCompilesTheLibraryAndServesTheFourCalls()
        {
            AssertCallsServed(Start());
            Assert.True(File.Exists(Library));
        }

        [Fact]
        public void LibraryIsRebuiltOnlyWhenTheTemplateIsNewer()
        {
            Start();
            DateTime kept = new DateTime(2001, 1, 1);
            // With the template older than the library, the next start must leave the library's
            // write time unchanged.
            File.SetLastWriteTime(Template, new DateTime(2000, 1, 1));
            File.SetLastWriteTime(Library, kept);
            AssertCallsServed(Start());
            Assert.Equal(kept, File.GetLastWriteTime(Library));

            // The template is now newer than the library, so the next start rebuilds it and its
            // write time changes.
            File.SetLastWriteTime(Template, new DateTime(2002, 1, 1));
            AssertCallsServed(Start());
            Assert.NotEqual(kept, File.GetLastWriteTime(Library));

            // With no template beside the host, the library there still serves the calls.
            File.Delete(Template);
            AssertCallsServed(Start());
        }

        [Fact]
        public void TemplateThatDoesNotCompileFailsTheStartAndLeavesNoLibrary()
        {
            Start();
            File.WriteAllText(Template, "not C#");
            // A write time in the future makes the broken template newer than the library from the
            // first start, which forces a compile.
            File.SetLastWriteTime(Template, DateTime.Now.AddHours(1));
            Assert.Contains("Failed to compile assembly from source!", Start(1));
            Assert.False(File.Exists(Library));
        }
    }
}
