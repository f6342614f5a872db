/*
 * Starts a Python script from the repository's stubs folder as a child process on a free loopback
 * port, and returns only once that port accepts a TCP connection. Tests reach it through Port or
 * Url and dispose it to kill the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Tests.Shared
{
    /// <summary>Runs one of the Python stand-ins in stubs/ on a free loopback port.</summary>
    public sealed class PythonStub : IDisposable
    {
        private readonly Process process;

        public int Port { get; }

        public string Url => "http://127.0.0.1:" + Port;

        public PythonStub(string script, params string[] args)
        {
            // The port is chosen before launch and passed to the script as its first argument,
            // ahead of any extra args.
            Port = FreePort();
            var path = Path.Combine(RepoRoot, "stubs", script);
            process = Process.Start(new ProcessStartInfo("python3", $"\"{path}\" {Port} {string.Join(" ", args)}")
            {
                UseShellExecute = false,
                RedirectStandardError = true,
            });
            // Draining the redirected stderr keeps the child from stalling once the pipe buffer
            // fills.
            process.ErrorDataReceived += (s, e) => { };
            process.BeginErrorReadLine();
            // Polls up to 100 times with 100 ms pauses, about ten seconds, and returns on the
            // first successful connect.
            for (var i = 0; i < 100; i++)
            {
                try
                {
                    using (var client = new TcpClient("127.0.0.1", Port)) return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException(script + " did not start");
        }

        public static string RepoRoot
        {
            get
            {
                var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (!Directory.Exists(Path.Combine(dir.FullName, "stubs"))) dir = dir.Parent;
                return dir.FullName;
            }
        }

        private static int FreePort()
        {
            // Port 0 makes the OS pick a free port; the listener is stopped so the script can bind
            // it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            // Kill throws on an already exited process, which is ignored here.
            try { process.Kill(); } catch (InvalidOperationException) { }
            process.Dispose();
        }
    }
}
