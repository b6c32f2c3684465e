/*
 * Checks what recording versions, registering a licence key and surrendering it write into the
 * master database and the company databases. The constructor creates the two company databases and
 * their update logs once per test run. Before every test it empties CompanyGroup,
 * CompanyGroupDetails and CompanyGroupMaster and puts the two groups back. CompanyGroupList,
 * FileOf and Status rebuild from the server the same inputs the code under test reads, so each
 * assertion recomputes its expected value on its own. Register chains NewMaster from DetailsTests,
 * a licence save and RegisterKey_New for the tests that need a registered key.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace VersionLog.Tests
{
    /// <summary>
    /// Recording, registering and surrendering against the larger program's rows: two CompanyGroup rows
    /// in the master database and two company databases with their DBVersionUpdateLog, the list built
    /// as the larger program builds it.
    /// </summary>
    [Collection("SqlServer")]
    public class CompanyTests
    {
        /// <summary>
        /// This flag is static because xUnit makes a new instance for each test. It keeps CREATE
        /// DATABASE from running twice for the same names on the shared server.
        /// </summary>
        private static bool companyDatabasesMade;
        private readonly SqlServerFixture db;
        private readonly string master;

        public CompanyTests(SqlServerFixture db)
        {
            this.db = db;
            master = db.ConnectionString(SqlServerFixture.MasterDatabase);
            if (!companyDatabasesMade)
            {
                foreach (string company in new[] { "CompanyA", "CompanyB" })
                {
                    BLLVersionLogGlobalFunction.ExecuteQuery("CREATE DATABASE " + company, Execute.NonQuery, master);
                    db.Install("CompanyDatabase.sql", company);
                    // Each company gets two log rows. The later file name should become the
                    // current version and the earlier one the previous version, as the first
                    // Insert test checks.
                    BLLVersionLogGlobalFunction.ExecuteQuery("INSERT INTO DBVersionUpdateLog (FileName, EntryDateTime) VALUES ('Update_5.2.0.mdb', '2026-02-01 10:00:00'); INSERT INTO DBVersionUpdateLog (FileName, EntryDateTime) VALUES ('Update_5.2.1.mdb', '2026-03-01 10:00:00');", Execute.NonQuery, db.ConnectionString(company));
                }
                companyDatabasesMade = true;
            }
            // Clearing all three tables lets tests assert emptiness with Get(""). It also removes
            // rows that DetailsTests and MasterTests leave in the shared database, so Rows[0] of
            // the list is always Alpha.
            BLLVersionLogGlobalFunction.ExecuteQuery("DELETE FROM CompanyGroup; DELETE FROM CompanyGroupDetails; DELETE FROM CompanyGroupMaster;", Execute.NonQuery, master);
            // Both groups name server SRV, but the list joins on database name only, so the server
            // name never decides which rows appear.
            BLLVersionLogGlobalFunction.ExecuteQuery("INSERT INTO CompanyGroup (CompanyGroupName, ServerName, DatabaseName, DatabaseVersion, EntryDateTime) VALUES ('Alpha', 'SRV', 'CompanyA', '5.2.1', '2026-01-01 09:00:00'); INSERT INTO CompanyGroup (CompanyGroupName, ServerName, DatabaseName, DatabaseVersion, EntryDateTime) VALUES ('Beta', 'SRV', 'CompanyB', '5.2.1', '2026-01-02 09:00:00');", Execute.NonQuery, master);
        }

        /// <summary>
        /// The inner join with master..sysdatabases keeps only groups whose database exists and
        /// adds its name and data-file path. The where text is pasted into the SQL as given.
        /// Ordering by group name puts Alpha before Beta.
        /// </summary>
        private DataTable CompanyGroupList(string where = "1 = 1")
        {
            return (DataTable)BLLVersionLogGlobalFunction.ExecuteQuery(@"SELECT CG.CompanyGroupName, CG.EntryDateTime, CG.ServerName, CG.DatabaseName, CG.DatabaseVersion, CG.CreatedStatus, CG.StatusDetails, SD.name, SD.filename
                FROM dbo.CompanyGroup CG INNER JOIN master..sysdatabases SD ON SD.name = CG.DatabaseName WHERE " + where + " ORDER BY CG.CompanyGroupName", Execute.Reader, master);
        }

        /// <summary>
        /// DB_NAME() is the connection's own database, so this returns the data-file path of
        /// whichever database the connection string names.
        /// </summary>
        private static string FileOf(string connectionString)
        {
            return ((DataTable)BLLVersionLogGlobalFunction.ExecuteQuery("SELECT filename FROM master..sysdatabases WHERE name = DB_NAME()", Execute.Reader, connectionString)).Rows[0]["filename"].ToString();
        }

        /// <summary>
        /// Builds the expected status for a company from two parts: the data file's creation time,
        /// rendered by DateTime.ToString in the current culture, and the database name, combined by
        /// GetDatabaseStatus.
        /// </summary>
        private static string Status(string database, string filename)
        {
            return BLLVersionLogGlobalFunction.GetDatabaseStatus(File.GetCreationTime(filename).ToString(), database);
        }

        /// <summary>
        /// Creates an unregistered master row and gives it 15 grace days, 5 system users and 2
        /// users of the other kind. It saves that row before registering, because the registration
        /// reads the counts from the table fetched afresh.
        /// </summary>
        private decimal Register(string key)
        {
            decimal id = DetailsTests.NewMaster(key);
            CompanyGroupMaster licence = new CompanyGroupMaster();
            licence.Fill(BLLCompanyGroupMaster.Get("CGM.CompanyGroupMasterId = " + id).Rows[0]);
            licence.LicenceGraceDays = 15;
            licence.NoOfSystemUser = 5;
            licence.NoOfEspererUser = 2;
            BLLCompanyGroupMaster.InsertOrUpdate(licence);
            // The details table is empty for a new master. The full company list means one details
            // row per company database is expected afterwards.
            BLLCompanyGroupMaster.RegisterKey_New(key, "INV-1", new DateTime(2026, 12, 1), BLLCompanyGroupMaster.Get("CGM.CompanyGroupMasterId = " + id),
                BLLCompanyGroupDetails.Get("CGD.CompanyGroupMasterId = " + id), CompanyGroupList(), master);
            return id;
        }

        [Fact]
        public void Insert_RecordsTheVersionsAndMarksTheCompanyGroup()
        {
            DataTable list = CompanyGroupList("CG.CompanyGroupName = 'Alpha'");
            Assert.True(BLLCompanyGroupDetails.Insert(list, 1, master));

            DataRow row = BLLCompanyGroupDetails.Get("CGD.DatabaseName = 'CompanyA'").Rows[0];
            string status = Status("CompanyA", list.Rows[0]["filename"].ToString());
            // Versions come from the log file names. Update_5.2.1.mdb, the latest entry, gives
            // current version 5.2.1 with its entry time, and Update_5.2.0.mdb gives the previous
            // version.
            Assert.Equal("5.2.1", row["CurrentVersionNo"]);
            Assert.Equal(new DateTime(2026, 3, 1, 10, 0, 0), row["CurrentVersionUpdateDateTime"]);
            Assert.Equal("5.2.0", row["PreviousVersionNo"]);
            Assert.Equal(new DateTime(2026, 2, 1, 10, 0, 0), row["PreviousVersionUpdateDateTime"]);
            // The expected status is recomputed from the file path the list reports, so any change
            // in how GetDatabaseStatus builds the text shows up here.
            Assert.Equal(status, row["DatabaseStatus"]);
            // Without this, both sides being empty would let the equality above pass.
            Assert.NotEqual(string.Empty, status);
            // Insert also writes the status back to the CompanyGroup row, which is read here
            // through a new list.
            Assert.Equal(status, CompanyGroupList("CG.CompanyGroupName = 'Alpha'").Rows[0]["CreatedStatus"]);

            // Alpha gets known StatusDetails. After the next call, made with true as its final
            // argument, the assertion expects Beta to hold Alpha's value.
            BLLVersionLogGlobalFunction.ExecuteQuery("UPDATE CompanyGroup SET StatusDetails = 'DETAILS' WHERE CompanyGroupName = 'Alpha'", Execute.NonQuery, master);
            Assert.True(BLLCompanyGroupDetails.Insert(CompanyGroupList("CG.CompanyGroupName = 'Beta'"), 1, master, true));
            Assert.Equal("DETAILS", CompanyGroupList("CG.CompanyGroupName = 'Beta'").Rows[0]["StatusDetails"]);
        }

        [Fact]
        public void Insert_EmptyCompanyTable_WritesNothing()
        {
            // A where clause of 1 = 0 gives a list with the right columns and no rows. Insert
            // still returns true and writes no details.
            Assert.True(BLLCompanyGroupDetails.Insert(CompanyGroupList("1 = 0"), 1, master));
            Assert.Empty(BLLCompanyGroupDetails.Get("").Rows);
        }

        [Fact]
        public void RegisterKey_New_BindsTheLicenceToThisMachine()
        {
            decimal id = Register("KEY-REG");

            CompanyGroupMaster licence = new CompanyGroupMaster();
            licence.Fill(BLLCompanyGroupMaster.Get("CGM.CompanyGroupMasterId = " + id).Rows[0]);
            // This is the machine serial the licence is bound to. It is checked to be non-empty so
            // the equalities below cannot pass on two empty strings.
            string serial = BLLVersionLogGlobalFunction.GetDSHDDSerialNumber();
            // This is the master data file's creation time, which is expected to be stored as the
            // installation date.
            DateTime installed = File.GetCreationTime(FileOf(master));
            Assert.NotEqual(string.Empty, serial);
            Assert.Equal(serial, licence.HddSerKey);
            // HddSerCMKey is recomputed from the same serial and key, and ConfirmationKey must
            // decrypt back to the key itself.
            Assert.Equal(BLLVersionLogGlobalFunction.GetHddSerCMKey(serial, "KEY-REG"), licence.HddSerCMKey);
            Assert.Equal("KEY-REG", GetCipher.GetSetStatus(licence.ConfirmationKey, CipherMode.Decrypt));
            // Under Mono a file's creation time follows its last write, and datetime keeps 1/300 s.
            DateTime date = licence.DateOfInstallation.Value;
            // Example: a file time read now of 00:00:30 against a stored 00:00:00 gives 30, which
            // is accepted. The file may be written after registration, so up to a minute is
            // allowed. The small negative margin covers rounding of the stored value.
            Assert.InRange((installed - date).TotalSeconds, -0.01, 60);
            // DateTime.ToString drops fractions of a second. So the earlier candidate only gives a
            // different status when rounding moved the stored time across a second boundary.
            Assert.Contains(licence.CreatedStatus, new[] { date, date.AddMilliseconds(-4) }.Select(d => BLLVersionLogGlobalFunction.GetCreatedStatus(d.ToString(), serial)));
            Assert.Equal("INV-1", licence.InvoiceNo);
            Assert.Equal(new DateTime(2026, 12, 1), licence.InvoiceDate);

            DataTable details = BLLCompanyGroupDetails.Get("CGD.CompanyGroupMasterId = " + id);
            // There is one details row per listed company, in list order.
            Assert.Equal(new[] { "CompanyA", "CompanyB" }, details.Rows.Cast<DataRow>().Select(r => r["DatabaseName"].ToString()).ToArray());
            // CompanyB's previous version comes from its own log.
            Assert.Equal("5.2.0", details.Rows[1]["PreviousVersionNo"]);
            foreach (DataRow company in CompanyGroupList().Rows)
            {
                Assert.Equal(Status(company["name"].ToString(), company["filename"].ToString()), company["CreatedStatus"]);
                string statusDetails = GetCipher.GetSetStatus(company["StatusDetails"].ToString(), CipherMode.Decrypt);
                // The decrypted text holds the grace days set in Register and today's date, and
                // ends with the user counts 5 and 2, also set there.
                Assert.Contains(";LGD:15;LEFD:" + DateTime.Now.ToString("yyyyMMdd") + ";", statusDetails);
                Assert.EndsWith(";SU:5;EU:2", statusDetails);
            }
        }

        [Fact]
        public void RegisterKey_New_MissingMasterFile_ChangesNothing()
        {
            decimal id = DetailsTests.NewMaster("KEY-NOFILE");
            // A new database whose data file is then deleted. Its connection string goes to
            // RegisterKey_New in place of the master connection.
            string unfiled = db.ConnectionString("Unfiled");
            BLLVersionLogGlobalFunction.ExecuteQuery("CREATE DATABASE Unfiled", Execute.NonQuery, master);
            File.Delete(FileOf(unfiled));

            BLLCompanyGroupMaster.RegisterKey_New("KEY-NOFILE", "INV-2", DateTime.Today, BLLCompanyGroupMaster.Get("CGM.CompanyGroupMasterId = " + id),
                BLLCompanyGroupDetails.Get("CGD.CompanyGroupMasterId = " + id), CompanyGroupList(), unfiled);

            // Nothing is bound: the serial stays empty, no details rows exist, and Alpha's
            // CreatedStatus stays empty, so no partial result remains.
            Assert.Equal(string.Empty, BLLCompanyGroupMaster.Get("CGM.CompanyGroupMasterId = " + id).Rows[0]["HddSerKey"]);
            Assert.Empty(BLLCompanyGroupDetails.Get("").Rows);
            Assert.Equal(string.Empty, CompanyGroupList().Rows[0]["CreatedStatus"]);
        }

        [Fact]
        public void SurrenderLicence_ClearsTheBindingAndKeepsTheKey()
        {
            decimal id = Register("KEY-SURRENDER");

            BLLCompanyGroupMaster.SurrenderLicence(BLLCompanyGroupMaster.Get("CGM.CompanyGroupMasterId = " + id), CompanyGroupList(), master);

            // Surrender removes every details row of the master.
            Assert.Empty(BLLCompanyGroupDetails.Get("CGD.CompanyGroupMasterId = " + id).Rows);
            CompanyGroupMaster licence = new CompanyGroupMaster();
            licence.Fill(BLLCompanyGroupMaster.Get("CGM.CompanyGroupMasterId = " + id).Rows[0]);
            // The five binding fields become empty strings and both dates become null. The key,
            // the user count and the grace days set in Register are kept.
            Assert.Equal(new[] { "", "", "", "", "" }, new[] { licence.HddSerKey, licence.HddSerCMKey, licence.ConfirmationKey, licence.CreatedStatus, licence.InvoiceNo });
            Assert.Null(licence.DateOfInstallation);
            Assert.Null(licence.InvoiceDate);
            Assert.Equal("KEY-SURRENDER", licence.CMLicenceKey);
            Assert.Equal((short)5, licence.NoOfSystemUser);
            Assert.Equal((short)15, licence.LicenceGraceDays);
            // Each company group loses both its status and its encrypted details.
            foreach (DataRow company in CompanyGroupList().Rows)
            {
                Assert.Equal(string.Empty, company["CreatedStatus"]);
                Assert.Equal(string.Empty, company["StatusDetails"]);
            }
        }
    }
}
