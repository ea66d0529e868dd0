using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace text2.Tests
{
    /// <summary>
    /// The app in the phone's shell, driven as a user drives it: each session is one run of
    /// stubs/PhoneHost fed typed commands. The phone's store lives in a folder of the test's own.
    /// </summary>
    sealed class Phone : IDisposable
    {
        public readonly string Home = Directory.CreateTempSubdirectory("text2-").FullName;
        /// <summary>The web-service replacement the phone's calls go to; none means offline.</summary>
        public string Proxy;

        /// <summary>One session; returns everything the shell printed.</summary>
        public string Run(params string[] commands)
        {
            Process host = Start("PhoneHost", Proxy == null ? new[] { "--offline" } : new string[0]);
            host.StandardInput.Write(string.Join("\n", commands.Concat(new[] { "quit" })) + "\n");
            host.StandardInput.Close();
            string output = host.StandardOutput.ReadToEnd();
            host.WaitForExit();
            Assert.True(!output.Contains("unhandled exception"), output);
            return output;
        }

        /// <summary>What each command printed, without the command itself.</summary>
        public static string[] Screens(string output)
        {
            return output.Split("\n> ").Skip(1).Select(s => s.Substring(s.IndexOf('\n'))).ToArray();
        }

        /// <summary>The screen printed after the last command before quit.</summary>
        public static string Last(string output)
        {
            string[] screens = output.Split("\n> ");
            return screens[screens.Length - 2];
        }

        /// <summary>The app's settings as they were saved.</summary>
        public Newtonsoft.Json.Linq.JObject Settings
        {
            get { return Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(Store, "__ApplicationSettings"))); }
        }

        /// <summary>The text rows a screen shows, without their look.</summary>
        public static string[] Rows(string screen)
        {
            return screen.Split('\n').Where(l => l.StartsWith("(TextBlock): ")).Select(l => l.Substring(13).Split(" {")[0]).ToArray();
        }

        /// <summary>What the element of that name shows on a screen, without its look.</summary>
        public static string Shown(string screen, string name)
        {
            string line = screen.Split('\n').First(l => l.StartsWith(name + "("));
            return line.Substring(line.IndexOf("): ") + 3).Split(" {")[0];
        }

        /// <summary>Puts a file into the phone's store, as a start tile's book would be there.</summary>
        public void Put(string name, byte[] content)
        {
            if (!Directory.Exists(Path.Combine(Home, "IsolatedStorage")))
            {
                Run();
            }
            File.WriteAllBytes(Path.Combine(Store, name), content);
        }

        public string Store
        {
            get { return Directory.GetDirectories(Path.Combine(Home, "IsolatedStorage"), "AppFiles", SearchOption.AllDirectories).Single(); }
        }

        public Process Start(string program, params string[] arguments)
        {
            var info = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, program + ".dll"));
            foreach (string argument in arguments)
            {
                info.ArgumentList.Add(argument);
            }
            info.Environment["XDG_DATA_HOME"] = Home;
            info.Environment["http_proxy"] = Proxy ?? "";
            Process process = Process.Start(info);
            started.Add(process);
            return process;
        }

        Process service;
        readonly System.Collections.Generic.List<Process> started = new System.Collections.Generic.List<Process>();

        /// <summary>What a helper program printed, once it ends; it is stopped if it has not ended in time.</summary>
        public static string Finish(Process program)
        {
            if (!program.WaitForExit(30000))
            {
                program.Kill();
            }
            return program.StandardOutput.ReadToEnd();
        }

        /// <summary>Starts the web-service replacement on the files in data and points the phone at it.</summary>
        public void Serve(string data, params string[] arguments)
        {
            var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            free.Start();
            int port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            service = Start("BookService", new[] { "--port", port.ToString(), "--data", data }.Concat(arguments).ToArray());
            Assert.StartsWith("BookService: listening", service.StandardOutput.ReadLine());
            Proxy = "http://127.0.0.1:" + port;
        }

        /// <summary>The requests the web-service replacement answered, a line each.</summary>
        public string Served()
        {
            service.Kill();
            return service.StandardOutput.ReadToEnd();
        }

        public void Dispose()
        {
            foreach (Process program in started.Where(p => !p.HasExited))
            {
                program.Kill();
            }
            Directory.Delete(Home, true);
        }
    }
}
