namespace VersionLog
{
    using System;

    /// <summary>
    /// Licence and installation record for a company group. Like CompanyGroupDetails, it is filled
    /// from a DataRow by column name and saved through stored procedure parameters of the same
    /// names.
    /// </summary>
    public class CompanyGroupMaster : PropertyBase
    {
        /// <summary>
        /// Null means no date is recorded. Fill writes null when the column is DBNull.
        /// </summary>
        private DateTime? _dateOfInstallation;
        private string _invoiceNo = string.Empty;
        private DateTime? _invoiceDate;
        private string _hddSerKey = string.Empty;
        /// <summary>
        /// The property is CMLicenceKey. A column spelled with different case still passes
        /// Contains, which ignores case, but GetProperty in Fill does not find it. In that case the
        /// target type comes from the current value, which is non-null only because this field
        /// starts as string.Empty.
        /// </summary>
        private string _cMLicenceKey = string.Empty;
        private string _hddSerCMKey = string.Empty;
        private string _confirmationKey = string.Empty;
        private string _createdStatus = string.Empty;
        private string _licenceTo = string.Empty;

        /// <summary>
        /// Leaves the id at 0, so DALCompanyGroupMaster.InsertOrUpdate treats the object as new and
        /// stores the id the procedure returns.
        /// </summary>
        public CompanyGroupMaster()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CompanyGroupMaster"/> class.
        /// </summary>
        /// <param name="companyGroupMasterId">The company group master id.</param>
        /// <param name="hddSerKey">The HDD ser key.</param>
        /// <param name="cMLicenceKey">The c M licence key.</param>
        /// <param name="hddSerCMKey">The HDD ser CM key.</param>
        /// <param name="confirmationKey">The confirmation key.</param>
        /// <param name="noOfSystemUser">The no of system user.</param>
        /// <param name="noOfEspererUser">The no of esperer user.</param>
        /// <param name="dateOfInstallation">The date of installation.</param>
        /// <param name="versionGraceDays">The version grace days.</param>
        /// <param name="licenceGraceDays">The licence grace days.</param>
        /// <param name="isDisableUpdate">if set to <c>true</c> [is disable update].</param>
        /// <param name="isDisableLicence">if set to <c>true</c> [is disable licence].</param>
        /// <param name="invoiceNo">The invoice no.</param>
        /// <param name="invoiceDate">The invoice date.</param>
        /// <param name="createdStatus">The created status.</param>
        /// <param name="licenceTo">The licence to.</param>
        public CompanyGroupMaster(decimal companyGroupMasterId, string hddSerKey, string cMLicenceKey, string hddSerCMKey, string confirmationKey, short noOfSystemUser, short noOfEspererUser, DateTime? dateOfInstallation, short versionGraceDays, short licenceGraceDays, bool isDisableUpdate, bool isDisableLicence, string invoiceNo, DateTime? invoiceDate, string createdStatus, string licenceTo)
        {
            // Stored exactly as given. A null string here replaces the string.Empty default.
            this._companyGroupMasterId = companyGroupMasterId;
            this._hddSerKey = hddSerKey;
            this._cMLicenceKey = cMLicenceKey;
            this._hddSerCMKey = hddSerCMKey;
            this._confirmationKey = confirmationKey;
            this._noOfSystemUser = noOfSystemUser;
            this._noOfEspererUser = noOfEspererUser;
            this._dateOfInstallation = dateOfInstallation;
            this._versionGraceDays = versionGraceDays;
            this._licenceGraceDays = licenceGraceDays;
            this._isDisableUpdate = isDisableUpdate;
            this._isDisableLicence = isDisableLicence;
            this._invoiceNo = invoiceNo;
            this._invoiceDate = invoiceDate;
            this._createdStatus = createdStatus;
            this._licenceTo = licenceTo;
        }

        /// <summary>
        /// 0 means not yet saved. InsertOrUpdate replaces it with the value returned by
        /// ExecuteScalar. A nonzero value makes it update instead.
        /// </summary>
        private decimal _companyGroupMasterId;

        /// <summary>
        /// Gets or sets the company group master id.
        /// </summary>
        /// <value>
        /// The company group master id.
        /// </value>
        public decimal CompanyGroupMasterId
        {
            get { return _companyGroupMasterId; }
            set { _companyGroupMasterId = value; }
        }

        /// <summary>
        /// Gets or sets the HDD ser key.
        /// </summary>
        /// <value>
        /// The HDD ser key.
        /// </value>
        public string HddSerKey
        {
            get { return _hddSerKey; }
            set { _hddSerKey = value; }
        }

