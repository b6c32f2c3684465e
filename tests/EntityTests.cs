/*
 * Database-free checks of the cipher round trip and of Fill, which copies a DataRow into a
 * CompanyGroupMaster by column name.
 */
using System;
using System.Data;
using Xunit;

namespace VersionLog.Tests
{
    public class EntityTests
    {
        [Fact]
        public void GetSetStatus_DecryptOfEncrypt_GivesTheTextBack()
        {
            string text = "LCD:20261213;LGD:15;LEFD:20261213;SU:5;EU:2";
            string encoded = GetCipher.GetSetStatus(text, CipherMode.Encrypt);
            // Requiring a different encoding makes an identity transform fail.
            Assert.NotEqual(text, encoded);
            Assert.Equal(text, GetCipher.GetSetStatus(encoded, CipherMode.Decrypt));
        }

        [Fact]
        public void Fill_TakesValuesByColumnName_AndDBNullAsEmptyOrNull()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("CompanyGroupMasterId", typeof(long));
            dt.Columns.Add("CMLicenceKey", typeof(string));
            dt.Columns.Add("HddSerKey", typeof(string));
            dt.Columns.Add("NoOfSystemUser", typeof(int));
            dt.Columns.Add("InvoiceDate", typeof(DateTime));
            dt.Columns.Add("NotAProperty", typeof(string));
            dt.Columns.Add("LicenceTo", typeof(string));
            // The row mixes DBNull in a string and a date column, an extra column, and column
            // types that differ from the properties.
            dt.Rows.Add(7L, "KEY-1", DBNull.Value, 5, DBNull.Value, "x", "Someone");

            // Values set beforehand show that Fill overwrites them.
            CompanyGroupMaster master = new CompanyGroupMaster { HddSerKey = "old", InvoiceDate = DateTime.Now, LicenceTo = null };
            master.Fill(dt.Rows[0]);

            // The long 7 becomes a decimal, the int 5 a short, the DBNull string an empty string
            // and the DBNull date null.
            Assert.Equal(7m, master.CompanyGroupMasterId);
            Assert.Equal("KEY-1", master["CMLicenceKey"]);
            Assert.Equal(string.Empty, master.HddSerKey);
            Assert.Equal((short)5, master.NoOfSystemUser);
            Assert.Null(master.InvoiceDate);
            // Columns without a matching property are skipped.
            Assert.False(master.Contains("NotAProperty"));
            Assert.Equal("Someone", master.LicenceTo);
        }
    }
}
