/*
 * Business-layer wrapper for CompanyGroupDetails records: saves go to the data access layer as an
 * insert or an update depending on the Id, and delete and search calls pass through unchanged.
 * Insert builds one details record from the first row of a company-group table. It reads that
 * company database's own DBVersionUpdateLog to fill the current and previous version numbers and
 * dates, saves the record through InsertOrUpdate, and then writes the computed created status onto
 * the matching row of the master CompanyGroup table. SqlText and SqlName escape values for the
 * dynamic SQL built here and in BLLCompanyGroupMaster.
 */
using System;
using System.Linq;
using System.Data;

namespace VersionLog
{
    /// <summary>
    /// Stateless: every method is static and works only on its parameters and the connection string
    /// it is given.
    /// </summary>
    public static class BLLCompanyGroupDetails
    {
        /// <summary>
        /// Insert / Update specified object into the database using the Data Access Layer
        /// </summary>
        public static void InsertOrUpdate(CompanyGroupDetails oCompanyGroupDetails)
        {
            try
            {
                // An Id of 0 marks a new record and selects "Insert"; a positive Id selects
                // "Update". A negative Id matches neither branch, so nothing is written and no
                // error is raised.
                if (oCompanyGroupDetails.CompanyGroupDetailsId == 0)
                {
                    DALCompanyGroupDetails.InsertOrUpdate(oCompanyGroupDetails, "Insert");
                }
                else if (oCompanyGroupDetails.CompanyGroupDetailsId > 0)
                {
                    DALCompanyGroupDetails.InsertOrUpdate(oCompanyGroupDetails, "Update");
                }
            }
            catch
            {
                // The bare rethrow passes the data-layer exception to the caller unchanged.
                throw;
            }
        }

