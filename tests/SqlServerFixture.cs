/*
 * Starts the stubs SqlServer process for the test run, creates the master database from
 * sql/VersionLog.sql and points the library's static connection strings at it. One instance is
 * shared by every class in the SqlServer collection. xUnit runs those classes one after another,
 * which matters because they share the static strings and the data. Dispose stops the process and
 * deletes its data folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Xunit;

namespace VersionLog.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in on a free loopback port with a fresh data folder, creates the
    /// master database and installs sql/VersionLog.sql in it batch by batch, as a user runs the script.
    /// </summary>
    public sealed class SqlServerFixture : IDisposable
    {
        public const string MasterDatabase = "MunimMaster";
        private readonly Process server;
        /// <summary>
        /// A new folder for each run, so runs never see each other's files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "versionlog-" + Guid.NewGuid().ToString("N"));
        private readonly string address;
        public readonly string Root;

        public SqlServerFixture()
        {
            Root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(Root, "stubs"))) Root = Path.GetDirectoryName(Root);
            // Binding port 0 lets the OS pick a free port, which is then released for the server
            // to take.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // SQLSERVER_HOST overrides the host, and the port follows a comma, as SQL Server data
            // sources expect.
            address = (Environment.GetEnvironmentVariable("SQLSERVER_HOST") ?? IPAddress.Loopback.ToString()) + "," + port;
            string dll = Path.Combine(Root, "stubs", "SqlServer", "bin", "Debug", "net10.0", "SqlServer.dll");
            server = Process.Start(new ProcessStartInfo("dotnet", "\"" + dll + "\" " + port + " \"" + folder + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            // Reading the first output line blocks until the server has started.
            server.StandardOutput.ReadLine();
            BLLVersionLogGlobalFunction.ExecuteQuery("CREATE DATABASE " + MasterDatabase, Execute.NonQuery, ConnectionString("master"));
            Install("VersionLog.sql", MasterDatabase);
            // Library calls that pass no connection string use these statics.
            BLLVersionLogGlobalFunction.ConnectionString = ConnectionString(MasterDatabase);
            BLLVersionLogGlobalFunction.MmDbConnectionString = ConnectionString(MasterDatabase);
        }

        public string ConnectionString(string database)
        {
            return "Data Source=" + address + ";Initial Catalog=" + database + ";User ID=sa;Password=sa;Encrypt=false";
        }

        /// <summary>Runs a script of sql/ on the database, batch by batch.</summary>
        public void Install(string script, string database)
        {
            // GO on a line by itself separates batches. It is not SQL, so each batch is sent on
            // its own and blank pieces are skipped.
            foreach (string batch in Regex.Split(File.ReadAllText(Path.Combine(Root, "sql", script)), @"^\s*GO\s*$", RegexOptions.Multiline).Where(b => b.Trim().Length > 0))
            {
                BLLVersionLogGlobalFunction.ExecuteQuery(batch, Execute.NonQuery, ConnectionString(database));
            }
        }

        public void Dispose()
        {
            // Waiting for exit lets the process release its files before the folder is deleted.
            server.Kill();
            server.WaitForExit();
            Directory.Delete(folder, true);
        }
    }

    [CollectionDefinition("SqlServer")]
    public class SqlServerCollection : ICollectionFixture<SqlServerFixture>
    {
    }
}
