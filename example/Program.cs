/*
 * Runs one licence round trip against a SQL Server. It points the module's shared connection
 * strings at the database named on the command line, creates that database and ExampleCompany from
 * the scripts beside the executable when they are missing, and registers the licence key. It then
 * starts a version update of ExampleCompany and surrenders the licence, printing the master
 * details after registering and after surrendering. The builder `server` is shared with Install,
 * which rewrites its InitialCatalog, so Main sets the catalog again before each use.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace VersionLog.Example
{
    /// <summary>
    /// Registers a licence key on this machine for the company databases of the larger program, marks
    /// a version update and surrenders the licence again.
    /// Usage: Example.exe "connection string of the master database" LICENCEKEY
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            string connectionString = args[0], licenceKey = args[1];
            // Copy of the caller's connection string with the catalog switched to master, so that
            // databases can be looked up and created before they exist.
            SqlConnectionStringBuilder server = new SqlConnectionStringBuilder(connectionString) { InitialCatalog = "master" };
            BLLVersionLogGlobalFunction.ConnectionString = connectionString;
            BLLVersionLogGlobalFunction.MmDbConnectionString = connectionString;

            #region Schema and the larger program's rows, where missing
            // The caller's own database gets the VersionLog.sql schema; whether it was created is
            // not needed here.
            Install(server, new SqlConnectionStringBuilder(connectionString).InitialCatalog, "VersionLog.sql");
            // The sample rows are added only when ExampleCompany was created just now, so a second
            // run against the same server adds no duplicates. The update-log rows go into
            // ExampleCompany, while the CompanyGroup row goes into the caller's database.
            if (Install(server, "ExampleCompany", "CompanyDatabase.sql"))
            {
                server.InitialCatalog = "ExampleCompany";
                BLLVersionLogGlobalFunction.ExecuteQuery("INSERT INTO DBVersionUpdateLog (FileName, EntryDateTime) VALUES ('Update_5.2.0.mdb', GETDATE()); INSERT INTO DBVersionUpdateLog (FileName, EntryDateTime) VALUES ('Update_5.2.1.mdb', GETDATE());", Execute.NonQuery, server.ConnectionString);
                BLLVersionLogGlobalFunction.ExecuteQuery("INSERT INTO dbo.CompanyGroup (CompanyGroupName, ServerName, DatabaseName, DatabaseVersion, EntryDateTime) VALUES ('Example', 'Local', 'ExampleCompany', '5.2.1', GETDATE());", Execute.NonQuery, connectionString);
            }
            #endregion

            BLLCompanyGroupMaster.Insert(licenceKey);
            // Doubling each apostrophe keeps a key containing one inside the string literal. The
            // next line's Rows[0] throws when no master row carries the key.
            DataTable master = BLLCompanyGroupMaster.Get("CGM.CMLicenceKey = '" + licenceKey.Replace("'", "''") + "'");
            string masterId = master.Rows[0]["CompanyGroupMasterId"].ToString();
            // The inner join with master..sysdatabases keeps only those CompanyGroup rows whose
            // database really exists on this server.
            DataTable companies = (DataTable)BLLVersionLogGlobalFunction.ExecuteQuery(@"SELECT CG.CompanyGroupName, CG.EntryDateTime, CG.ServerName, CG.DatabaseName, CG.DatabaseVersion, CG.CreatedStatus, CG.StatusDetails, SD.name, SD.filename
                FROM dbo.CompanyGroup CG INNER JOIN master..sysdatabases SD ON SD.name = CG.DatabaseName", Execute.Reader, connectionString);

            BLLCompanyGroupMaster.RegisterKey_New(licenceKey, "INV-0001", DateTime.Today, master, BLLCompanyGroupDetails.Get("CGD.CompanyGroupMasterId = " + masterId), companies, connectionString);
            Print("Registered", BLLCompanyGroupMaster.MasterDetailsGet("", "", ""));

            Console.WriteLine("Version update of ExampleCompany started: " + BLLCompanyGroupDetails.UpdateStatus("Start", "Example", "ExampleCompany", "", ""));

            // The master row is read again by its id, so surrendering works from its state after
            // registration rather than the table read before it.
            BLLCompanyGroupMaster.SurrenderLicence(BLLCompanyGroupMaster.Get("CGM.CompanyGroupMasterId = " + masterId), companies, connectionString);
            Print("Surrendered", BLLCompanyGroupMaster.MasterDetailsGet("", "", ""));
        }

        /// <summary>Creates the database and runs the script of sql/ in it, batch by batch, when the database is missing.</summary>
        private static bool Install(SqlConnectionStringBuilder server, string database, string script)
        {
            // Reset first, because a previous call may have left the builder on another catalog.
            server.InitialCatalog = "master";
            if (((DataTable)BLLVersionLogGlobalFunction.ExecuteQuery("SELECT name FROM master..sysdatabases WHERE name = @name", Execute.Reader, server.ConnectionString, new SqlParameter("@name", database))).Rows.Count > 0)
            {
                return false;
            }
            BLLVersionLogGlobalFunction.ExecuteQuery("CREATE DATABASE [" + database + "]", Execute.NonQuery, server.ConnectionString);
            server.InitialCatalog = database;
            // Batches are split on lines holding only GO, matched case-sensitively. For example,
            // "CREATE TABLE A (X INT)\nGO\n" gives the CREATE statement plus a trailing blank
            // piece, which the Where drops.
            foreach (string batch in Regex.Split(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, script)), @"^\s*GO\s*$", RegexOptions.Multiline).Where(b => b.Trim().Length > 0))
            {
                BLLVersionLogGlobalFunction.ExecuteQuery(batch, Execute.NonQuery, server.ConnectionString);
            }
            Console.WriteLine("Installed " + script + " in " + database);
            return true;
        }

        /// <summary>
        /// Each row must carry the columns CMLicenceKey, InvoiceNo, DatabaseName, CurrentVersionNo
        /// and PreviousVersionNo; a table without them makes the indexer throw.
        /// </summary>
        private static void Print(string title, DataTable dt)
        {
            Console.WriteLine(title + ": " + dt.Rows.Count + " row(s)");
            foreach (DataRow row in dt.Rows)
            {
                Console.WriteLine("  licence " + row["CMLicenceKey"] + ", invoice " + row["InvoiceNo"] + ", database " + row["DatabaseName"] + ", version " + row["CurrentVersionNo"] + " (previous " + row["PreviousVersionNo"] + ")");
            }
        }
    }
}
