/*
 * Provides an xUnit collection fixture around a SQL Server process run through dotnet. The
 * constructor launches the process, waits for its readiness line and publishes the Server string.
 * LogIn and the tests connect with that string, and Dispose ends the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using AlbeVio;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts the built SQL Server stand-in once, on a free port, with both schemas and the
    /// example's rows (firm 1, period 1, user ADMIN), and kills it at the end.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        private readonly Process process;
        public readonly string Server;

        public StandIn()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries' folder to the one holding IxraVik.sln, so the paths
            // below resolve from the repository root.
            while (!File.Exists(Path.Combine(root, "IxraVik.sln")))
                root = Path.GetDirectoryName(root);
            // Binding to port 0 lets the OS pick a free port; stopping the probe releases it so
            // the child process can bind it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string arguments = string.Format("\"{0}\" {1} \"{2}\" \"{3}\" \"{4}\"", Path.Combine(root, "stubs/SqlServerStub/bin/Debug/net10.0/SqlServerStub.dll"),
                port, Path.Combine(root, "AlbeVio/schema.sql"), Path.Combine(root, "IxraVik/schema.sql"), Path.Combine(root, "examples/AlbeVioExample/rows.sql"));
            process = Process.Start(new ProcessStartInfo("dotnet", arguments) { UseShellExecute = false, RedirectStandardOutput = true });
            // ReadLine blocks until the process prints its first line; null means output ended
            // first, and any line without "listening" also counts as a failed start.
            string line = process.StandardOutput.ReadLine();
            if (line == null || !line.Contains("listening"))
                throw new InvalidOperationException("The SQL Server stand-in did not start.");
            // SQL Server server strings separate host and port with a comma.
            Server = "127.0.0.1," + port;
        }

        /// <summary>The library connected and logged in as ADMIN on firm 1, period 1.</summary>
        public VelmevikApplication LogIn()
        {
            VelmevikApplication app = new VelmevikApplication();
            // isLogin is static, so once any instance has logged in, later calls return a new
            // instance without connecting again.
            if (!VelmevikApplication.isLogin)
            {
                app.Close();
                app.ConnectionEx("sa", "stand-in", "VELMEVIK", Server);
                Assert.True(app.LoginEx("ADMIN", "", 1, 1, 0));
            }
            return app;
        }

        public void Dispose()
        {
            process.Kill();
            process.Dispose();
        }
    }

    /// <summary>
    /// xUnit creates the fixture before the first test in this collection and disposes it after the
    /// last one.
    /// </summary>
    [CollectionDefinition("stand-in")]
    public class StandInCollection : ICollectionFixture<StandIn>
    {
    }
}
