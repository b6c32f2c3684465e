using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Management;

namespace VersionLog
{
    /// <summary>
    /// Shared settings and helpers of the module: connection strings set by the caller, query
    /// execution, the log, file dates, the disk serial and the encoded statuses.
    /// </summary>
    public static class BLLVersionLogGlobalFunction
    {
        #region Connection Strings

        /// <summary>
        /// Connection string of the module's database, opened by the DAL.
        /// </summary>
        public static string ConnectionString { get; set; }

        /// <summary>
        /// Connection string of the master database, used for the log of PropertyBase and the user values.
        /// </summary>
        public static string MmDbConnectionString { get; set; }

        #endregion

        #region Query

        /// <summary>
        /// Execute the SQL on the given database. Reader gives a DataTable, NonQuery the rows affected and Scalar the first value.
        /// </summary>
        public static object ExecuteQuery(string sql, Execute mode, string connectionString, params SqlParameter[] parameters)
        {
            try
            {
                using (SqlConnection sqlConn = new SqlConnection(connectionString))
                using (SqlCommand sqlCmd = new SqlCommand(sql, sqlConn))
                {
                    sqlCmd.Parameters.AddRange(parameters);
                    sqlConn.Open();
                    switch (mode)
                    {
                        case Execute.Reader:
                            DataTable dt = new DataTable();
                            dt.Load(sqlCmd.ExecuteReader());
                            return dt;
                        case Execute.NonQuery:
                            return sqlCmd.ExecuteNonQuery();
                        default:
                            return sqlCmd.ExecuteScalar();
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Append the message with its category and time to the log table of the given database.
        /// </summary>
        public static void WriteLog(string message, string category, string connectionString)
        {
            try
            {
                ExecuteQuery("INSERT INTO dbo.VersionLogDetails (LogMessage, LogCategory, LogDateTime) VALUES (@logMessage, @logCategory, @logDateTime)", Execute.NonQuery, connectionString,
                    new SqlParameter("@logMessage", message), new SqlParameter("@logCategory", category), new SqlParameter("@logDateTime", DateTime.Now));
            }
            catch
            {
                throw;
            }
        }

        #endregion

        #region File Dates

        /// <summary>
        /// Creation time of the master database's file, whose path the server gives in master..sysdatabases.
        /// </summary>
        public static void GetMMCrDate(string connectionString, ref DateTime date)
        {
            try
            {
                DataTable dt = (DataTable)ExecuteQuery("SELECT filename FROM master..sysdatabases WHERE name = DB_NAME()", Execute.Reader, connectionString);
                GetDBCreatedDate(dt.Rows[0]["filename"].ToString(), connectionString, ref date);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Creation time of the database file. A missing file gives 01/01/1601.
        /// </summary>
        public static void GetDBCreatedDate(string fileName, string connectionString, ref DateTime date)
        {
            try
            {
                date = File.GetCreationTime(fileName);
            }
            catch
            {
                throw;
            }
        }

        #endregion

        #region Machine And Status

        /// <summary>
        /// Serial number of this machine's disk through WMI.
        /// </summary>
        public static string GetDSHDDSerialNumber()
        {
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_PhysicalMedia");
                foreach (ManagementObject oDisk in searcher.Get())
                {
                    if (oDisk["SerialNumber"] != null)
                    {
                        return oDisk["SerialNumber"].ToString().Trim();
                    }
                }
                return string.Empty;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Created status of this installation, from its date and the disk serial.
        /// </summary>
        public static string GetCreatedStatus(string installDate, string hddSerialNo)
        {
            return GetStatus(installDate, hddSerialNo);
        }

        /// <summary>
        /// Status of a company database, from its creation date and name.
        /// </summary>
        public static string GetDatabaseStatus(string createdDate, string databaseName)
        {
            return GetStatus(createdDate, databaseName);
        }

        /// <summary>
        /// Key that binds the licence key to the disk serial.
        /// </summary>
        public static string GetHddSerCMKey(string hddSerialNo, string licenceKey)
        {
            return GetStatus(hddSerialNo, licenceKey);
        }

        /// <summary>
        /// Both values encoded together; an empty value gives an empty status.
        /// </summary>
        private static string GetStatus(string first, string second)
        {
            if (string.IsNullOrEmpty(first) || string.IsNullOrEmpty(second))
            {
                return string.Empty;
            }
            return GetCipher.GetSetStatus(first + "|" + second, CipherMode.Encrypt);
        }

        #endregion

        #region CompanyGroup

        /// <summary>
        /// Store the encoded status details in the CompanyGroup rows that hold a created status.
        /// </summary>
        public static void StatusDetailsSet(string statusDetails, string connectionString)
        {
            try
            {
                ExecuteQuery("UPDATE dbo.CompanyGroup SET StatusDetails = @statusDetails WHERE CreatedStatus <> ''", Execute.NonQuery, connectionString,
                    new SqlParameter("@statusDetails", GetCipher.GetSetStatus(statusDetails, CipherMode.Encrypt)));
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Clear the created status of the CompanyGroup row of each listed company database.
        /// </summary>
        public static void RemoveMMCGStatus(DataTable companyGroupList, string connectionString)
        {
            try
            {
                foreach (DataRow rowDatabase in companyGroupList.Rows)
                {
                    ExecuteQuery("UPDATE dbo.CompanyGroup SET CreatedStatus = '' WHERE CompanyGroupName = @companyGroupName AND ServerName = @serverName AND DatabaseName = @databaseName", Execute.NonQuery, connectionString,
                        new SqlParameter("@companyGroupName", rowDatabase["CompanyGroupName"].ToString()),
                        new SqlParameter("@serverName", rowDatabase["ServerName"].ToString()),
                        new SqlParameter("@databaseName", rowDatabase["DatabaseName"].ToString()));
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Clear the user values (the status details) of every CompanyGroup row in the master database.
        /// </summary>
        public static void RemoveUserVAL()
        {
            try
            {
                ExecuteQuery("UPDATE dbo.CompanyGroup SET StatusDetails = ''", Execute.NonQuery, MmDbConnectionString);
            }
            catch
            {
                throw;
            }
        }

        #endregion
    }
}