        /// <summary>
        /// Gets or sets the c M licence key.
        /// </summary>
        /// <value>
        /// The c M licence key.
        /// </value>
        public string CMLicenceKey
        {
            get { return _cMLicenceKey; }
            set { _cMLicenceKey = value; }
        }

        /// <summary>
        /// Gets or sets the HDD ser CM key.
        /// </summary>
        /// <value>
        /// The HDD ser CM key.
        /// </value>
        public string HddSerCMKey
        {
            get { return _hddSerCMKey; }
            set { _hddSerCMKey = value; }
        }

        /// <summary>
        /// Gets or sets the confirmation key.
        /// </summary>
        /// <value>
        /// The confirmation key.
        /// </value>
        public string ConfirmationKey
        {
            get { return _confirmationKey; }
            set { _confirmationKey = value; }
        }

        /// <summary>
        /// A short holds -32768 to 32767. When Fill reads a column value of 40000,
        /// Convert.ChangeType throws OverflowException, which Fill logs and rethrows.
        /// </summary>
        private short _noOfSystemUser;

        /// <summary>
        /// Gets or sets the no of system user.
        /// </summary>
        /// <value>
        /// The no of system user.
        /// </value>
        public short NoOfSystemUser
        {
            get { return _noOfSystemUser; }
            set { _noOfSystemUser = value; }
        }

        private short _noOfEspererUser;

        /// <summary>
        /// Gets or sets the no of esperer user.
        /// </summary>
        /// <value>
        /// The no of esperer user.
        /// </value>
        public short NoOfEspererUser
        {
            get { return _noOfEspererUser; }
            set { _noOfEspererUser = value; }
        }

        /// <summary>
        /// Gets or sets the date of installation.
        /// </summary>
        /// <value>
        /// The date of installation.
        /// </value>
        public DateTime? DateOfInstallation
        {
            get { return _dateOfInstallation; }
            set { _dateOfInstallation = value; }
        }

        /// <summary>
        /// The grace day counts are shorts too, so the same range limit applies when they are
        /// loaded through Fill.
        /// </summary>
        private short _versionGraceDays;

        /// <summary>
        /// Gets or sets the version grace days.
        /// </summary>
        /// <value>
        /// The version grace days.
        /// </value>
        public short VersionGraceDays
        {
            get { return _versionGraceDays; }
            set { _versionGraceDays = value; }
        }

        private short _licenceGraceDays;

        /// <summary>
        /// Gets or sets the licence grace days.
        /// </summary>
        /// <value>
        /// The licence grace days.
        /// </value>
        public short LicenceGraceDays
        {
            get { return _licenceGraceDays; }
            set { _licenceGraceDays = value; }
        }

        /// <summary>
        /// Fill converts the column with Convert.ChangeType to Boolean. A DBNull column tries to
        /// set null on this non-nullable property.
        /// </summary>
        private bool _isDisableUpdate;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is disable update.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is disable update; otherwise, <c>false</c>.
        /// </value>
        public bool IsDisableUpdate
        {
            get { return _isDisableUpdate; }
            set { _isDisableUpdate = value; }
        }

        private bool _isDisableLicence;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is disable licence.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is disable licence; otherwise, <c>false</c>.
        /// </value>
        public bool IsDisableLicence
        {
            get { return _isDisableLicence; }
            set { _isDisableLicence = value; }
        }

        /// <summary>
        /// Gets or sets the invoice no.
        /// </summary>
        /// <value>
        /// The invoice no.
        /// </value>
        public string InvoiceNo
        {
            get { return _invoiceNo; }
            set { _invoiceNo = value; }
        }

        /// <summary>
        /// Gets or sets the invoice date.
        /// </summary>
        /// <value>
        /// The invoice date.
        /// </value>
        public DateTime? InvoiceDate
        {
            get { return _invoiceDate; }
            set { _invoiceDate = value; }
        }

        /// <summary>
        /// Gets or sets the created status.
        /// </summary>
        /// <value>
        /// The created status.
        /// </value>
        public string CreatedStatus
        {
            get { return _createdStatus; }
            set { _createdStatus = value; }
        }

        /// <summary>
        /// Gets or sets the licence to.
        /// </summary>
        /// <value>
        /// The licence to.
        /// </value>
        public string LicenceTo
        {
            get { return _licenceTo; }
            set { _licenceTo = value; }
        }

    }
}
