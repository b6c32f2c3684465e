/*
 * Stores and reads company group detail records through SQL Server stored procedures. Each public
 * method opens its own connection from BLLVersionLogGlobalFunction.ConnectionString, stores it and
 * a fresh command in the class-wide static fields, runs one procedure and closes the connection
 * before returning. The write methods run inside a read-uncommitted transaction, which is
 * committed on success or rolled back when an exception occurs, and the exception is then
 * rethrown. The read method uses no transaction and returns the rows as a DataTable.
 */
namespace VersionLog
{
    using System;
    using System.Data;
    using System.Data.SqlClient;

    public static class DALCompanyGroupDetails
    {
        /// <summary>
        /// Gets a new connection at the start of every method, so after a call it still points at
        /// that call's closed connection.
        /// </summary>
        private static SqlConnection sqlConn;
        /// <summary>
        /// Every method replaces this with a new command, so parameters added in one call never
        /// carry into the next.
        /// </summary>
        private static SqlCommand sqlCmd = new SqlCommand();
        /// <summary>
        /// Only the write methods assign this, so during a read it still holds the last write's
        /// finished transaction.
        /// </summary>
        private static SqlTransaction sqlTran;

        /// <summary>
        /// Sends mode and every property of companyGroupDetails to the insert/update procedure in a
        /// single transaction. How mode is interpreted is up to the procedure; this code only
        /// passes it along.
        /// </summary>
        public static void InsertOrUpdate(CompanyGroupDetails companyGroupDetails, string mode)
        {
            try
            {
                sqlConn = new SqlConnection(BLLVersionLogGlobalFunction.ConnectionString);
                if (sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Open();
                // Enlisting the command in this transaction lets the catch block undo the
                // procedure's changes.
                sqlTran = sqlConn.BeginTransaction(IsolationLevel.ReadUncommitted);
                sqlCmd = new SqlCommand();
                sqlCmd.Connection = sqlConn;
                sqlCmd.Transaction = sqlTran;
                sqlCmd.CommandType = CommandType.StoredProcedure;
                sqlCmd.CommandText = "CMSP_CompanyGroupDetailsInsertUpdate";

                sqlCmd.Parameters.AddWithValue("@mode", mode);

                #region PARAMETERIZED VALUES

                sqlCmd.Parameters.AddWithValue("@companyGroupDetailsId", companyGroupDetails.CompanyGroupDetailsId);
                sqlCmd.Parameters.AddWithValue("@companyGroupMasterId", companyGroupDetails.CompanyGroupMasterId);
                sqlCmd.Parameters.AddWithValue("@companyGroupName", companyGroupDetails.CompanyGroupName);
                sqlCmd.Parameters.AddWithValue("@companyGroupCreatedDateTime", companyGroupDetails.CompanyGroupCreatedDateTime);
                sqlCmd.Parameters.AddWithValue("@hddSerKey", companyGroupDetails.HddSerKey);
                sqlCmd.Parameters.AddWithValue("@databaseName", companyGroupDetails.DatabaseName);
                sqlCmd.Parameters.AddWithValue("@databaseCreatedDateTime", companyGroupDetails.DatabaseCreatedDateTime);
                sqlCmd.Parameters.AddWithValue("@databaseStatus", companyGroupDetails.DatabaseStatus);
                sqlCmd.Parameters.AddWithValue("@currentVersionNo", companyGroupDetails.CurrentVersionNo);
                sqlCmd.Parameters.AddWithValue("@currentVersionUpdateDateTime", companyGroupDetails.CurrentVersionUpdateDateTime);
                sqlCmd.Parameters.AddWithValue("@previousVersionNo", companyGroupDetails.PreviousVersionNo);
                sqlCmd.Parameters.AddWithValue("@previousVersionUpdateDateTime", companyGroupDetails.PreviousVersionUpdateDateTime);
                sqlCmd.Parameters.AddWithValue("@isVersionUpdateStarted", companyGroupDetails.IsVersionUpdateStarted);

                #endregion PARAMETERIZED VALUES

                // An id of 0 means a new row. The procedure's first result value becomes the
                // object's id, so if it returns 15 the caller's object ends up with id 15. If no
                // row comes back, Convert.ToDecimal(null) gives 0 and the id stays 0. Any other id
                // runs the procedure without reading a result.
                if (companyGroupDetails.CompanyGroupDetailsId == 0)
                {
                    companyGroupDetails.CompanyGroupDetailsId = Convert.ToDecimal(sqlCmd.ExecuteScalar());
                }
                else if (companyGroupDetails.CompanyGroupDetailsId != 0)
                {
                    sqlCmd.ExecuteNonQuery();
                }
                // Commit must come before Close, because closing a connection with a pending
                // transaction rolls that transaction back.
                sqlTran.Commit();
                sqlConn.Close();
            }
            catch (Exception)
            {
                // A committed or rolled-back transaction has a null Connection. This check
                // therefore skips Rollback when the failure happened after Commit, or when Open
                // failed and sqlTran still holds an older, finished transaction.
                if (sqlTran != null && sqlTran.Connection != null)
                {
                    sqlTran.Rollback();
                }
                if (sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                // A bare throw keeps the original exception and its stack trace for the caller.
                throw;
            }
        }

        /// <summary>
        /// Update Status
        /// </summary>
        /// <param name="UpdateProcessState"></param>
        public static bool UpdateStatus(string UpdateProcessState, string CompanyGroupName, string DatabaseName, string CurrentVersionNo, string PreviousVersionNo)
        {
            // Runs the version-status procedure with the five strings and returns the bit the
            // procedure assigns to @IsUpdateStateDone.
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
                sqlCmd.CommandText = "CMSP_CompanyGroupDetailsVersionUpdateStatus";

                sqlCmd.Parameters.AddWithValue("@UpdateProcessState", UpdateProcessState);
                sqlCmd.Parameters.AddWithValue("@CompanyGroupName", CompanyGroupName);
                sqlCmd.Parameters.AddWithValue("@DatabaseName", DatabaseName);
                sqlCmd.Parameters.AddWithValue("@CurrentVersionNo", CurrentVersionNo);
                sqlCmd.Parameters.AddWithValue("@PreviousVersionNo", PreviousVersionNo);

                // This is an output bit parameter that starts as false. After ExecuteNonQuery, its
                // Value holds whatever the procedure set.
                sqlCmd.Parameters.Add("@IsUpdateStateDone", System.Data.SqlDbType.Bit);
                sqlCmd.Parameters["@IsUpdateStateDone"].Direction = System.Data.ParameterDirection.Output;
                sqlCmd.Parameters["@IsUpdateStateDone"].IsNullable = false;
                sqlCmd.Parameters["@IsUpdateStateDone"].Value = false;

                sqlCmd.UpdatedRowSource = UpdateRowSource.OutputParameters;

                sqlCmd.ExecuteNonQuery();
                sqlTran.Commit();
                sqlConn.Close();

                // The output value stays on the parameter after Commit and Close. If the procedure
                // leaves it NULL, Convert.ToBoolean(DBNull) throws InvalidCastException. Because
                // Commit has already cleared the transaction, the catch block only closes the
                // connection and rethrows.
                return Convert.ToBoolean(sqlCmd.Parameters["@IsUpdateStateDone"].Value);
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
        /// Delete Company List
        /// </summary>
        /// <param name="companyGroupDetailsId"></param>
        public static void Delete(decimal companyGroupDetailsId)
        {
            // Deletes one detail row by id inside a transaction. The affected-row count from
            // ExecuteNonQuery is discarded, so a missing id is not reported.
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
                sqlCmd.CommandText = "CMSP_CompanyGroupDetailsDelete";
                sqlCmd.Parameters.AddWithValue("@companyGroupDetailsId", companyGroupDetailsId);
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
        /// Get Company List By Search String
        /// </summary>
        /// <param name="searchCondition"></param>
        /// <returns></returns>
        public static DataTable Get(string searchCondition)
        {
            // The procedure decides how searchCondition is used. The text goes in as a parameter
            // value, not as SQL.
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
                sqlCmd.CommandText = "CMSP_CompanyGroupDetailsGet";

                sqlCmd.Parameters.AddWithValue("@searchCondition", searchCondition);

                #region Load Data

                dt.TableName = "CompanyGroupDetails";
                // The columns come from the procedure's result set. PropertyBase.Fill can copy a
                // row into a CompanyGroupDetails by matching column names to property names.
                dt.Load(sqlCmd.ExecuteReader());

                #endregion

                sqlConn.Close();
                return dt;
            }

            catch
            {
                // No transaction exists on this path, so failure handling only closes the
                // connection before rethrowing.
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
