/*
 * One round trip of a CompanyGroupMaster row: insert by key, read, update and delete.
 */
using System;
using System.Data;
using Xunit;

namespace VersionLog.Tests
{
    [Collection("SqlServer")]
    public class MasterTests
    {
        public MasterTests(SqlServerFixture db)
        {
        }

        [Fact]
        public void Master_InsertGetUpdateDelete()
        {
            Assert.True(BLLCompanyGroupMaster.Insert("KEY-MASTER"));
            DataTable dt = BLLCompanyGroupMaster.Get("CGM.CMLicenceKey = 'KEY-MASTER'");
            Assert.Equal(1, dt.Rows.Count);
            CompanyGroupMaster master = new CompanyGroupMaster();
            master.Fill(dt.Rows[0]);
            // The id comes from the database and is positive.
            Assert.True(master.CompanyGroupMasterId > 0);
            Assert.Null(master.DateOfInstallation);
            // With true as the second argument the new row is left out. After the update below,
            // the same call returns it.
            Assert.Empty(BLLCompanyGroupMaster.Get("CGM.CMLicenceKey = 'KEY-MASTER'", true).Rows);

            master.CreatedStatus = "STATUS";
            master.NoOfSystemUser = 3;
            master.InvoiceDate = new DateTime(2026, 1, 2, 3, 4, 5);
            BLLCompanyGroupMaster.InsertOrUpdate(master);
            dt = BLLCompanyGroupMaster.Get("CGM.CompanyGroupMasterId = " + master.CompanyGroupMasterId, true);
            Assert.Equal(1, dt.Rows.Count);
            // NoOfSystemUser is read back as short, and the date keeps its seconds.
            Assert.Equal((short)3, dt.Rows[0]["NoOfSystemUser"]);
            Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), dt.Rows[0]["InvoiceDate"]);

            BLLCompanyGroupMaster.Delete(master.CompanyGroupMasterId);
            Assert.Empty(BLLCompanyGroupMaster.Get("CGM.CompanyGroupMasterId = " + master.CompanyGroupMasterId).Rows);
        }
    }
}
