/*
 * Runs the built executable under mono as a separate process in a temporary working directory and
 * checks its standard output and exit code. The relative folder arguments resolve against that
 * working directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ValdeVo.Sample.Tests
{
    public class StartTests
    {
        static string Run(string dir, string args, out int exitCode)
        {
            var start = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pdfaPilotDotNetSampleThreadSafe.exe") + " " + args)
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using (var process = Process.Start(start))
            {
                // Standard output is read to the end before WaitForExit, so a full pipe buffer
                // cannot block the child while the test waits.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                exitCode = process.ExitCode;
                return output;
            }
        }

        [Fact]
        public void StartRefusesTheKeycodeAfterQueueingEachFile()
        {
            string dir = Helpers.NewFolder();
            Directory.CreateDirectory(Path.Combine(dir, "in"));
            Directory.CreateDirectory(Path.Combine(dir, "out"));
            // Each file holds only a header line; the test expects both to be queued before the
            // keycode is refused.
            File.WriteAllText(Path.Combine(dir, "in", "a.pdf"), "%PDF-1.7\n");
            File.WriteAllText(Path.Combine(dir, "in", "b.pdf"), "%PDF-1.4\n");

            string output = Run(dir, "SOMEKEY ./in ./out", out int exitCode);

            Assert.Matches(@"pdfEngine SDK \d+\.\d+\.\d+ \((x64 )?threadSafe\)", output);
            Assert.Contains("enqueued ./in/a.pdf", output);
            Assert.Contains("enqueued ./in/b.pdf", output);
            Assert.Contains("main: initializing pdfEngine Lib ...", output);
            Assert.Contains("the keycode is not accepted", output);
            // The test expects exit code 100 when the keycode is refused.
            Assert.Equal(100, exitCode);
        }

        [Fact]
        public void StartWithAMissingInputFolderShowsUsage()
        {
            string dir = Helpers.NewFolder();
            // Only the printed text is checked here; the exit code is not asserted.
            string output = Run(dir, "SOMEKEY ./missing .", out int exitCode);

            Assert.Contains("the given inputfolder is not usable: ./missing", output);
            Assert.Contains("USAGE:", output);
        }
    }
}
