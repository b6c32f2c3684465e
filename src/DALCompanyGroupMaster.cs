/*
 * Stores and reads company group master records, and master records together with their details,
 * through SQL Server stored procedures. Every method builds its own connection from
 * BLLVersionLogGlobalFunction.ConnectionString in static fields shared by the whole class, runs
 * one procedure and closes the connection. Writes are wrapped in a read-uncommitted transaction;
 * on an exception it is rolled back, the connection is closed and the exception is rethrown. Reads
 * return the result set as a named DataTable. MasterDetailsInsertUpdate sends whole master and
 * detail tables in one call, so both are saved or rolled back together.
 */
namespace VersionLog
{
    using System;
    using System.Data;
    using System.Data.SqlClient;

    public static class DALCompanyGroupMaster
    {
        /// <summary>
        /// Each method overwrites this at its start; between calls it holds the last call's closed
        /// connection.
        /// </summary>
        private static SqlConnection sqlConn;
        /// <summary>
        /// Each method replaces this with a new command, so its parameter collection always starts
        /// empty.
        /// </summary>
        private static SqlCommand sqlCmd = new SqlCommand();
        /// <summary>
        /// Only the write methods assign this. Reads leave the previous transaction in place, and
        /// the write catch blocks look at it through its Connection property.
        /// </summary>
        private static SqlTransaction sqlTran;

