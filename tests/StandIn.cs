/*
 * Runs stubs/bin/wxmStub.exe under mono as a separate process, on the port from Service1's Url and
 * with a fresh temp data folder; the constructor waits for the process's first output line, and
 * Dispose kills the process and deletes that folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using wxmClient.com.dortanex.ups;

namespace wxmClient.Tests
    {
    /// <summary>
    /// The web service's stand-in (stubs/), started on the port of the client's Url with a data folder of its own.
    /// </summary>
    public sealed class StandIn : IDisposable
        {
        public static readonly string Repo = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        public readonly string Data = Path.Combine(Path.GetTempPath(), "wxmStub-" + Guid.NewGuid().ToString("N"));
        private readonly Process process;

        public StandIn()
            {
            int port = new Uri(new Service1().Url).Port;
            ProcessStartInfo start = new ProcessStartInfo("mono", string.Format("\"{0}\" {1} \"{2}\"", Path.Combine(Repo, "stubs/bin/wxmStub.exe"), port, this.Data));
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            this.process = Process.Start(start);
            // Blocks until the process writes its first line, so tests begin only after it has
            // reported.
            this.process.StandardOutput.ReadLine();
            }

        public void Dispose()
            {
            this.process.Kill();
            // Deletes recursively, including everything the process wrote.
            Directory.Delete(this.Data, true);
            }
        }
    }
