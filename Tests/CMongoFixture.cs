/*
 * Runs a Python MongoDB stub as a child process on a free loopback port and hands the tests a
 * CDatabaseMongo connected to it. Dispose kills the process and waits for it to exit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using DorsaLix;

namespace Tests
{
    /// <summary>
    /// Starts stubs/mongod.py on a free port of 127.0.0.1 for one test class.
    /// </summary>
    public class CMongoFixture : IDisposable
    {
        private readonly Process _process;

        public string Servername { get; }
        public CDatabaseMongo Database { get; }

        public CMongoFixture()
        {
            // Binding to port 0 lets the OS pick a free port, which is released right away so the
            // stub can take it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            string script = Path.Combine(RepoRoot, "stubs", "mongod.py");
            _process = Process.Start(new ProcessStartInfo("/usr/bin/python3", $"\"{script}\" --port {port}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // Blocks until the stub writes its first line, before any connection is made.
            _process.StandardOutput.ReadLine();
            Servername = "127.0.0.1:" + port;
            Database = new CDatabaseMongo(Servername);
        }

        private static string RepoRoot
        {
            get
            {
                var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                // Walks up from the test binaries to the folder holding BackEnd.slnx.
                while (!File.Exists(Path.Combine(dir.FullName, "BackEnd.slnx")))
                    dir = dir.Parent;
                return dir.FullName;
            }
        }

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
        }
    }
}
