using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace BackEnd.Tests
{
    /// <summary>
    /// One of the repository's programs, started from its own build output in a working folder of
    /// its own, as a user starts it; what it prints is collected.
    /// </summary>
    public sealed class StartedProgram : IDisposable
    {
        public const string VehicleAdapter = "src/IsuVehicleAdapter/IsuVehicleAdapter";

        public const string RoutingAdapter = "src/IsuRoutingAdapter/IsuRoutingAdapter";

        public static readonly HttpClient Http = new HttpClient();

        private readonly Process process;

        private readonly StringBuilder output = new StringBuilder();

        public StartedProgram(string program, params string[] args)
        {
            // The tests' output folder, tests/bin/<configuration>/<framework>, has its twin in each project.
            var tests = new DirectoryInfo(AppContext.BaseDirectory).Parent.Parent.Parent;
            // For example, with tests built to <root>/tests/bin/Debug/<framework>/, RoutingAdapter
            // resolves to
            // <root>/src/IsuRoutingAdapter/bin/Debug/<framework>/IsuRoutingAdapter.dll, so the
            // program must be built with the same configuration and framework.
            var binary = Path.Combine(tests.Parent.FullName, Path.GetDirectoryName(program), Path.GetRelativePath(tests.FullName, AppContext.BaseDirectory), Path.GetFileName(program) + ".dll");
            WorkingFolder = Directory.CreateTempSubdirectory("backend-tests-").FullName;
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = WorkingFolder, RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(binary);
            Array.ForEach(args, start.ArgumentList.Add);
            process = Process.Start(start);
            // Lines from the two streams arrive on other threads, hence the lock, which Output
            // also takes.
            DataReceivedEventHandler collect = (_, line) => { lock (output) output.AppendLine(line.Data); };
            process.OutputDataReceived += collect;
            process.ErrorDataReceived += collect;
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // If the program exits first or 30 seconds pass, Until throws with the output
            // collected so far.
            WaitFor("Application started.");
        }

        public string WorkingFolder { get; }

        public string Output
        {
            get { lock (output) return output.ToString(); }
        }

        /// <summary>
        /// A service (an adapter) on a port of its own, its data layer in the given store file.
        /// </summary>
        public static StartedProgram Service(string program, string store, params string[] args)
        {
            var url = "http://127.0.0.1:" + FreePort();
            return new StartedProgram(program, [$"--Urls={url}", $"--VehicleDataLayer:StoreFile={store}", .. args]) { Url = url };
        }

        public string Url { get; private init; }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // The listener is stopped so that the program handed this port can bind it.
            listener.Stop();
            return port;
        }

        public static string NewStore() => Path.Combine(Directory.CreateTempSubdirectory("backend-store-").FullName, "VehicleStore.json");

        /// <summary>
        /// Counts non-overlapping occurrences by how much shorter the output gets without them:
        /// "ab" in "abxab" removes 4 of 5 characters, and 4 / 2 = 2. An empty text divides by zero
        /// and throws.
        /// </summary>
        public int Count(string text) => (Output.Length - Output.Replace(text, "").Length) / text.Length;

        public void WaitFor(string text, int times = 1) => Until(() => Count(text) >= times, $"<{text}> printed {times} times");

        public void Until(Func<bool> condition, string what)
        {
            // The condition is checked before the timeout, so one that already holds returns at
            // once; otherwise it is retried every 100 ms, and any exception it throws passes
            // straight out.
            for (var waited = Stopwatch.StartNew(); !condition(); Thread.Sleep(100))
            {
                if (waited.Elapsed > TimeSpan.FromSeconds(30) || process.HasExited)
                    throw new TimeoutException($"Waited in vain for {what}. Output:\n{Output}");
            }
        }

        public HttpResponseMessage Get(string path) => Http.GetAsync(Url + path).Result;

        /// <summary>
        /// EnsureSuccessStatusCode throws HttpRequestException for a non-success status before the
        /// body is parsed.
        /// </summary>
        public JsonNode GetJson(string path) => JsonNode.Parse(Get(path).EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result);

        public void Dispose()
        {
            // Kill(true) also ends the program's child processes, and waiting for exit comes
            // before the folder is deleted.
            process.Kill(true);
            process.WaitForExit();
            Directory.Delete(WorkingFolder, true);
        }
    }

    /// <summary>
    /// The stand-in servers program, its three servers each on a port of its own.
    /// </summary>
    public sealed class StandIns : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the three ports are chosen before
        /// they are passed as arguments.
        /// </summary>
        public readonly int Isu = StartedProgram.FreePort(), Mireo = StartedProgram.FreePort(), Mistic = StartedProgram.FreePort();

        public readonly StartedProgram Program;

        /// <summary>
        /// Caller arguments come after the port arguments, so a later --Mistic:Port replaces the
        /// chosen one, as the routing tests do.
        /// </summary>
        public StandIns(params string[] args)
            => Program = new StartedProgram("stubs/StandInServers/StandInServers", [$"--Isu:Port={Isu}", $"--Mireo:Port={Mireo}", $"--Mistic:Port={Mistic}", .. args]);

        public void Dispose() => Program.Dispose();
    }
}
