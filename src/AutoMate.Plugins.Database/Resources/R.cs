/*
 * Holds the Database plug-in's user-facing text as constants: its title, description and search
 * keywords, the labels of the connection editor, and the error messages that go with DatabaseError
 * codes. Because the values are const, C# compiles them into every assembly that uses them.
 */
namespace AutoMate.Resources.Plugins.Database
{
    /// <summary>
    /// The Database plug-in's strings.
    /// </summary>
    public static class R
    {
        public const string ActionTitleDatabase = "Database";
        public const string ActionDescriptionDatabase1 = "Establish and maintain connections with SQL databases. Execute queries and stored procedures.";
        /// <summary>
        /// The keywords are a single comma-separated string.
        /// </summary>
        public const string KeywordsDatabase = "database, sql, query, stored procedure, odbc, ole db, connection, session";

        /// <summary>
        /// These are labels and captions for the connection editor and the login dialog.
        /// </summary>
        public const string CustomStringLabel = "Connection string";
        public const string DataLinkFileStringLabel = "Data link file";
        public const string ConnectionNotDefine = "No connection is defined.";
        public const string ConnectionCreteDatalink = "The connection was created with the data link dialog.";
        public const string BuildConnection = "Build connection...";
        public const string Editconnection = "Edit connection...";
        public const string PasswordDialogCaption = "Database login";

        /// <summary>
        /// These are error texts. The activities pair them with DatabaseError codes, for example
        /// OperationCancelled when the login dialog is left without OK.
        /// </summary>
        public const string QueryNotSupported = "The query is not supported.";
        /// <summary>
        /// The {0} placeholder is for string.Format, so callers must pass one argument.
        /// </summary>
        public const string ConnectionFailed = "Failed to connect to the database: {0}";
        public const string OperationCancelled = "The operation was cancelled.";
        public const string COMNotInitialized = "COM is not initialized.";
        public const string SQLStatmentFailed = "The SQL statement failed.";
        public const string QueryTimeOut = "The query timed out.";
        public const string CannotAccess = "The database cannot be accessed.";
        /// <summary>
        /// The {0} placeholder takes the predefined connection's name.
        /// </summary>
        public const string InvalidPredefinedConnectionString = "The predefined connection \"{0}\" cannot be accessed.";
        public const string DatasetNull = "The dataset is empty.";
        public const string AuthFailed = "Authentication failed.";
        public const string CommandError = "The command failed.";
        public const string TableNotExist = "The table does not exist.";
        public const string ResourceLimit = "A resource limit was reached.";
        public const string TableInUse = "The table is in use.";
        public const string PermissionDenied = "Permission denied.";
        public const string MaxSession = "The maximum number of sessions was reached.";
        public const string Bufferfull = "The buffer is full.";
        public const string UpdateCausedError = "The update caused an error.";
        public const string DescryptionFail = "Decryption failed.";
        public const string VariableNotExist = "The variable does not exist.";
        public const string FetchingError = "An error occurred while fetching the rows.";
        /// <summary>
        /// GetSession uses this text both when the name is missing and when the entry is not a
        /// database session.
        /// </summary>
        public const string SessionNotFound = "The session was not found.";
    }
}
