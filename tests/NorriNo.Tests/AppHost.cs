using System.Diagnostics;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Xunit;

// The app's singletons allow one app per process, and each job's test drives its own host program and server:
// tests run one at a time so that no two of them share the singletons or wait on each other's host.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorriNo.Tests
{
    /// <summary>
    /// The app started as the host program starts it (stubs/AndroidHost, a child process with its own
    /// NORRINO_HOME), against the stand-in server, driven through the screen's commands. Job tests use it.
    /// </summary>
    public class AppHost : IDisposable
    {
        public readonly WebApplication server = ApiServer.Program.Create(new[] { "--urls", "http://127.0.0.1:0" });
        readonly string home = Directory.CreateTempSubdirectory("norrino-start").FullName;
        readonly StringBuilder output = new StringBuilder();
        Process host;

        public AppHost()
        {
            server.StartAsync().GetAwaiter().GetResult();
            var bin = new DirectoryInfo(AppContext.BaseDirectory); // tests/NorriNo.Tests/bin/<config>/net10.0
            var root = bin.Parent.Parent.Parent.Parent.Parent.FullName;
            var info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
            info.ArgumentList.Add(Path.Combine(root, "stubs", "AndroidHost", "bin", bin.Parent.Name, "net10.0", "AndroidHost.dll"));
            info.Environment["NORRINO_HOME"] = home;
            info.Environment["NORRINO_API_URL"] = server.Urls.First();
            Start(info);
        }

        void Start(ProcessStartInfo info)
        {
            host = Process.Start(info);
            host.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            host.BeginOutputReadLine();
        }

        void Quit()
        {
            host.StandardInput.WriteLine("quit");
            if (!host.WaitForExit(20000))
                host.Kill(true);
            host.WaitForExit();
        }

        public void Dispose()
        {
            Quit();
            server.DisposeAsync().AsTask().GetAwaiter().GetResult();
            Directory.Delete(home, true);
        }

        // Signs a seed user in from the first Sign In page; returns the screen once the app has settled. The
        // Sign In page closing makes the start page under it appear again (as Xamarin.Forms does on Android),
        // which loads the accounts a second time and then opens the clock page anew: the app's log line of
        // that second load is awaited, so it does not replace a page the test opens next. Then the run's
        // optional update prompt is answered, since an open alert keeps every command from the page.
        public string SignIn(string username, string password, string landsOn = "Clock In")
        {
            Screen("wait Forgot Your Password 60");
            var before = LastLogId("%");
            Screen("type username " + username, "type password " + password, "tap Sign In", "wait " + landsOn + " 30");
            for (var until = DateTime.UtcNow.AddSeconds(30); LastLogId("Load complete, %going to %") <= before; Thread.Sleep(100))
                if (DateTime.UtcNow >= until)
                    throw new TimeoutException("the start page's second load did not end\n" + output);
            return AnswerUpdateLater();
        }

        // The seed's current client version is above the app's: once a run, the app offers the update.
        public string AnswerUpdateLater() => Screen("wait \"client is available\" 10", "answer Later");

        // The id of the app's newest log line (Log.db in its databases folder) whose message is like the pattern.
        long LastLogId(string like)
        {
            using var log = new SQLite.SQLiteConnection(Path.Combine(home, "databases", "Log.db"), SQLite.SQLiteOpenFlags.ReadOnly);
            return log.ExecuteScalar<long>("select ifnull(max(id), 0) from logs where message like ?", like);
        }

        // Sends the commands; returns what the screen printed for the last one.
        public string Screen(params string[] commands)
        {
            int from;
            lock (output)
                from = output.Length;
            foreach (var command in commands)
                host.StandardInput.WriteLine(command);
            var echo = "> " + commands[^1] + Environment.NewLine;
            for (var until = DateTime.UtcNow.AddSeconds(90); DateTime.UtcNow < until; Thread.Sleep(100))
            {
                string text;
                lock (output)
                    text = output.ToString();
                int at = text.LastIndexOf(echo);
                if (at >= from && text.IndexOf("=== end ===", at) > 0)
                    return text.Substring(at);
            }
            throw new TimeoutException(output.ToString());
        }

        // Quits the host program and starts it again on the same home (the app's stored data) and server.
        public void Restart()
        {
            Quit();
            lock (output)
                output.Clear();
            Start(host.StartInfo);
        }
    }
}
