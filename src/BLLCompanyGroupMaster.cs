/*
 * Business-layer operations for the CompanyGroupMaster record and the licence it carries, with
 * plain insert, update, delete and query calls forwarded to DALCompanyGroupMaster and an Id of 0
 * meaning insert. RegisterKey_New stamps each master row with the disk serial, derived keys,
 * install date and created status, then builds one CompanyGroupDetails row per company database
 * from that database's version log. It saves master and details together, writes statuses to the
 * master CompanyGroup table and finally sets a StatusDetails string built from the master's
 * limits. SurrenderLicence works in reverse: it clears statuses and user values, deletes matching
 * details records and blanks the licence fields on the master before saving it. Both log each step
 * through WriteLog and rethrow after logging a failure.
 */
using System;
using System.Linq;
using System.Data;
using System.Management;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Security.AccessControl;
using System.Security.Principal;

namespace VersionLog
{
    /// <summary>
    /// Stateless static class; it borrows SqlText and SqlName from BLLCompanyGroupDetails for all
    /// of its dynamic SQL.
    /// </summary>
    public static class BLLCompanyGroupMaster
    {
        /// <summary>
        /// Insert / Update specified object into the database using the Data Access Layer
        /// </summary>
        public static void InsertOrUpdate(CompanyGroupMaster oCompanyGroupMaster)
        {
            try
            {
                // Id 0 selects "Insert" and a positive Id selects "Update"; a negative Id writes
                // nothing and raises no error.
                if (oCompanyGroupMaster.CompanyGroupMasterId == 0)
                {
                    DALCompanyGroupMaster.InsertOrUpdate(oCompanyGroupMaster, "Insert");
                }
                else if (oCompanyGroupMaster.CompanyGroupMasterId > 0)
                {
                    DALCompanyGroupMaster.InsertOrUpdate(oCompanyGroupMaster, "Update");
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Insert specified object into the database using the Data Access Layer
        /// </summary>
        public static bool Insert(string CMLicenceKey)
        {
            try
            {

                // The new master has Id 0, so it takes the insert path. Only the licence key is
                // supplied; the other keys, counts and grace days start empty, zero or null, and
                // CreatedStatus stays empty until RegisterKey_New fills it. Returns true unless
                // the save throws.
                InsertOrUpdate(new CompanyGroupMaster
                {
                    CompanyGroupMasterId = 0,
                    HddSerKey = string.Empty,
                    CMLicenceKey = CMLicenceKey,
                    HddSerCMKey = string.Empty,
                    ConfirmationKey = "",
                    NoOfSystemUser = 0,
                    NoOfEspererUser = 0,
                    DateOfInstallation = null,
                    VersionGraceDays = 0,
                    LicenceGraceDays = 0,
                    IsDisableUpdate = false,
                    IsDisableLicence = false,
                    InvoiceNo = string.Empty,
                    InvoiceDate = null,
                    CreatedStatus = string.Empty,
                    LicenceTo = string.Empty
                });
                return true;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Delete the record from the database by CompanyGroupMasterId
        /// </summary>
        public static void Delete(decimal companyGroupMasterId)
        {
            try
            {
                // The Id is passed unchanged; what happens to linked details records is left to
                // the data layer.
                DALCompanyGroupMaster.Delete(companyGroupMasterId);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Insert / Update Company Group Master and Corresponding Details. If Company Group Details data need to update then make the 3rd parameter <see langword="true"/> 
        /// </summary>
        public static void MasterDetailsInsertUpdate(DataTable dtCompanyGroupMaster, DataTable dtCompanyGroupDetails, bool isUpdateCompanyGroupDetails = false)
        {
            try
            {
                // Both tables and the flag pass through unchanged; RegisterKey_New calls this with
                // false.
                DALCompanyGroupMaster.MasterDetailsInsertUpdate(dtCompanyGroupMaster, dtCompanyGroupDetails, isUpdateCompanyGroupDetails);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Select record from the database 
        /// </summary>
        public static DataTable Get(string searchCondition, bool isSearchForCreatedStatus = false)
        {
            try
            {
                // isSearchForCreatedStatus defaults to false and is passed on together with the
                // raw condition text.
                return DALCompanyGroupMaster.Get(searchCondition, isSearchForCreatedStatus);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Select Master and Corresponding Details. If Database Name has more than one then insert with "," 
        /// Ex:: "Test,Test1"
        /// </summary>
        public static DataTable MasterDetailsGet(string createdStatus, string databaseName, string databaseStatus)
        {
            try
            {
                // All three filters are handed to the data layer unchanged, including any
                // comma-joined list of database names.
                return DALCompanyGroupMaster.MasterDetailsGet(createdStatus, databaseName, databaseStatus);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Register the licence key for Master and Corresponding Details.
        /// </summary>
        /// <param name="dtCompanyGroupMaster">dtCompanyGroupMaster</param>
        /// <param name="dtCompanyGroupDetails">dtCompanyGroupDetails</param>
        /// <param name="LocalDBConnectingString">LocalDBConnectingString</param>
        public static void RegisterKey_New(string LicenceKey, string InvoiceNo, DateTime InvoiceDate, DataTable dtCompanyGroupMaster, DataTable dtCompanyGroupDetails, DataTable dtCompanyGroupList, string LocalDBConnectingString)
        {
            #region Current Month Date Created
            // dateInstall starts as default(DateTime) and is filled through ref by GetMMCrDate
            // inside the try block.
            DateTime dateInstall = new DateTime();
            #endregion

            string CreatedStatus = String.Empty;

            try
            {
                //Get Date MM DateTime
                BLLVersionLogGlobalFunction.GetMMCrDate(LocalDBConnectingString, ref dateInstall);

                //Continue only if Current Month Date has been found
                if (dateInstall.ToString("dd/MM/yyyy") != "01/01/1601")
                {
                    //Hdd Serial No
                    String strHddSerNo = BLLVersionLogGlobalFunction.GetDSHDDSerialNumber();

                    //Created Status
                    CreatedStatus = BLLVersionLogGlobalFunction.GetCreatedStatus(dateInstall.ToString(), strHddSerNo);

                    // Work continues only when GetMMCrDate produced a date other than the one
                    // compared above and GetCreatedStatus returned a non-empty status; otherwise
                    // the method returns without changing any table or database.
                    if (CreatedStatus.Length > 0)
                    {

                        #region Master Part Work
                        //Set Data Master Table
                        foreach (DataRow oRow in dtCompanyGroupMaster.Rows)
                        {
                            // Every master row receives the same values, but later code reads only
                            // Rows[0] for the Id, grace days and user counts.
                            BLLVersionLogGlobalFunction.WriteLog("Set Data in CompanyGroupMaster", "Version Log", LocalDBConnectingString);

                            //SET DATA CompanyGroupMaster Save Call Reflection
                            oRow["HddSerKey"] = strHddSerNo;
                            // HddSerCMKey is derived from the disk serial together with the
                            // licence key, and ConfirmationKey from the licence key through
                            // GetCipher in Encrypt mode, so both change whenever LicenceKey
                            // changes.
                            oRow["HddSerCMKey"] = BLLVersionLogGlobalFunction.GetHddSerCMKey(strHddSerNo, LicenceKey);
                            oRow["ConfirmationKey"] = GetCipher.GetSetStatus(LicenceKey, CipherMode.Encrypt);
                            oRow["DateOfInstallation"] = dateInstall;
                            oRow["CreatedStatus"] = CreatedStatus;
                            oRow["InvoiceNo"] = InvoiceNo;
                            oRow["InvoiceDate"] = InvoiceDate;
                        }

                        // AcceptChanges commits the edits into the rows' current values and resets
                        // their RowState to Unchanged before the table is handed to
                        // MasterDetailsInsertUpdate.
                        dtCompanyGroupMaster.AcceptChanges();

                        #endregion

                        #region Details Part Work
                        //Loop For Company Database
                        string strStatus = string.Empty;

                        BLLVersionLogGlobalFunction.WriteLog("Database Count for Update:" + dtCompanyGroupList.Rows.Count.ToString(), "Version Log", LocalDBConnectingString);
                        // One details row is built per company database in the list. The list row
                        // itself also receives the computed CreatedStatus, which the UPDATE loop
                        // further down reads back.
                        foreach (DataRow rowDatabase in dtCompanyGroupList.Rows)
                        {
                            BLLVersionLogGlobalFunction.WriteLog("Create DateRow for <" + rowDatabase["CompanyGroupName"].ToString() + ">", "Version Log", LocalDBConnectingString);
                            #region Version No.
                            // Same pair of queries as in BLLCompanyGroupDetails.Insert: the newest
                            // log entry whose FileName contains this database's version, and then
                            // the newest one that does not. The version is the text after the
                            // first underscore with ".mdb" removed.
                            String strSQL = @"SELECT TOP 1 DBVersionUpdateLogId,Replace(substring(FileName, CHARINDEX('_',FileName,1) + 1, 50),'.mdb','') AS CurrentVersionNo,
                                    EntryDateTime AS CurrentVersionUpdateDateTime,FileName
                                    FROM " + BLLCompanyGroupDetails.SqlName(rowDatabase["name"].ToString()) + @"..DBVersionUpdateLog
                                    WHERE FileName LIKE '%" + BLLCompanyGroupDetails.SqlText(rowDatabase["DatabaseVersion"].ToString()) + @"%'
                                    ORDER BY 1 DESC";
                            DataTable dtDBVersionUpdateLogEQVersion = (DataTable)BLLVersionLogGlobalFunction.ExecuteQuery(strSQL, Execute.Reader, LocalDBConnectingString);

                            strSQL = @"SELECT TOP 1 DBVersionUpdateLogId,Replace(substring(FileName, CHARINDEX('_',FileName,1) + 1, 50),'.mdb','') AS PreviousVersionNo,
                                    EntryDateTime AS PreviousVersionUpdateDateTime,FileName
                                    FROM " + BLLCompanyGroupDetails.SqlName(rowDatabase["name"].ToString()) + @"..DBVersionUpdateLog
                                    WHERE FileName NOT LIKE '%" + BLLCompanyGroupDetails.SqlText(rowDatabase["DatabaseVersion"].ToString()) + @"%'
                                    ORDER BY 1 DESC";
                            DataTable dtDBVersionUpdateLogNotEQVersion = (DataTable)BLLVersionLogGlobalFunction.ExecuteQuery(strSQL, Execute.Reader, LocalDBConnectingString);
                            #endregion

                            #region Database Created DateTime.
                            DateTime dtCreatedDateTime = new DateTime();
                            // Filled through ref from the list row's "filename"; if it is not
                            // assigned, the status below is computed from default(DateTime).
                            BLLVersionLogGlobalFunction.GetDBCreatedDate(rowDatabase["filename"].ToString(), LocalDBConnectingString, ref dtCreatedDateTime);

                            //Database Status
                            strStatus = BLLVersionLogGlobalFunction.GetDatabaseStatus(dtCreatedDateTime.ToString(), rowDatabase["name"].ToString());
                            // Storing the status on the list row is what lets the second loop
                            // write it to the master CompanyGroup table after the save.
                            rowDatabase["CreatedStatus"] = strStatus;
                            #endregion

                            //Create Company Group Detail Row 
                            DataRow rowCompanyGroupDetails = dtCompanyGroupDetails.NewRow();

                            //SET DATA CompanyGroupDetails Save Call Reflection
                            rowCompanyGroupDetails["CompanyGroupDetailsId"] = 0;
                            // Every details row links to the first master row's Id, so
                            // dtCompanyGroupMaster must already hold that Id before registration.
                            rowCompanyGroupDetails["CompanyGroupMasterId"] = dtCompanyGroupMaster.Rows[0]["companyGroupMasterId"];
                            rowCompanyGroupDetails["CompanyGroupName"] = rowDatabase["CompanyGroupName"].ToString();
                            rowCompanyGroupDetails["CompanyGroupCreatedDateTime"] = Convert.ToDateTime(rowDatabase["EntryDateTime"]);
                            rowCompanyGroupDetails["HddSerKey"] = strHddSerNo;
                            rowCompanyGroupDetails["DatabaseName"] = rowDatabase["name"].ToString();
                            rowCompanyGroupDetails["DatabaseCreatedDateTime"] = dtCreatedDateTime;
                            rowCompanyGroupDetails["DatabaseStatus"] = strStatus;  // Database Status
                            //Current Version No
                            if (dtDBVersionUpdateLogEQVersion != null && dtDBVersionUpdateLogEQVersion.Rows.Count > 0)
                            {
                                // An empty derived version, or no matching log row at all, falls
                                // back to the list row's DatabaseVersion and EntryDateTime.
                                rowCompanyGroupDetails["CurrentVersionNo"] = dtDBVersionUpdateLogEQVersion.Rows[0]["CurrentVersionNo"].ToString().Length == 0 ? rowDatabase["DatabaseVersion"].ToString() : dtDBVersionUpdateLogEQVersion.Rows[0]["CurrentVersionNo"].ToString();
                                rowCompanyGroupDetails["CurrentVersionUpdateDateTime"] = dtDBVersionUpdateLogEQVersion.Rows[0]["CurrentVersionNo"].ToString().Length == 0 ? Convert.ToDateTime(rowDatabase["EntryDateTime"]) : Convert.ToDateTime(dtDBVersionUpdateLogEQVersion.Rows[0]["CurrentVersionUpdateDateTime"]);
                            }
                            else
                            {
                                rowCompanyGroupDetails["CurrentVersionNo"] = rowDatabase["DatabaseVersion"].ToString();
                                rowCompanyGroupDetails["CurrentVersionUpdateDateTime"] = Convert.ToDateTime(rowDatabase["EntryDateTime"]);
                            }

                            //Previous Version No
                            if (dtDBVersionUpdateLogNotEQVersion != null && dtDBVersionUpdateLogNotEQVersion.Rows.Count > 0)
                            {
                                // Unlike BLLCompanyGroupDetails.Insert, the previous version falls
                                // back to the list row's DatabaseVersion and EntryDateTime rather
                                // than to the current values; the two agree only when the current
                                // block also fell back.
                                rowCompanyGroupDetails["PreviousVersionNo"] = dtDBVersionUpdateLogNotEQVersion.Rows[0]["PreviousVersionNo"].ToString().Length == 0 ? rowDatabase["DatabaseVersion"].ToString() : dtDBVersionUpdateLogNotEQVersion.Rows[0]["PreviousVersionNo"].ToString();
                                rowCompanyGroupDetails["PreviousVersionUpdateDateTime"] = dtDBVersionUpdateLogNotEQVersion.Rows[0]["PreviousVersionNo"].ToString().Length == 0 ? Convert.ToDateTime(rowDatabase["EntryDateTime"]) : Convert.ToDateTime(dtDBVersionUpdateLogNotEQVersion.Rows[0]["PreviousVersionUpdateDateTime"]);
                            }
                            else
                            {
                                rowCompanyGroupDetails["PreviousVersionNo"] = rowDatabase["DatabaseVersion"].ToString();
                                rowCompanyGroupDetails["PreviousVersionUpdateDateTime"] = Convert.ToDateTime(rowDatabase["EntryDateTime"]);
                            }

                            rowCompanyGroupDetails["IsVersionUpdateStarted"] = false;

                            // NewRow only creates a row with the table's schema; it joins
                            // dtCompanyGroupDetails once it is added here.
                            dtCompanyGroupDetails.Rows.Add(rowCompanyGroupDetails);
                        }

                        // As with the master table, the new rows become Unchanged before the save.
                        dtCompanyGroupDetails.AcceptChanges();

                        //Insert Or Update Data into Master and Details
                        MasterDetailsInsertUpdate(dtCompanyGroupMaster, dtCompanyGroupDetails, false);

                        // This pass runs only after master and details have been saved. Each
                        // UPDATE sets CreatedStatus on the matching master CompanyGroup row unless
                        // the row already holds that exact value. Unlike
                        // BLLCompanyGroupDetails.Insert, it also overwrites a different non-empty
                        // status.
                        foreach (DataRow rowDatabase in dtCompanyGroupList.Rows)
                        {
                            //Update CreateStatus in CompanyGroup on MunimMaster Database
                            BLLVersionLogGlobalFunction.WriteLog("Update Data for CompanyGroup '" + rowDatabase["CompanyGroupName"].ToString() + "'  in MunimMaster.dbo.CompanyGroup.", "", LocalDBConnectingString);
                            BLLVersionLogGlobalFunction.ExecuteQuery(@"
                            UPDATE MunimMaster.dbo.CompanyGroup 
                            SET CreatedStatus = N'" + BLLCompanyGroupDetails.SqlText(rowDatabase["CreatedStatus"].ToString()) + @"'  
                            WHERE CompanyGroupName = '" + BLLCompanyGroupDetails.SqlText(rowDatabase["CompanyGroupName"].ToString()) + @"' 
                            AND ServerName = '" + BLLCompanyGroupDetails.SqlText(rowDatabase["ServerName"].ToString()) + @"' 
                            AND DatabaseName = '" + BLLCompanyGroupDetails.SqlText(rowDatabase["DatabaseName"].ToString()) + @"' 
                            AND CreatedStatus <> N'" + BLLCompanyGroupDetails.SqlText(rowDatabase["CreatedStatus"].ToString()) + @"'", Execute.NonQuery, LocalDBConnectingString);
                        }

                        #region Reset Status Detail

                        BLLVersionLogGlobalFunction.WriteLog("Set User Related Data.", "", LocalDBConnectingString);
                        // StatusDetails is written only when the list has rows and includes a
                        // StatusDetails column; otherwise registration ends without it.
                        if (dtCompanyGroupList != null && dtCompanyGroupList.Rows.Count > 0 && dtCompanyGroupList.Columns.Contains("StatusDetails"))
                        {
                            // i carries the licence grace days and dt_LicenceExpDate the expiry
                            // value written into StatusDetails.
                            int i = 0;
                            DateTime dt_LicenceExpDate = new DateTime();

                            #region Lagece Count
                            // Because i starts at 0, the first branch runs whenever
                            // LicenceGraceDays is positive, setting i to that value and the expiry
                            // to today. For example, 15 grace days give LGD:15 and LEFD set to
                            // today's yyyyMMdd. A negative value reaches the else-if and is copied
                            // into i.
                            if (i == 0 && (Convert.ToInt32(dtCompanyGroupMaster.Rows[0]["LicenceGraceDays"]) > 0))
                            {
                                i = Convert.ToInt32(dtCompanyGroupMaster.Rows[0]["LicenceGraceDays"]);
                                dt_LicenceExpDate = DateTime.Now.Date;
                            }
                            else if (i != Convert.ToInt32(dtCompanyGroupMaster.Rows[0]["LicenceGraceDays"]))
                            {
                                i = Convert.ToInt32(dtCompanyGroupMaster.Rows[0]["LicenceGraceDays"]);
                            }

                            // Zero grace days replace the expiry with a fixed far-future date
                            // instead of the default DateTime.
                            if (i == 0)
                            {
                                dt_LicenceExpDate = new DateTime(2999, 1, 1);
                            }
                            #endregion

                            // Builds semicolon-separated KEY:value pairs. Today's date and the
                            // expiry are formatted as yyyyMMdd, alongside the grace day count and
                            // IsDisableLicence, VersionGraceDays and both user counts from the
                            // first master row. VLVD, VUPC and VUPL get fixed values.
                            BLLVersionLogGlobalFunction.StatusDetailsSet("LCD:" + DateTime.Now.Date.ToString("yyyyMMdd") + ";LGD:" + i.ToString() + ";LEFD:" + dt_LicenceExpDate.ToString("yyyyMMdd") +
                            ";IDL:" + dtCompanyGroupMaster.Rows[0]["IsDisableLicence"].ToString() + ";VGD:" + dtCompanyGroupMaster.Rows[0]["VersionGraceDays"].ToString() +
                            ";VLVD:29990101;VUPC:0;VUPL:;SU:" + dtCompanyGroupMaster.Rows[0]["NoOfSystemUser"].ToString() + ";EU:" + dtCompanyGroupMaster.Rows[0]["NoOfEspererUser"].ToString(), LocalDBConnectingString);
                        }

                        #endregion

                        #endregion
                    }
                }
            }
            catch (Exception ex)
            {
                // The message is logged under "Exception" before the exception is thrown again to
                // the caller.
                BLLVersionLogGlobalFunction.WriteLog(ex.Message, "Exception", LocalDBConnectingString);
                throw ex;
            }
        }

        /// <summary>
        /// Surrender the licence and reset Master and Corresponding Details.
        /// </summary>
        /// <param name="dtCompanyGroupMaster">dtCompanyGroupMaster</param>
        /// <param name="dtCompanyGroupList">dtCompanyGroupList</param>
        /// <param name="LocalDBConnectingString">LocalDBConnectingString</param>
        public static void SurrenderLicence(DataTable dtCompanyGroupMaster, DataTable dtCompanyGroupList, string LocalDBConnectingString)
        {
            try
            {
                //Create Instance Object For Company Group Master
                CompanyGroupMaster oCompanyGroupMaster = new CompanyGroupMaster();

                BLLVersionLogGlobalFunction.WriteLog("Fill Data in CompanyGroupMaster", "", LocalDBConnectingString);
                // Only the first master row is used; Fill copies it into the object whose Id
                // drives the details lookups and the final update.
                oCompanyGroupMaster.Fill(dtCompanyGroupMaster.Rows[0]);

                //Ramove Status from MMSTATUS That Createed in MunimMaster..CompanyGroup
                BLLVersionLogGlobalFunction.WriteLog("Update Data in CompanyGroup.", "", LocalDBConnectingString);
                // Statuses in the master CompanyGroup table and user values are cleared before any
                // details record is deleted.
                BLLVersionLogGlobalFunction.RemoveMMCGStatus(dtCompanyGroupList, LocalDBConnectingString);

                #region Stoping all Users
                BLLVersionLogGlobalFunction.WriteLog("Set Default User Related Data.", "", LocalDBConnectingString);
                BLLVersionLogGlobalFunction.RemoveUserVAL();
                #endregion

                BLLVersionLogGlobalFunction.WriteLog("Database Count for Delete:" + dtCompanyGroupList.Rows.Count.ToString(), "", LocalDBConnectingString);

                DataTable dtCGD = null;
                // Each list row looks up details records by master Id, group name and database
                // name; only the first match is deleted, and a list row with no match is skipped.
                foreach (DataRow rowDatabase in dtCompanyGroupList.Rows)
                {
                    BLLVersionLogGlobalFunction.WriteLog("Database to Delete = CompanyGroupName ->" + rowDatabase["CompanyGroupName"].ToString() + ", DatabaseName ->" + rowDatabase["DatabaseName"].ToString(), "", LocalDBConnectingString);

                    //Select Data For CompanyGroupMasterId, CompanyGroupName And DatabaseName
                    dtCGD = BLLCompanyGroupDetails.Get("CGD.CompanyGroupMasterId = " + oCompanyGroupMaster.CompanyGroupMasterId.ToString() + " AND CGD.CompanyGroupName = '" + BLLCompanyGroupDetails.SqlText(rowDatabase["CompanyGroupName"].ToString()) + "' AND CGD.DatabaseName = '" + BLLCompanyGroupDetails.SqlText(rowDatabase["DatabaseName"].ToString()) + "'");

                    if (dtCGD != null && dtCGD.Rows.Count > 0)
                    {
                        //Delete CompanyGroupDetails
                        BLLVersionLogGlobalFunction.WriteLog("DELETE Data in CompanyGroupDetails.", "", LocalDBConnectingString);
                        BLLCompanyGroupDetails.Delete(Convert.ToDecimal(dtCGD.Rows[0]["CompanyGroupDetailsId"]));
                    }
                }

                // dtCGD holds the result of the last lookup and stays null when the list is empty.
                if (dtCGD != null)
                {
                    dtCGD.Dispose();
                }

                #region Set Defult Value
                //SET DEFAULT HDDSERKEY IN MASTER
                BLLVersionLogGlobalFunction.WriteLog("Set Data in CompanyGroupMaster", "", LocalDBConnectingString);
                // Only the machine- and invoice-specific fields are blanked. The Id, licence key,
                // user counts and grace days copied by Fill stay as they were, so the master
                // record is kept.
                oCompanyGroupMaster.HddSerKey = String.Empty;

                //SET DEFAULT HDD ID IN MASTER  
                oCompanyGroupMaster.HddSerCMKey = string.Empty;

                //SET DEFAULT CONFIRMATION KEY IN MASTER
                oCompanyGroupMaster.ConfirmationKey = string.Empty;

                oCompanyGroupMaster.DateOfInstallation = null;
                oCompanyGroupMaster.CreatedStatus = String.Empty;

                oCompanyGroupMaster.InvoiceNo = String.Empty;
                oCompanyGroupMaster.InvoiceDate = null;
                #endregion

                //Update CompanyGroupMaster Which is Current Row on CompanyGroupMaster
                BLLVersionLogGlobalFunction.WriteLog("Update Data in CompanyGroupMaster", "", LocalDBConnectingString);
                // The Id comes from the filled row: a positive Id updates the existing master,
                // while an Id of 0 would insert a new one.
                InsertOrUpdate(oCompanyGroupMaster);
            }
            catch (Exception ex)
            {
                BLLVersionLogGlobalFunction.WriteLog(ex.Message, "Exception", LocalDBConnectingString);
                // Logged under "Exception" first, then thrown again so the caller still sees the
                // failure.
                throw ex;
            }
        }
    }
}
