namespace VersionLog
{
    using System;

    /// <summary>
    /// Row of company group details. Property names must match the column names the procedures
    /// return, because PropertyBase.Fill copies a DataRow into this object by column name.
    /// </summary>
    public class CompanyGroupDetails : PropertyBase
    {
        /// <summary>
        /// Strings start as string.Empty, not null. Fill also writes string.Empty for a DBNull
        /// string column, so a string property is null only when a caller sets it that way.
        /// </summary>
        private string _companyGroupName = string.Empty;
        /// <summary>
        /// Null means no date is recorded. Fill sets these to null when the column holds DBNull.
        /// </summary>
        private DateTime? _companyGroupCreatedDateTime;
        private string _hddSerKey = string.Empty;
        private string _databaseName = string.Empty;
        private DateTime? _databaseCreatedDateTime;
        private string _databaseStatus = string.Empty;
        /// <summary>
        /// Version numbers are kept as text, so any comparison between them is a string comparison,
        /// not a numeric one.
        /// </summary>
        private string _currentVersionNo = string.Empty;
        private DateTime? _currentVersionUpdateDateTime;
        private string _previousVersionNo = string.Empty;
        private DateTime? _previousVersionUpdateDateTime;
        private bool _isVersionUpdateStarted;

        /// <summary>
        /// Leaves the ids at 0, strings empty and dates null. Used to build an empty instance for
        /// Fill, or for a new record: an id of 0 makes DALCompanyGroupDetails.InsertOrUpdate insert
        /// it.
        /// </summary>
        public CompanyGroupDetails()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CompanyGroupDetails"/> class.
        /// </summary>
        /// <param name="companyGroupDetailsId">The company group details id.</param>
        /// <param name="companyGroupMasterId">The company group master id.</param>
        /// <param name="companyGroupName">Name of the company group.</param>
        /// <param name="companyGroupCreatedDateTime">The company group created date time.</param>
        /// <param name="hddSerKey">The HDD ser key.</param>
        /// <param name="databaseName">Name of the database.</param>
        /// <param name="databaseCreatedDateTime">The database created date time.</param>
        /// <param name="databaseStatus">The database status.</param>
        /// <param name="currentVersionNo">The current version no.</param>
        /// <param name="currentVersionUpdateDateTime">The current version update date time.</param>
        /// <param name="previousVersionNo">The previous version no.</param>
        /// <param name="previousVersionUpdateDateTime">The previous version update date time.</param>
        /// <param name="isVersionUpdateStarted">if set to <c>true</c> [is version update started].</param>
        public CompanyGroupDetails
            (decimal companyGroupDetailsId, decimal companyGroupMasterId, string companyGroupName,
            DateTime? companyGroupCreatedDateTime, string hddSerKey, string databaseName, DateTime? databaseCreatedDateTime, string databaseStatus,
            string currentVersionNo, DateTime? currentVersionUpdateDateTime, string previousVersionNo, DateTime? previousVersionUpdateDateTime,
            bool isVersionUpdateStarted
            )
        {
            // Values are stored exactly as passed, so a null string here replaces the string.Empty
            // default.
            this._companyGroupDetailsId = companyGroupDetailsId;
            this._companyGroupMasterId = companyGroupMasterId;
            this._companyGroupName = companyGroupName;
            this._companyGroupCreatedDateTime = companyGroupCreatedDateTime;
            this._hddSerKey = hddSerKey;
            this._databaseName = databaseName;
            this._databaseCreatedDateTime = databaseCreatedDateTime;
            this._databaseStatus = databaseStatus;
            this._currentVersionNo = currentVersionNo;
            this._currentVersionUpdateDateTime = currentVersionUpdateDateTime;
            this._previousVersionNo = previousVersionNo;
            this._previousVersionUpdateDateTime = previousVersionUpdateDateTime;
            this._isVersionUpdateStarted = isVersionUpdateStarted;
        }

        /// <summary>
        /// 0 marks a record that has not been saved. DALCompanyGroupDetails.InsertOrUpdate then
        /// runs ExecuteScalar and overwrites this with the returned value. Any other value makes it
        /// run as an update.
        /// </summary>
        private decimal _companyGroupDetailsId;

        /// <summary>
        /// Gets or sets the company group details id.
        /// </summary>
        /// <value>
        /// The company group details id.
        /// </value>
        public decimal CompanyGroupDetailsId
        {
            get { return _companyGroupDetailsId; }
            set { _companyGroupDetailsId = value; }
        }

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
        /// Gets or sets the name of the company group.
        /// </summary>
        /// <value>
        /// The name of the company group.
        /// </value>
        public string CompanyGroupName
        {
            get { return _companyGroupName; }
            set { _companyGroupName = value; }
        }

        /// <summary>
        /// Gets or sets the company group created date time.
        /// </summary>
        /// <value>
        /// The company group created date time.
        /// </value>
        public DateTime? CompanyGroupCreatedDateTime
        {
            get { return _companyGroupCreatedDateTime; }
            set { _companyGroupCreatedDateTime = value; }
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
        /// Gets or sets the name of the database.
        /// </summary>
        /// <value>
        /// The name of the database.
        /// </value>
        public string DatabaseName
        {
            get { return _databaseName; }
            set { _databaseName = value; }
        }

        /// <summary>
        /// Gets or sets the database created date time.
        /// </summary>
        /// <value>
        /// The database created date time.
        /// </value>
        public DateTime? DatabaseCreatedDateTime
        {
            get { return _databaseCreatedDateTime; }
            set { _databaseCreatedDateTime = value; }
        }

        /// <summary>
        /// Gets or sets the database status.
        /// </summary>
        /// <value>
        /// The database status.
        /// </value>
        public string DatabaseStatus
        {
            get { return _databaseStatus; }
            set { _databaseStatus = value; }
        }

        /// <summary>
        /// Gets or sets the current version no.
        /// </summary>
        /// <value>
        /// The current version no.
        /// </value>
        public string CurrentVersionNo
        {
            get { return _currentVersionNo; }
            set { _currentVersionNo = value; }
        }

        /// <summary>
        /// Gets or sets the current version update date time.
        /// </summary>
        /// <value>
        /// The current version update date time.
        /// </value>
        public DateTime? CurrentVersionUpdateDateTime
        {
            get { return _currentVersionUpdateDateTime; }
            set { _currentVersionUpdateDateTime = value; }
        }

        /// <summary>
        /// Gets or sets the previous version no.
        /// </summary>
        /// <value>
        /// The previous version no.
        /// </value>
        public string PreviousVersionNo
        {
            get { return _previousVersionNo; }
            set { _previousVersionNo = value; }
        }

        /// <summary>
        /// Gets or sets the previous version update date time.
        /// </summary>
        /// <value>
        /// The previous version update date time.
        /// </value>
        public DateTime? PreviousVersionUpdateDateTime
        {
            get { return _previousVersionUpdateDateTime; }
            set { _previousVersionUpdateDateTime = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is version update started.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is version update started; otherwise, <c>false</c>.
        /// </value>
        public bool IsVersionUpdateStarted
        {
            get { return _isVersionUpdateStarted; }
            set { _isVersionUpdateStarted = value; }
        }

    }
}