        /// <summary>
        /// Passes mode and all master properties to the insert/update procedure. An id of 0 is
        /// treated as an insert: the procedure's returned key is written back into
        /// companyGroupMasterId. Any other id runs as an update with no result read.
        /// </summary>
        public static void InsertOrUpdate(CompanyGroupMaster companyGroupMaster, string mode)
        {
            try
            {
                sqlConn = new SqlConnection(BLLVersionLogGlobalFunction.ConnectionString);
                if (sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Open();
                // Read-uncommitted isolation is applied to everything the procedure runs within
                // this call.
                sqlTran = sqlConn.BeginTransaction(IsolationLevel.ReadUncommitted);
                sqlCmd = new SqlCommand();
                sqlCmd.Connection = sqlConn;
                sqlCmd.Transaction = sqlTran;
                sqlCmd.CommandType = CommandType.StoredProcedure;
                sqlCmd.CommandText = "CMSP_CompanyGroupMasterInsertUpdate";

                sqlCmd.Parameters.AddWithValue("@mode", mode);

                #region PARAMETERIZED VALUES

                sqlCmd.Parameters.AddWithValue("@companyGroupMasterId", companyGroupMaster.CompanyGroupMasterId);
                sqlCmd.Parameters.AddWithValue("@hddSerKey", companyGroupMaster.HddSerKey);
                sqlCmd.Parameters.AddWithValue("@cMLicenceKey", companyGroupMaster.CMLicenceKey);
                sqlCmd.Parameters.AddWithValue("@hddSerCMKey", companyGroupMaster.HddSerCMKey);
                sqlCmd.Parameters.AddWithValue("@confirmationKey", companyGroupMaster.ConfirmationKey);
                sqlCmd.Parameters.AddWithValue("@noOfSystemUser", companyGroupMaster.NoOfSystemUser);
                sqlCmd.Parameters.AddWithValue("@noOfEspererUser", companyGroupMaster.NoOfEspererUser);
                sqlCmd.Parameters.AddWithValue("@dateOfInstallation", companyGroupMaster.DateOfInstallation);
                sqlCmd.Parameters.AddWithValue("@versionGraceDays", companyGroupMaster.VersionGraceDays);
                sqlCmd.Parameters.AddWithValue("@licenceGraceDays", companyGroupMaster.LicenceGraceDays);
                sqlCmd.Parameters.AddWithValue("@isDisableUpdate", companyGroupMaster.IsDisableUpdate);
                sqlCmd.Parameters.AddWithValue("@isDisableLicence", companyGroupMaster.IsDisableLicence);
                sqlCmd.Parameters.AddWithValue("@invoiceNo", companyGroupMaster.InvoiceNo);
                sqlCmd.Parameters.AddWithValue("@invoiceDate", companyGroupMaster.InvoiceDate);
                sqlCmd.Parameters.AddWithValue("@createdStatus", companyGroupMaster.CreatedStatus);
                sqlCmd.Parameters.AddWithValue("@licenceTo", companyGroupMaster.LicenceTo);

                #endregion PARAMETERIZED VALUES

                // For example, a master built with id 0 for which the procedure returns 8 leaves
                // this method with CompanyGroupMasterId 8. A null scalar converts to 0.
                if (companyGroupMaster.CompanyGroupMasterId == 0)
                {
                    companyGroupMaster.CompanyGroupMasterId = Convert.ToDecimal(sqlCmd.ExecuteScalar());
                }
                else if (companyGroupMaster.CompanyGroupMasterId != 0)
                {
                    sqlCmd.ExecuteNonQuery();
                }
                // Committing before Close matters, because closing with an open transaction rolls
                // it back.
                sqlTran.Commit();
                sqlConn.Close();
            }
            catch (Exception)
            {
                // Rollback is attempted only while the transaction is still live. After Commit, or
                // if Open failed and sqlTran is an older, finished transaction, Connection is null
                // and the rollback is skipped.
                if (sqlTran != null && sqlTran.Connection != null)
                {
                    sqlTran.Rollback();
                }
                if (sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                throw;
            }
        }

        /// <summary>
        /// Delete Company Details
        /// </summary>
        /// <param name="companyGroupMasterId"></param>
        public static void Delete(decimal companyGroupMasterId)
        {
            // Deletes one master row by id in a transaction. The row count is ignored, so an id
            // that matches nothing still returns normally.
            try
            {
                sqlConn = new SqlConnection(BLLVersionLogGlobalFunction.ConnectionString);
                if (sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Open();
                sqlTran = sqlConn.BeginTransaction(IsolationLevel.ReadUncommitted);
                sqlCmd = new SqlCommand();
                sqlCmd.Connection = sqlConn;
                sqlCmd.Transaction = sqlTran;
                sqlCmd.CommandType = CommandType.StoredProcedure;
                sqlCmd.CommandText = "CMSP_CompanyGroupMasterDelete";
                sqlCmd.Parameters.AddWithValue("@companyGroupMasterId", companyGroupMasterId);
                sqlCmd.ExecuteNonQuery();
                sqlTran.Commit();
                sqlConn.Close();
            }
            catch (Exception)
            {
                if (sqlTran != null && sqlTran.Connection != null)
                {
                    sqlTran.Rollback();
                }
                if (sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                throw;
            }
        }


        /// <summary>
        /// Saves the master and detail tables in one procedure call and one transaction, so a
        /// failure in either rolls back both. isUpdateCompanyGroupDetails is passed through for the
        /// procedure to act on.
        /// </summary>
        public static void MasterDetailsInsertUpdate(DataTable dtCompanyGroupMaster, DataTable dtCompanyGroupDetails,bool isUpdateCompanyGroupDetails)
        {
            try
            {
                sqlConn = new SqlConnection(BLLVersionLogGlobalFunction.ConnectionString);
                if (sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Open();
                sqlTran = sqlConn.BeginTransaction(IsolationLevel.ReadUncommitted);
                sqlCmd = new SqlCommand();
                sqlCmd.Connection = sqlConn;
                sqlCmd.Transaction = sqlTran;
                sqlCmd.CommandType = CommandType.StoredProcedure;
                sqlCmd.CommandText = "CMSP_CompanyGroupMasterDetailsInsertUpdate";
                // AddWithValue with a DataTable creates a table-valued (Structured) parameter. SQL
                // Server maps its columns by position, so each table's column order must match the
                // table type the procedure declares.
                sqlCmd.Parameters.AddWithValue("@dtCompanyGroupMaster", dtCompanyGroupMaster);
                sqlCmd.Parameters.AddWithValue("@dtCompanyGroupDetails", dtCompanyGroupDetails);
                sqlCmd.Parameters.AddWithValue("@isUpdateCompanyGroupDetails", isUpdateCompanyGroupDetails);
                
                
                // Nothing is returned. Any key generated by the procedure is not read back into
                // the DataTables.
                sqlCmd.ExecuteNonQuery();
                sqlTran.Commit();
                sqlConn.Close();
            }
            catch (Exception)
            {
                if (sqlTran != null && sqlTran.Connection != null)
                {
                    sqlTran.Rollback();
                }
                if (sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                // Rethrown after the rollback and close, so the caller sees the original
                // exception.
                throw;
            }
        }
        /// <summary>
        /// Get Company Details By SearchString
        /// </summary>
        /// <param name="searchCondition"></param>
        /// <param name="isSearchForCreatedStatus"></param>
        /// <returns></returns>
        public static DataTable Get(string searchCondition, bool isSearchForCreatedStatus)
        {
            // searchCondition and isSearchForCreatedStatus are only passed as parameter values;
            // the procedure decides which rows they select.
            DataTable dt = new DataTable();
            try
            {
                sqlConn = new SqlConnection(BLLVersionLogGlobalFunction.ConnectionString);
                if (sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Open();
                sqlCmd = new SqlCommand();
                sqlCmd.Connection = sqlConn;
                sqlCmd.CommandType = CommandType.StoredProcedure;
                sqlCmd.CommandText = "CMSP_CompanyGroupMasterGet";
                sqlCmd.Parameters.AddWithValue("@searchCondition", searchCondition);
                sqlCmd.Parameters.AddWithValue("@isSearchForCreatedStatus", isSearchForCreatedStatus);

                #region Load Data

                dt.TableName = "CompanyGroupMaster";
                // This table is named CompanyGroupMaster. Its columns come from the procedure's
                // result set and can be copied into a CompanyGroupMaster object with
                // PropertyBase.Fill.
                dt.Load(sqlCmd.ExecuteReader());

                #endregion

                sqlConn.Close();
                return dt;
            }

            catch
            {
                // Read path: there is no transaction to roll back, so only the connection is
                // closed before rethrowing.
                if (sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                throw;
            }
            finally
            {
                dt.Dispose();
            }
        }

        /// <summary>
        /// Master Details Get
        /// </summary>
        /// <param name="createdStatus"></param>
        /// <param name="databaseName"></param>
        /// <param name="databaseStatus"></param>
        /// <returns></returns>
        public static DataTable MasterDetailsGet(string createdStatus, string databaseName, string databaseStatus)
        {
            // Returns joined master and detail rows, filtered by the procedure on createdStatus,
            // databaseName and databaseStatus. The table is named CompanyGroupMasterDetails.
            DataTable dt = new DataTable();
            try
            {
                sqlConn = new SqlConnection(BLLVersionLogGlobalFunction.ConnectionString);
                if (sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Open();
                sqlCmd = new SqlCommand();
                sqlCmd.Connection = sqlConn;
                sqlCmd.CommandType = CommandType.StoredProcedure;
                sqlCmd.CommandText = "CMSP_CompanyGroupMasterDetailsGet";
                sqlCmd.Parameters.AddWithValue("@createdStatus", createdStatus);
                sqlCmd.Parameters.AddWithValue("@databaseName", databaseName);
                sqlCmd.Parameters.AddWithValue("@databaseStatus", databaseStatus);

                #region Load Data

                dt.TableName = "CompanyGroupMasterDetails";
                // DataTable.Load reads the whole result into the table before the connection is
                // closed below.
                dt.Load(sqlCmd.ExecuteReader());

                #endregion

                sqlConn.Close();
                return dt;
            }

            catch
            {
                if (sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                throw;
            }
            finally
            {
                dt.Dispose();
            }
        }
    }
}
