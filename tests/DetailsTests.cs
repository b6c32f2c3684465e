/*
 * Tests CompanyGroupDetails reads and writes, the Start and Finish update status, and the save of
 * a master with its details, against the shared server. No test removes what it writes, so each
 * one uses its own licence key and database name. NewMaster is also called from CompanyTests.
 * Details builds its filter by pasting the quoted database name into the text.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Xunit;

namespace VersionLog.Tests
{
    [Collection("SqlServer")]
    public class DetailsTests
    {
        /// <summary>
        /// Membership in the SqlServer collection makes xUnit create the fixture, which sets the
        /// static connection strings, before these tests run. The parameter is not kept.
        /// </summary>
        public DetailsTests(SqlServerFixture db)
        {
        }

        /// <summary>
        /// Inserts a master row for the key and reads its id back by that key. With a key already
        /// in the table, Rows[0] may be an older row.
        /// </summary>
        internal static decimal NewMaster(string key)
        {
            BLLCompanyGroupMaster.Insert(key);
            return Convert.ToDecimal(BLLCompanyGroupMaster.Get("CGM.CMLicenceKey = '" + key + "'").Rows[0]["CompanyGroupMasterId"]);
        }

        private static void NewDetail(decimal masterId, string company, string database)
        {
            // No details id is set, so this inserts. The version fields give the update tests a
            // known starting point.
            BLLCompanyGroupDetails.InsertOrUpdate(new CompanyGroupDetails
            {
                CompanyGroupMasterId = masterId,
                CompanyGroupName = company,
                DatabaseName = database,
                CurrentVersionNo = "5.2.1",
                CurrentVersionUpdateDateTime = new DateTime(2026, 3, 1),
                PreviousVersionNo = "5.2.0"
            });
        }

        private static DataTable Details(string database)
        {
            return BLLCompanyGroupDetails.Get("CGD.DatabaseName = '" + database + "'");
        }

        [Fact]
        public void Details_InsertGetUpdateDelete()
        {
            NewDetail(NewMaster("KEY-DETAILS"), "Details", "DB_DETAILS");
            DataTable dt = Details("DB_DETAILS");
            Assert.Equal(1, dt.Rows.Count);
            CompanyGroupDetails details = new CompanyGroupDetails();
            details.Fill(dt.Rows[0]);
            Assert.Equal("5.2.1", details.CurrentVersionNo);
            Assert.Equal(new DateTime(2026, 3, 1), details.CurrentVersionUpdateDateTime);
            // Fields that NewDetail leaves unset come back as null.
            Assert.Null(details.DatabaseCreatedDateTime);

            details.CurrentVersionNo = "5.2.2";
            // Fill copied the row's id, so this call updates the existing row instead of adding
            // one.
            BLLCompanyGroupDetails.InsertOrUpdate(details);
            Assert.Equal("5.2.2", Details("DB_DETAILS").Rows[0]["CurrentVersionNo"]);

            BLLCompanyGroupDetails.Delete(details.CompanyGroupDetailsId);
            Assert.Empty(Details("DB_DETAILS").Rows);
        }

        [Fact]
        public void Details_RepeatedCalls_GiveTheirConnectionBack()
        {
            decimal id = NewMaster("KEY-POOL");
            string connectionString = BLLVersionLogGlobalFunction.ConnectionString;
            // The pool holds one connection and connecting times out after three seconds. If any
            // call kept its connection, the next call would fail, so the calls below pass only if
            // each one gives its connection back.
            BLLVersionLogGlobalFunction.ConnectionString = connectionString + ";Max Pool Size=1;Connect Timeout=3";
            try
            {
                NewDetail(id, "Pool", "DB_POOL");
                DataTable dt = Details("DB_POOL");
                Assert.True(BLLCompanyGroupDetails.UpdateStatus("Start", "Pool", "DB_POOL", "", ""));
                BLLCompanyGroupDetails.Delete(Convert.ToDecimal(dt.Rows[0]["CompanyGroupDetailsId"]));
                Assert.Empty(Details("DB_POOL").Rows);
            }
            finally
            {
                // The connection string is restored in finally because it is static and shared by
                // every test in the collection.
                BLLVersionLogGlobalFunction.ConnectionString = connectionString;
            }
        }

        [Fact]
        public void InsertOrUpdate_NegativeId_WritesNothing()
        {
            // A negative id leads to neither an insert nor an update.
            BLLCompanyGroupMaster.InsertOrUpdate(new CompanyGroupMaster { CompanyGroupMasterId = -1, CMLicenceKey = "KEY-NEGATIVE" });
            BLLCompanyGroupDetails.InsertOrUpdate(new CompanyGroupDetails { CompanyGroupDetailsId = -1, DatabaseName = "DB_NEGATIVE" });
            Assert.Empty(BLLCompanyGroupMaster.Get("CGM.CMLicenceKey = 'KEY-NEGATIVE'").Rows);
            Assert.Empty(Details("DB_NEGATIVE").Rows);
        }

        [Fact]
        public void UpdateStatus_StartThenFinish_RecordsTheVersions()
        {
            NewDetail(NewMaster("KEY-STATUS"), "Status", "DB_STATUS");
            // Start marks the row as being updated.
            Assert.True(BLLCompanyGroupDetails.UpdateStatus("Start", "Status", "DB_STATUS", "", ""));
            Assert.Equal(true, Details("DB_STATUS").Rows[0]["IsVersionUpdateStarted"]);

            // Finish takes the new and previous version numbers, clears the flag and dates the
            // update now.
            Assert.True(BLLCompanyGroupDetails.UpdateStatus("Finish", "Status", "DB_STATUS", "5.2.2", "5.2.1"));
            DataRow row = Details("DB_STATUS").Rows[0];
            Assert.Equal(false, row["IsVersionUpdateStarted"]);
            Assert.Equal("5.2.2", row["CurrentVersionNo"]);
            Assert.Equal("5.2.1", row["PreviousVersionNo"]);
            // The previous date is the current date the row had before Finish, as NewDetail set
            // it.
            Assert.Equal(new DateTime(2026, 3, 1), row["PreviousVersionUpdateDateTime"]);
            // Checked against the clock with a five-minute margin.
            Assert.True((DateTime)row["CurrentVersionUpdateDateTime"] > DateTime.Now.AddMinutes(-5));
        }

        [Fact]
        public void UpdateStatus_SecondStart_IsRefused()
        {
            NewDetail(NewMaster("KEY-START2"), "Start2", "DB_START2");
            Assert.True(BLLCompanyGroupDetails.UpdateStatus("Start", "Start2", "DB_START2", "", ""));
            // While a start is pending, a second Start returns false.
            Assert.False(BLLCompanyGroupDetails.UpdateStatus("Start", "Start2", "DB_START2", "", ""));
        }

        [Fact]
        public void MasterDetailsInsertUpdate_SavesMasterAndNewDetails()
        {
            decimal id = NewMaster("KEY-SAVE");
            DataTable master = BLLCompanyGroupMaster.Get("CGM.CompanyGroupMasterId = " + id);
            master.Rows[0]["HddSerKey"] = "HDD-SAVE";
            DataTable details = Details("DB_SAVE");
            // Values follow the column order of the details table, and id 0 makes this a new row.
            details.Rows.Add(0, id, "Save", DateTime.Today, "HDD-SAVE", "DB_SAVE", DateTime.Today, "S", "5.2.1", DateTime.Today, "5.2.0", DateTime.Today, false);

            BLLCompanyGroupMaster.MasterDetailsInsertUpdate(master, details);

            Assert.Equal("HDD-SAVE", BLLCompanyGroupMaster.Get("CGM.CompanyGroupMasterId = " + id).Rows[0]["HddSerKey"]);
            // The inserted detail is tied to the given master id.
            Assert.Equal(id, Details("DB_SAVE").Rows[0]["CompanyGroupMasterId"]);
        }

        [Fact]
        public void MasterDetailsInsertUpdate_ChangesExistingDetailsOnlyWithTheFlag()
        {
            decimal id = NewMaster("KEY-FLAG");
            NewDetail(id, "Flag", "DB_FLAG");
            DataTable master = BLLCompanyGroupMaster.Get("CGM.CompanyGroupMasterId = " + id);
            DataTable details = Details("DB_FLAG");
            details.Rows[0]["CurrentVersionNo"] = "9.9.9";

            // Without the flag, an existing details row keeps its stored version even though the
            // table passed in changed it.
            BLLCompanyGroupMaster.MasterDetailsInsertUpdate(master, details, false);
            Assert.Equal("5.2.1", Details("DB_FLAG").Rows[0]["CurrentVersionNo"]);

            BLLCompanyGroupMaster.MasterDetailsInsertUpdate(master, details, true);
            DataTable saved = Details("DB_FLAG");
            // With the flag, the row is updated in place and not added a second time.
            Assert.Equal(1, saved.Rows.Count);
            Assert.Equal("9.9.9", saved.Rows[0]["CurrentVersionNo"]);
        }

        [Fact]
        public void MasterDetailsInsertUpdate_FailingCall_ThrowsAndRollsBack()
        {
            decimal id = NewMaster("KEY-ROLLBACK");
            DataTable master = BLLCompanyGroupMaster.Get("CGM.CompanyGroupMasterId = " + id);
            master.Rows[0]["HddSerKey"] = "CHANGED";
            DataTable details = Details("DB_ROLLBACK");
            // A row with only its ids set makes the details write throw.
            DataRow row = details.NewRow();
            row["CompanyGroupDetailsId"] = 0;
            row["CompanyGroupMasterId"] = id;
            details.Rows.Add(row);

            Assert.Throws<SqlException>(() => BLLCompanyGroupMaster.MasterDetailsInsertUpdate(master, details));
            // The master change made in the same call is undone by the failure.
            Assert.Equal(string.Empty, BLLCompanyGroupMaster.Get("CGM.CompanyGroupMasterId = " + id).Rows[0]["HddSerKey"]);
        }

        [Fact]
        public void MasterDetailsGet_FiltersByDatabaseList()
        {
            decimal id = NewMaster("KEY-LIST");
            NewDetail(id, "List", "DB_LISTA");
            NewDetail(id, "List", "DB_LISTB");
            NewDetail(id, "List", "DB_LISTC");

            // The second argument is a comma-separated list of database names, and only those rows
            // come back. A first argument of NO-SUCH-STATUS leaves no rows.
            DataTable dt = BLLCompanyGroupMaster.MasterDetailsGet("", "DB_LISTA,DB_LISTC", "");
            Assert.Equal(new[] { "DB_LISTA", "DB_LISTC" }, new[] { dt.Rows[0]["DatabaseName"], dt.Rows[1]["DatabaseName"] });
            Assert.Equal("KEY-LIST", dt.Rows[0]["CMLicenceKey"]);
            Assert.Empty(BLLCompanyGroupMaster.MasterDetailsGet("NO-SUCH-STATUS", "DB_LISTA", "").Rows);
        }
    }
}
