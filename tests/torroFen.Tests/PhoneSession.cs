using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using torroFen.Server;

// The phone runs are whole processes with timers of their own: one at a time, as a user runs them.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace torroFen.Tests
{
    // Runs the phone program as a user does: its commands piped in, what it prints read back. Each session has its own
    // isolated store (a fresh data home), and its web traffic goes to the stand-in server of the test run.
    public sealed class PhoneSession : IDisposable
    {
        static readonly object gate = new object();
        static StandInServer server;
        static int port;
        public static string ServerData;

        public readonly string Home = Path.Combine(Path.GetTempPath(), "torroFen-test-" + Guid.NewGuid().ToString("N"));
        // Where the phone sends its web traffic: the stand-in server unless a test says otherwise.
        public string Proxy;
        public int ExitCode;

        public PhoneSession()
        {
            lock (gate)
            {
                if (server != null) { Proxy = "http://127.0.0.1:" + port; return; }
                ServerData = Path.Combine(Path.GetTempPath(), "torroFen-server-" + Guid.NewGuid().ToString("N"));
                server = new StandInServer(ServerData, "user@example.com:secret");
                port = server.Start();
            }
            Proxy = "http://127.0.0.1:" + port;
        }

        // The commands, one a line; returns all that the phone printed.
        public string Run(params string[] commands)
        {
            string dll = Path.Combine(AppContext.BaseDirectory, "phone.dll");
            ProcessStartInfo psi = new ProcessStartInfo("dotnet", "\"" + dll + "\" --proxy " + Proxy)
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            psi.Environment["XDG_DATA_HOME"] = Home;
            using (Process p = Process.Start(psi))
            {
                StringBuilder err = new StringBuilder();
                p.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (err) err.AppendLine(e.Data); };
                p.BeginErrorReadLine();
                System.Threading.Tasks.Task<string> output = p.StandardOutput.ReadToEndAsync();
                foreach (string c in commands) p.StandardInput.WriteLine(c);
                p.StandardInput.Close();
                if (!p.WaitForExit(180000)) { p.Kill(true); throw new TimeoutException("the phone did not stop: " + output.Result); }
                ExitCode = p.ExitCode;
                return output.Result + err;
            }
        }

        // A file of the app's isolated store, or null.
        public string StoreFile(string name)
        {
            if (!Directory.Exists(Home)) return null;
            string f = Directory.GetFiles(Home, "*", SearchOption.AllDirectories).FirstOrDefault(x => x.Replace('\\', '/').EndsWith("/" + name));
            return f == null ? null : File.ReadAllText(f);
        }

        public void Dispose()
        {
            try { Directory.Delete(Home, true); } catch (IOException) { }
        }
    }
}
