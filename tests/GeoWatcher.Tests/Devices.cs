using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

// the jobs share the service's port and the in-process tests the test process: one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GeoWatcher.Tests
{
    // a fresh phone of its own: stubs/Phone as its own process, with its own isolated store
    public sealed class PhoneRun : IDisposable
    {
        /// <summary>
        /// One store per PhoneRun: every Run of the same instance sees what the earlier runs saved,
        /// and the jobs that run the phone twice rely on that.
        /// </summary>
        public readonly string Data = Directory.CreateTempSubdirectory("phone").FullName;

        // types the commands, one a line, and reads the screen; the end of input is the Back key
        public string Run(string commands, bool returning = false)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Phone.dll"));
            if (returning) start.ArgumentList.Add("--return");
            start.Environment["XDG_DATA_HOME"] = Data;
            start.Environment["LC_ALL"] = "C.UTF-8";    // the screens below are in the invariant number and date formats
            using (Process phone = Process.Start(start))
            {
                // Dropping \r keeps one command to a line when the command text has CRLF endings;
                // the last newline ends the last command.
                phone.StandardInput.Write(commands.Replace("\r", "") + "\n");
                phone.StandardInput.Close();
                // Read to the end before waiting for exit, so a screen bigger than the pipe's
                // buffer cannot stall the phone.
                string screen = phone.StandardOutput.ReadToEnd();
                phone.WaitForExit();
                return screen;
            }
        }

        public void Dispose() { Directory.Delete(Data, true); }
    }

    // stubs/TripService on the address of src/ServiceReferences.ClientConfig, with a temporary outbox
    public sealed class TripService : IDisposable
    {
        public readonly string Outbox = Directory.CreateTempSubdirectory("outbox").FullName;
        private readonly StringBuilder calls = new StringBuilder();
        private readonly Process service;

        public TripService()
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "TripService.dll"));
            start.ArgumentList.Add(Outbox);
            var listening = new ManualResetEventSlim();
            service = Process.Start(start);
            // The service prints its first line only after its listener has started, so any line
            // means it takes calls.
            service.OutputDataReceived += (s, e) => { lock (calls) calls.AppendLine(e.Data); listening.Set(); };
            service.BeginOutputReadLine();
            Assert.True(listening.Wait(TimeSpan.FromSeconds(30)), "the trip service did not start");
        }

        public string Calls { get { lock (calls) return calls.ToString(); } }

        // the calls as printed once they hold the text, or after 5 s
        public string CallsWith(string text)
        {
            for (int tries = 0; tries < 50 && !Calls.Contains(text); tries++) Thread.Sleep(100);
            return Calls;
        }

        public string Mails()
        {
            var all = new StringBuilder();
            foreach (string mail in Directory.GetFiles(Outbox)) all.AppendLine(File.ReadAllText(mail));
            return all.ToString();
        }

        public void Dispose()
        {
            // The service loops forever, so it only ends by being killed.
            service.Kill();
            service.WaitForExit();
            Directory.Delete(Outbox, true);
        }
    }
}
