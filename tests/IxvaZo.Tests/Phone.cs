using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace IxvaZo.Tests
{
    /// <summary>
    /// The app on the device (examples/Device) in a process of its own, as a user starts it: typed
    /// commands on standard input, the device's answers on standard output. The data folder lives
    /// as long as this object, so a second Run is a restart that finds what the first left.
    /// </summary>
    public sealed class Phone : IDisposable
    {
        public string DataFolder { get; } = Path.Combine(Path.GetTempPath(), "ixvazo-phone-" + Guid.NewGuid().ToString("N"));

        /// <summary>The API address the app is pointed at; by default a loopback port nothing listens on.</summary>
        public string ApiUrl { get; set; } = ClosedPort();

        public Phone(string copyFrom = null)
        {
            Directory.CreateDirectory(DataFolder);
            if (copyFrom == null) return;
            foreach (var file in Directory.GetFiles(copyFrom, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(DataFolder, Path.GetRelativePath(copyFrom, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }

        public string Run(params string[] commands) => Start("", commands);

        /// <summary>Starts the app with the extras of the first launch (key=value ...), then types the commands.</summary>
        public string Start(string extras, params string[] commands)
        {
            var bin = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            var root = bin;
            while (!File.Exists(Path.Combine(root.FullName, "IxvaZo.sln"))) root = root.Parent;
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            start.ArgumentList.Add(Path.Combine(root.FullName, "examples", "Device", "bin", bin.Parent.Name, bin.Name, "Device.dll"));
            start.ArgumentList.Add("--data");
            start.ArgumentList.Add(DataFolder);
            foreach (var extra in extras.Split(' ', StringSplitOptions.RemoveEmptyEntries)) start.ArgumentList.Add(extra);
            start.Environment["IXVAZO_API_URL"] = ApiUrl;
            using (var process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                var errors = process.StandardError.ReadToEndAsync();
                foreach (var command in commands.Append("quit")) process.StandardInput.WriteLine(command);
                process.StandardInput.Close();
                if (!process.WaitForExit(180000))
                {
                    process.Kill(true);
                    throw new TimeoutException("the device did not quit: " + output.Result);
                }
                return output.Result + errors.Result;
            }
        }

        /// <summary>The screens of an output, each from its "activity:" line to the next.</summary>
        public static string[] Screens(string output) =>
            output.Split("activity: ").Skip(1).Select(s => "activity: " + s).ToArray();

        public static string ClosedPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "http://127.0.0.1:" + port;
        }

        public void Dispose()
        {
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }
    }
}
