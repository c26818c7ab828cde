using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using NorveNex.Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorveNex.Tests
{
    /// <summary>
    /// The back end's stand-in, started in this process on a free port of 127.0.0.1, with the state it keeps.
    /// </summary>
    public sealed class Backend : IAsyncDisposable
    {
        public WebApplication App { get; private set; }
        public State State => ServerHost.StateOf(App);
        public string BaseUrl => ServerHost.BaseUrl(App);

        public static async Task<Backend> Start()
        {
            var backend = new Backend { App = ServerHost.Build(new[] { "--urls", "http://127.0.0.1:0" }) };
            await backend.App.StartAsync();
            return backend;
        }

        public async ValueTask DisposeAsync() => await App.DisposeAsync();
    }

    /// <summary>
    /// The phone's stand-in in its own process, running the app from a cold start with its own data folder,
    /// pointed at the backend; Send gives one command and returns what the device showed.
    /// </summary>
    public sealed class Phone : IDisposable
    {
        readonly Process process;
        public string DataDir { get; }
        public List<string> Output { get; } = new List<string>();
        readonly List<string> errors = new List<string>();

        public Phone(Backend backend, string dataDir = null, string link = null)
        {
            DataDir = dataDir ?? Directory.CreateTempSubdirectory("norvenex-").FullName;
            var device = DevicePath();
            var start = new ProcessStartInfo("dotnet", $"exec \"{device}\"" + (link == null ? "" : $" --link \"{link}\""))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                WorkingDirectory = DataDir,
            };
            start.Environment["NORVENEX_BASE_URL"] = backend.BaseUrl;
            start.Environment["NORVENEX_DATA_DIR"] = DataDir;
            start.Environment["XDG_DATA_HOME"] = DataDir;
            process = Process.Start(start);
            process.ErrorDataReceived += (s, e) => { lock (errors) errors.Add(e.Data); };
            process.BeginErrorReadLine();
            Screen = ReadUntilBlank();
        }

        /// <summary>The device program as its own build left it (with its own dependencies).</summary>
        internal static string DevicePath()
        {
            var output = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            var root = output;
            while (!File.Exists(Path.Combine(root.FullName, "NorveNex.sln")))
                root = root.Parent;
            return Path.Combine(root.FullName, "stubs", "Android", "bin", output.Parent.Name, output.Name, "NorveNex.Device.dll");
        }

        /// <summary>What the device showed for the last command (or at start).</summary>
        public string Screen { get; private set; }

        public string Send(string command)
        {
            try
            {
                process.StandardInput.WriteLine(command);
                process.StandardInput.Flush();
            }
            catch (IOException)
            {
                process.WaitForExit();
                Assert.Fail("the device has ended:\n" + string.Join("\n", Output.TakeLast(20)) + "\nits errors:\n" + string.Join("\n", errors));
            }
            return Screen = ReadUntilBlank();
        }

        public string Send(params string[] commands) => commands.Select(c => Send(c)).ToList().Last();

        /// <summary>The number the device gave the first element whose line contains the text.</summary>
        public int Number(string text)
        {
            string Find() => Screen.Split('\n').FirstOrDefault(l => l.Contains(text) && System.Text.RegularExpressions.Regex.IsMatch(l, @"^\s+\d+\."));
            var line = Find();
            for (int i = 0; line == null && i < 5; i++)
            {
                Send("wait 1"); // a slow machine may still be on its way to the page
                line = Find();
            }
            Assert.True(line != null, $"no element with '{text}' on:\n{Screen}");
            return int.Parse(line.Trim().Split('.')[0]);
        }

        public string Tap(string text) => Send("tap " + Number(text));

        public string Type(string text, string value) => Send($"type {Number(text)} {value}");

        string ReadUntilBlank()
        {
            var lines = new List<string>();
            var read = Task.Run(() =>
            {
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null && line.Length > 0)
                    lines.Add(line);
            });
            Assert.True(read.Wait(TimeSpan.FromSeconds(90)), "the device did not answer:\n" + string.Join("\n", lines) + "\nits errors:\n" + string.Join("\n", errors));
            Output.AddRange(lines);
            return string.Join("\n", lines);
        }

        public void Dispose()
        {
            try
            {
                process.StandardInput.WriteLine("quit");
                if (!process.WaitForExit(10000))
                    process.Kill(true);
            }
            catch (Exception)
            {
            }
        }
    }
}