        /// <summary>
        /// Insert specified object into the database using the Data Access Layer
        /// </summary>
        public static bool Insert(DataTable dtCompanyGroup, decimal companyGroupMasterId, string LocalDBConnectingString, bool isNewCompanyAdd = false)
        {
            try
            {
                // An empty table skips all work but still returns true; only the first row is ever
                // read, even when more rows are present.
                if (dtCompanyGroup.Rows.Count > 0)
                {
                    #region Version No.
                    String strSQL = String.Empty;
                    // Picks the newest log entry whose FileName contains the row's
                    // DatabaseVersion; ORDER BY 1 DESC sorts on DBVersionUpdateLogId. The version
                    // is the text after the first underscore with ".mdb" removed, so a FileName of
                    // "Upd_5.2.1.mdb" yields "5.2.1". The database name goes through SqlName and
                    // the version through SqlText because both are spliced into the text.
                    strSQL = @"SELECT TOP 1 DBVersionUpdateLogId,Replace(substring(FileName, CHARINDEX('_',FileName,1) + 1, 50),'.mdb','') AS CurrentVersionNo,
                                    EntryDateTime AS CurrentVersionUpdateDateTime,FileName
                                    FROM " + SqlName(dtCompanyGroup.Rows[0]["name"].ToString()) + @"..DBVersionUpdateLog
                                    WHERE FileName LIKE '%" + SqlText(dtCompanyGroup.Rows[0]["DatabaseVersion"].ToString()) + @"%'
                                    ORDER BY 1 DESC";
                    DataTable dtDBVersionUpdateLogEQVersion = (DataTable)BLLVersionLogGlobalFunction.ExecuteQuery(strSQL, Execute.Reader, LocalDBConnectingString);

                    // Same query with NOT LIKE: the newest log entry for any other version, which
                    // becomes the previous version.
                    strSQL = @"SELECT TOP 1 DBVersionUpdateLogId,Replace(substring(FileName, CHARINDEX('_',FileName,1) + 1, 50),'.mdb','') AS PreviousVersionNo,
                                    EntryDateTime AS PreviousVersionUpdateDateTime,FileName
                                    FROM " + SqlName(dtCompanyGroup.Rows[0]["name"].ToString()) + @"..DBVersionUpdateLog
                                    WHERE FileName NOT LIKE '%" + SqlText(dtCompanyGroup.Rows[0]["DatabaseVersion"].ToString()) + @"%'
                                    ORDER BY 1 DESC";
                    DataTable dtDBVersionUpdateLogNotEQVersion = (DataTable)BLLVersionLogGlobalFunction.ExecuteQuery(strSQL, Execute.Reader, LocalDBConnectingString);
                    #endregion

                    #region Database Created DateTime.
                    DateTime dtCreatedDateTime = new DateTime();
                    // GetDBCreatedDate fills dtCreatedDateTime through ref from the row's
                    // "filename" column; if it does not assign it, the value stays
                    // default(DateTime).
                    BLLVersionLogGlobalFunction.GetDBCreatedDate(dtCompanyGroup.Rows[0]["filename"].ToString(), LocalDBConnectingString, ref dtCreatedDateTime);
                    #endregion

                    //Create New Record of CompanyGroupDetails
                    BLLVersionLogGlobalFunction.WriteLog("Create New obj CompanyGroupDetails", "", LocalDBConnectingString);
                    CompanyGroupDetails oCompanyGroupDetails = new CompanyGroupDetails();

                    //Set Data in CompanyGroupDetails
                    BLLVersionLogGlobalFunction.WriteLog("Set Data in obj.", "", LocalDBConnectingString);
                    // Id 0 makes the later InsertOrUpdate call take the insert path.
                    oCompanyGroupDetails.CompanyGroupDetailsId = 0;
                    oCompanyGroupDetails.CompanyGroupMasterId = companyGroupMasterId;
                    oCompanyGroupDetails.CompanyGroupName = dtCompanyGroup.Rows[0]["CompanyGroupName"].ToString();
                    oCompanyGroupDetails.CompanyGroupCreatedDateTime = Convert.ToDateTime(dtCompanyGroup.Rows[0]["EntryDateTime"]);
                    oCompanyGroupDetails.HddSerKey = BLLVersionLogGlobalFunction.GetDSHDDSerialNumber();
                    oCompanyGroupDetails.DatabaseName = dtCompanyGroup.Rows[0]["name"].ToString();
                    oCompanyGroupDetails.DatabaseCreatedDateTime = dtCreatedDateTime;
                    // The status is computed from the created date's ToString(), whose text
                    // depends on the current culture, and from the database name; the same string
                    // is later written to the master CompanyGroup row.
                    string CreatedStatus = BLLVersionLogGlobalFunction.GetDatabaseStatus(oCompanyGroupDetails.DatabaseCreatedDateTime.ToString(), oCompanyGroupDetails.DatabaseName);
                    oCompanyGroupDetails.DatabaseStatus = CreatedStatus;  // Database Status
                    //Current Version No
                    if (dtDBVersionUpdateLogEQVersion != null && dtDBVersionUpdateLogEQVersion.Rows.Count > 0)
                    {
                        // A matching log row whose derived version is empty falls back to the
                        // group's DatabaseVersion and EntryDateTime, the same values used when no
                        // row matched at all.
                        oCompanyGroupDetails.CurrentVersionNo = dtDBVersionUpdateLogEQVersion.Rows[0]["CurrentVersionNo"].ToString().Length == 0 ? dtCompanyGroup.Rows[0]["DatabaseVersion"].ToString() : dtDBVersionUpdateLogEQVersion.Rows[0]["CurrentVersionNo"].ToString();
                        oCompanyGroupDetails.CurrentVersionUpdateDateTime = dtDBVersionUpdateLogEQVersion.Rows[0]["CurrentVersionNo"].ToString().Length == 0 ? Convert.ToDateTime(dtCompanyGroup.Rows[0]["EntryDateTime"]) : Convert.ToDateTime(dtDBVersionUpdateLogEQVersion.Rows[0]["CurrentVersionUpdateDateTime"]);
                    }
                    else
                    {
                        oCompanyGroupDetails.CurrentVersionNo = dtCompanyGroup.Rows[0]["DatabaseVersion"].ToString();
                        oCompanyGroupDetails.CurrentVersionUpdateDateTime = Convert.ToDateTime(dtCompanyGroup.Rows[0]["EntryDateTime"]);
                    }

                    //Previous Version No
                    if (dtDBVersionUpdateLogNotEQVersion != null && dtDBVersionUpdateLogNotEQVersion.Rows.Count > 0)
                    {
                        // The previous version falls back to the current values just set, so with
                        // no other-version log entry both pairs are equal; the Current fields must
                        // therefore be assigned before this block.
                        oCompanyGroupDetails.PreviousVersionNo = dtDBVersionUpdateLogNotEQVersion.Rows[0]["PreviousVersionNo"].ToString().Length == 0 ? oCompanyGroupDetails.CurrentVersionNo : dtDBVersionUpdateLogNotEQVersion.Rows[0]["PreviousVersionNo"].ToString();
                        oCompanyGroupDetails.PreviousVersionUpdateDateTime = dtDBVersionUpdateLogNotEQVersion.Rows[0]["PreviousVersionNo"].ToString().Length == 0 ? oCompanyGroupDetails.CurrentVersionUpdateDateTime : Convert.ToDateTime(dtDBVersionUpdateLogNotEQVersion.Rows[0]["PreviousVersionUpdateDateTime"]);
                    }
                    else
                    {
                        oCompanyGroupDetails.PreviousVersionNo = oCompanyGroupDetails.CurrentVersionNo;
                        oCompanyGroupDetails.PreviousVersionUpdateDateTime = oCompanyGroupDetails.CurrentVersionUpdateDateTime;
                    }

                    oCompanyGroupDetails.IsVersionUpdateStarted = false;

                    //Insert CompanyGroupDetails
                    BLLVersionLogGlobalFunction.WriteLog("Insert Data in CompanyGroupDetails.", "", LocalDBConnectingString);
                    // The id is still 0 here, so this always inserts a new details record.
                    InsertOrUpdate(oCompanyGroupDetails);

                    //Update CreateStatus in CompanyGroup on MunimMaster Database
                    BLLVersionLogGlobalFunction.WriteLog("Update Data for CompanyGroup '" + oCompanyGroupDetails.CompanyGroupName + "'  in MunimMaster.dbo.CompanyGroup.", "", LocalDBConnectingString);
                    // Both branches set CreatedStatus only on rows whose CreatedStatus is still
                    // empty, matched by group name, server and database name. For a newly added
                    // company, the row also copies StatusDetails from the first row that has both
                    // StatusDetails and CreatedStatus set.
                    if (isNewCompanyAdd)
                    {
                        strSQL = @"
                        UPDATE MunimMaster.dbo.CompanyGroup 
                        SET CreatedStatus = N'" + SqlText(CreatedStatus) + @"'
                            ,StatusDetails = (SELECT TOP 1 StatusDetails FROM MunimMaster..CompanyGroup WHERE StatusDetails <> '' AND CreatedStatus <> '')
                        WHERE CompanyGroupName = '" + SqlText(oCompanyGroupDetails.CompanyGroupName) + @"'
                        AND ServerName = '" + SqlText(dtCompanyGroup.Rows[0]["ServerName"].ToString()) + @"' 
                        AND DatabaseName = '" + SqlText(dtCompanyGroup.Rows[0]["DatabaseName"].ToString()) + @"' 
                        AND CreatedStatus = ''";
                    }
                    else
                    {
                        strSQL = @"
                        UPDATE MunimMaster.dbo.CompanyGroup 
                        SET CreatedStatus = N'" + SqlText(CreatedStatus) + @"'  
                        WHERE CompanyGroupName = '" + SqlText(oCompanyGroupDetails.CompanyGroupName) + @"' 
                        AND ServerName = '" + SqlText(dtCompanyGroup.Rows[0]["ServerName"].ToString()) + @"' 
                        AND DatabaseName = '" + SqlText(dtCompanyGroup.Rows[0]["DatabaseName"].ToString()) + @"' 
                        AND CreatedStatus = ''";
                    }
                    // The non-query result is ignored; the method returns true whenever no
                    // exception is thrown.
                    BLLVersionLogGlobalFunction.ExecuteQuery(strSQL, Execute.NonQuery, LocalDBConnectingString);
                }

                return true;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Update the following infromation on the database by CompanyGroupName, DatabaseName, UpdateProcessState
        /// CurrentVersionNo, PreviousVersionNo
        /// </summary>
        public static bool UpdateStatus(string UpdateProcessState, string CompanyGroupName, string DatabaseName, string CurrentVersionNo, string PreviousVersionNo)
        {
            try
            {
                // All five filters and values pass straight to the data layer, and its result is
                // returned as is.
                return DALCompanyGroupDetails.UpdateStatus(UpdateProcessState, CompanyGroupName, DatabaseName, CurrentVersionNo, PreviousVersionNo);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Delete the record from the database by CompanyGroupDetailsId
        /// </summary>
        public static void Delete(decimal CompanyGroupDetailsId)
        {
            try
            {
                DALCompanyGroupDetails.Delete(CompanyGroupDetailsId);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Select record from the database 
        /// </summary>
        public static DataTable Get(string searchCondition)
        {
            try
            {
                // searchCondition is passed on as raw SQL text, so callers must escape literal
                // values themselves, as SurrenderLicence does with SqlText.
                return DALCompanyGroupDetails.Get(searchCondition);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Escape a value for use inside a quoted SQL string literal
        /// </summary>
        internal static string SqlText(string value)
        {
            // Doubling each single quote keeps the value inside one T-SQL string literal; for
            // example, "O'Neil" becomes "O''Neil". Null becomes an empty string so the
            // concatenation never fails.
            return value == null ? string.Empty : value.Replace("'", "''");
        }

        /// <summary>
        /// Quote a database name for use as an SQL identifier
        /// </summary>
        internal static string SqlName(string value)
        {
            // Wraps the name in square brackets and doubles any closing bracket, so "Co]1" becomes
            // "[Co]]1]"; null yields "[]".
            return "[" + (value ?? string.Empty).Replace("]", "]]") + "]";
        }
    }
}
