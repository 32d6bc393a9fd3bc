/*
 * Wraps one open database connection, either ODBC or OLE DB, which the constructor chooses by
 * inspecting the connection string and opens on the spot. SelectQuery and StoredProcedure run
 * their commands on whichever connection field is set and read the results into a DataSet. Both
 * route provider exceptions through a SQLSTATE mapping, so callers see ActivityException codes.
 * The static members can be used before any session exists: they resolve a connection string from
 * a connection or session binder, map binder data types to provider types, convert timeouts to
 * seconds, and show one shared credential dialog at a time. Dispose closes the open connection.
 */
using AutoMate.Plugins.Database.Binders.Database;
using AutoMate.Utilities.v11;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.OleDb;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace AutoMate.Plugins.Database.Actions
{
    /// <summary>
    /// After a successful constructor call, exactly one of OdbcConn and OleDbConn is non-null, and
    /// every instance method branches on OdbcConn to pick the provider. A failed open throws, so no
    /// half-built session reaches callers.
    /// </summary>
    public class DatabaseSession : IDisposable
    {
        /// <summary>
        /// the connection string to SQL server
        /// </summary>
        public string ConnectionString;
        /// <summary>
        /// Shared by all sessions. It is non-null only while GetUsernameAndPassword is showing its
        /// dialog, which lets AbortAuthBox reach that dialog and keeps a second prompt from
        /// opening.
        /// </summary>
        protected static Plugins.Advanced.Runtime.Dialogs.AuthenticateBox AuthBox = null;
        /// <summary>
        /// It is totaly afected rows
        /// </summary>
        public int TotalRowAffected = 0;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="CS"></param>
        /// <param name="TimeoutInSeconds"></param>
        public DatabaseSession(string CS, Int32 TimeoutInSeconds) : this(CS, string.Empty, string.Empty, TimeoutInSeconds) { }
        /// <summary>
        /// Constructor. If user name is empty, then try secure connection
        /// otherwise use user input name/password.
        /// </summary>
        /// <param name="CS"></param>
        /// <param name="UserName"></param>
        /// <param name="Password"></param>
        /// <param name="TimeoutInSeconds">Timeout is provided in seconds</param>
        public DatabaseSession(string CS, string UserName, string Password, Int32 TimeoutInSeconds)
        {
            // Both fields start null so the branch below leaves exactly one set. With no user name
            // (the three-argument overload passes empty strings), the connection string keeps
            // whatever credentials it already had.
            OdbcConn = null;
            OleDbConn = null;

            bool IsOdbcConnString = false;

            try
            {
                // user can provide bad connection string, but thats on them.
                ConnectionString = Utilities.v11.StringUtilities.PurifyOdbcConnectionString(CS, out IsOdbcConnString);
                // The out flag from PurifyOdbcConnectionString picks the provider, and
                // ConnectionString holds the returned text from here on, so later additions build
                // on it.
                if (IsOdbcConnString)
                {
                    //only ODBC connection assume predetermined format, there add credential 
                    //is the only way
                    if (!string.IsNullOrWhiteSpace(UserName))
                    {
                        // Parsing through the builder and setting uid and pwd replaces any values
                        // already under those keys. A malformed string throws here and ends up as
                        // ConnectionFailed in the general catch below.
                        OdbcConnectionStringBuilder ocsb = new OdbcConnectionStringBuilder(ConnectionString);
                        ocsb["uid"] = UserName;
                        ocsb["pwd"] = Password;
                        ConnectionString = ocsb.ConnectionString;
                    }
                    OdbcConn = new OdbcConnection(ConnectionString);
                    // ODBC takes the login timeout through this property in seconds, which is why
                    // the ODBC branch never appends Connect Timeout to the string.
                    OdbcConn.ConnectionTimeout = TimeoutInSeconds;
                    OdbcConn.Open();
                }
                else
                {
                    //add username and password to run time connection string
                    // not use it if not provide
                    if (!string.IsNullOrWhiteSpace(UserName))
                    {
                        // Same credential merge as the ODBC branch, using the OLE DB builder with
                        // the same uid and pwd keys.
                        OleDbConnectionStringBuilder osb = new OleDbConnectionStringBuilder(ConnectionString);
                        osb["uid"] = UserName;
                        osb["pwd"] = Password;
                        ConnectionString = osb.ConnectionString;
                    }

                    // disable timeouts for oracle oledb and ACE connections
                    // https://docs.oracle.com/cd/E16655_01/win.121/e17732/featOLEDB.htm#ODPNT268
                    // https://docs.microsoft.com/en-us/openspecs/office_standards/ms-oledb/3b3734d9-e3e8-44d6-ad30-95c4370013d1
                    if (!ConnectionString.ToLower().Contains("provider=oraoledb") && !ConnectionString.ToLower().Contains("ace.oledb."))
                    {
                        // Connect Timeout is appended only when the string has none and the
                        // provider is neither Oracle OLE DB nor ACE, so an explicit value in the
                        // string is kept. Values of 65535 or more are lowered to 65534: 70000
                        // gives ';Connect Timeout=65534', while 30 gives ';Connect Timeout=30'.
                        if (ConnectionString.IndexOf("Connect Timeout", StringComparison.OrdinalIgnoreCase) == -1)
                        {
                            if (TimeoutInSeconds >= 65535)
                            {
                                TimeoutInSeconds = 65534;
                            }
                            ConnectionString += ";Connect Timeout=" + TimeoutInSeconds;
                        }
                    }
                    OleDbConn = new OleDbConnection(ConnectionString);
                    OleDbConn.Open();
                }

            }
            catch (OleDbException e)
            {
                // Provider errors put the first entry of their Errors collection into the
                // ConnectionFailed message and keep the original exception as the inner one.
                throw new DatabaseSessionException(string.Format(Resources.Plugins.Database.R.ConnectionFailed, e.Errors[0].Message), DatabaseError.ConnectionFailed, e);

            }
            catch (OdbcException e)
            {
                throw new DatabaseSessionException(string.Format(Resources.Plugins.Database.R.ConnectionFailed, e.Errors[0].Message), DatabaseError.ConnectionFailed, e);
            }
            catch (Exception e)
            {
                // Anything else, such as a builder parse error, is wrapped the same way using its
                // own message.
                throw new DatabaseSessionException(string.Format(Resources.Plugins.Database.R.ConnectionFailed, e.Message), DatabaseError.ConnectionFailed, e);
            }
        }
        /// <summary>
        /// The ODBC Connection
        /// </summary>
        protected OdbcConnection OdbcConn;
        /// <summary>
        /// The OLEDB Connection
        /// </summary>
        protected OleDbConnection OleDbConn;
        /// <summary>
        /// decide if connection is oracle (from database side)
        /// May not be useful: even oracle (Microsoft) is used in INS connection, error code
        /// (OSE: 27xxx except OSE 27024, 27011 is consider as data source exception.
        ///  However it is ODBCException for oracle
        /// it may due to Microsoft's OLE driver issue
        /// </summary>
        /// <returns></returns>
        bool IsOracleDataSource()
        {
            // Reads the string of the open connection rather than the constructor argument, since
            // credentials and a timeout may have been added. OleDbConn is used whenever OdbcConn
            // is null, so one of them must be set.
            if (OdbcConn != null)
                return IsOracleDataSource(OdbcConn.ConnectionString);//the connection string is changed
            return IsOracleDataSource(OleDbConn.ConnectionString);
        }
        bool IsOracleDataSource(string ConnString)
        {
            // A plain lowercase substring test: 'Provider=OraOLEDB.Oracle' matches, but a form
            // with spaces around the equals sign does not.
            return ConnString.ToLower().Contains("provider=oraoledb");
        }
        /// <summary>
        /// call close connection when closing a session
        /// </summary>
        public void CloseConnection()
        {
            // Closes and disposes whichever connection was opened. The fields keep their
            // references afterwards, and Dispose does nothing beyond calling this.
            if (OdbcConn != null)
            {
                OdbcConn.Close();
                OdbcConn.Dispose();
            }
            if (OleDbConn != null)
            {
                OleDbConn.Close();
                OleDbConn.Dispose();
            }
        }
        /// <summary>
        /// Get query statement array
        /// </summary>
        /// <param name="QueryString"></param>
        /// <returns></returns>
        string[] GetStatementsAsArray(string QueryString)
        {
            // Non-Oracle sources get the whole text as one command. For Oracle, the text is split
            // on ';\r\n' and each piece is trimmed of spaces and trailing semicolons, so 'SELECT 1
            // FROM dual;\r\nSELECT 2 FROM dual;' becomes 'SELECT 1 FROM dual' and 'SELECT 2 FROM
            // dual'. Statements separated only by ';' or by '\n' stay in one piece, and pieces
            // that were only whitespace come back empty.
            string[] CmdArray = new string[] { QueryString };
            if (IsOracleDataSource())
            {
                //each statement is end with ;\r\n
                CmdArray = QueryString.Split(new string[] { ";\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < CmdArray.Length; i++)
                {
                    CmdArray[i] = CmdArray[i].Trim().TrimEnd(new char[] { ';' });
                }
            }
            return CmdArray;
        }
        /// <summary>
        /// Run a select query for a given session
        /// </summary>
        /// <param name="binder"></param>
        /// <param name="CancelToken"></param>
        /// <returns></returns>
        public DataSet SelectQuery(SQLQueryBinder binder, CancellationToken CancelToken)
        {
            // Runs each statement from GetStatementsAsArray in turn. The returned DataSet holds at
            // most one table, built from the first statement that returns columns; later result
            // sets are closed unread. The caller always gets at least one table, which is empty
            // when no statement returned columns.
            string QueryString = binder.SQLStatement;
            DataSet MyDataSet = new DataSet();
            DbCommand DBCommand = null;
            Task<DbDataReader> myOleReaderAsyncTask = null;
            DbDataReader myReader = null;
            // -1 marks that no timeout was given, and it is written to the command only when
            // TimeOutAfter is set. For example, TimeOutAfter '2' with Minutes gives 120 seconds,
            // and anything under 15 seconds becomes 15.
            int TimeoutInS = -1;
            if (!string.IsNullOrEmpty(binder.TimeOutAfter))
            {
                TimeoutInS = TimeoutInSeconds(Convert.ToDouble(binder.TimeOutAfter), binder.TimeOutMeasure);
            }

            // -1 means no row limit; any value of 0 or more caps the rows copied into the table.
            int MaxRowReturned = -1;// when max row returned is set, only query needed showed in the temp table.
            if (!string.IsNullOrEmpty(binder.MaxRowReturned))
            {
                MaxRowReturned = Convert.ToInt32(binder.MaxRowReturned);
            }
            try
            {

                {
                    string[] querys = GetStatementsAsArray(QueryString);
                    // Decides what TotalRowAffected reports: the row count of the first result
                    // table when there is one, otherwise the RecordsAffected of the first
                    // statement. An UPDATE of 5 rows followed by a SELECT of 3 rows ends at 3,
                    // while two UPDATEs of 5 and 7 rows end at 5.
                    bool mtested = false;
                    foreach (string query in querys)
                    {
                        // Empty pieces, such as Oracle fragments that were only whitespace, are
                        // skipped without running any command.
                        if (!string.IsNullOrEmpty(query))
                        {
                            if (OdbcConn != null)
                            {
                                DBCommand = new OdbcCommand(query, OdbcConn);
                            }
                            else
                            {
                                DBCommand = new OleDbCommand(query, OleDbConn);
                            }
                            try
                            {
                                if (!string.IsNullOrEmpty(binder.TimeOutAfter))
                                {
                                    // Without TimeOutAfter, the command keeps the provider's
                                    // default timeout.
                                    DBCommand.CommandTimeout = TimeoutInS;
                                }
                                // Blocking on Result turns any failure into an AggregateException.
                                // The catch below rethrows its inner exception so the
                                // OleDbException and OdbcException handlers further out see the
                                // provider's own type.
                                myOleReaderAsyncTask = DBCommand.ExecuteReaderAsync(CancelToken);
                                myReader = myOleReaderAsyncTask.Result;

                                //this must not be closed, word around the oracle issue when the field # is 0
                                if (myReader.FieldCount > 0 && MyDataSet.Tables.Count == 0) // with select result
                                {
                                    // Only the first statement that returns columns builds a
                                    // table, because the condition also requires the DataSet to be
                                    // empty. Each column takes the reader's field type for its
                                    // index.
                                    DataTable Table = new DataTable("DataTable");
                                    //FieldName can be duplicated. It will throw exceptionn if the name is assined
                                    //to the table directly.
                                    String[] sFields = new String[myReader.FieldCount];
                                    int MaxcurrentRow = 0;
                                    for (int Index = 0; Index < myReader.FieldCount; Index++)
                                          sFields[Index] = myReader.GetName(Index);
                                    sFields.Uniquify();
                                    for (int Index = 0; Index < myReader.FieldCount; Index++)//itereate each column while there is a valid column
                                    {
                                        Table.Columns.Add(sFields[Index], myReader.GetFieldType(Index));
                                    }

                                    if (myReader.HasRows)
                                        while (myReader.Read())//iterate each row
                                        {
                                            // The count is checked before copying. With
                                            // MaxRowReturned 2, the checks see 0 and 1 and copy
                                            // those rows, then see 2 and stop, so exactly two rows
                                            // are kept. A limit of 0 keeps the columns but no
                                            // rows.
                                            if (MaxRowReturned >= 0)
                                                if (MaxcurrentRow++ >= MaxRowReturned)
                                                    break;
                                            // Values are copied in column order into a new array
                                            // for each row, and null fields arrive from GetValue
                                            // as DBNull.
                                            Object[] myData = new Object[myReader.FieldCount];
                                            for (int Index = 0; Index < myReader.FieldCount; Index++)
                                            {
                                                myData[Index] = myReader.GetValue(Index);
                                            }
                                            Table.Rows.Add(myData);
                                        }
                                    MyDataSet.Tables.Add(Table);
                                    // Counts the rows actually kept, so a row limit also limits
                                    // the reported total.
                                    TotalRowAffected = Table.Rows.Count;
                                    mtested = true;
                                }
                                else
                                {
                                    if (mtested == false)
                                    {
                                        mtested = true;
                                        // RecordsAffected is the provider's count of inserted,
                                        // updated or deleted rows, and -1 for other statements.
                                        TotalRowAffected = myReader.RecordsAffected;
                                    }
                                }
                                // Closing here frees the connection for the next statement's
                                // reader, since a connection holds one open reader at a time. Any
                                // result sets left in this reader are discarded.
                                myReader.Close();


                            }
                            catch (AggregateException ae)
                            {
                                throw ae.InnerException;
                            }
                        }
                    }
                }
            }
            catch (OleDbException e)
            {
                // The helper always throws, so a provider error never reaches the empty-table step
                // below, although the finally block still runs first.
                ThrowDbExceptionAsAutoMateException(e);
            }
            catch (OdbcException e)
            {
                ThrowDbExceptionAsAutoMateException(e);
            }
            finally
            {
                // Cleans up whatever the last statement left open, on the error path as well. The
                // task has completed by now because Result was waited on, so it can be disposed.
                if (DBCommand != null)
                {
                    DBCommand.Dispose();
                    DBCommand = null;
                }
                if (myReader != null)
                {
                    if (!myReader.IsClosed)
                        myReader.Close();
                    myReader = null;
                }
                if (myOleReaderAsyncTask != null)
                {
                    myOleReaderAsyncTask.Dispose();
                    myOleReaderAsyncTask = null;
                }

            }
            //if there is no reports, create empty report, otherwise the result is not as expected.
            if (MyDataSet.Tables.Count == 0)
            {
                // With only statements that return no columns, such as a single UPDATE, callers
                // still get one table with no columns and no rows.
                DataTable Table = new DataTable("DataTable");
                MyDataSet.Tables.Add(Table);
            }
            return MyDataSet;
        }

        /// <summary>
        /// Run a stored procedure on the specific session
        /// </summary>
        /// <param name="StoredProcName"></param>
        /// <param name="binder"></param>
        /// <param name="CancelToken"></param>
        /// <param name="ReturnValues"></param>
        /// <param name="Evaluator"></param>
        /// <returns></returns>
        public DataSet StoredProcedure(string StoredProcName, StoredProcedureBinder binder, CancellationToken CancelToken, Dictionary<string, object> ReturnValues, EvaluateStoredProcValue Evaluator)
        {
            // Calls one stored procedure with the binder's parameters and loads the reader into a
            // one-table DataSet. It then copies output, in-out and return values into ReturnValues
            // under each parameter's ResultVariable.
            DataSet MyDataSet = null;
            try
            {
                DbCommand Cmd = null;
                // ODBC needs call syntax: input parameters become '?' placeholders and other
                // directions are written by name. Procedure 'dbo.p' with an input parameter
                // followed by an output parameter 'b' gives 'CALL dbo.p (?,b)', and with no
                // parameters just 'CALL dbo.p'.
                if (OdbcConn != null)
                {
                    // need to add ? sign to parameterlized query
                    string sp = "CALL " + StoredProcName;
                    if (binder.Parameters.Count > 0)
                    {
                        sp += " (";
                        foreach (Plugins.Database.Binders.Database.Parameter binderparam in binder.Parameters)
                        {
                            if (binderparam._Direction == Direction.Input)
                                sp += "?,";
                            else
                                sp += binderparam.Name + ",";
                        }
                        sp = sp.TrimEnd(new char[] { ',' });
                        sp += ")";
                    }
                    Cmd = new OdbcCommand(sp, OdbcConn);
                }
                else
                    Cmd = new OleDbCommand(StoredProcName, OleDbConn);


                // OLE DB gets the bare procedure name, and both providers run the command as a
                // stored procedure.
                Cmd.CommandType = CommandType.StoredProcedure;
                // Unlike in SelectQuery, the timeout is always set here, with the same 15-second
                // floor: '500' milliseconds gives 15, and '3' minutes gives 180.
                Cmd.CommandTimeout = TimeoutInSeconds(Convert.ToDouble(binder.TimeOutAfter), binder.TimeOutMeasure);
                foreach (Plugins.Database.Binders.Database.Parameter binderparam in binder.Parameters)
                {
                    DbParameter Param = null;
                    // The parameter name is the evaluated form of the binder's Name. Parameters
                    // are added in binder order, which the read-back loop at the end relies on.
                    string strValue = Evaluator.Invoke(binderparam.Name);
                    //when providing null value with no size, this will cause out of memory exception
                    try
                    {
                        // The mappers throw InvalidDataException for types they do not list, for
                        // example Variant on ODBC or Cursor on OLE DB. That becomes a CommandError
                        // naming the type.
                        if (OdbcConn != null)//connection is ODBC
                            Param = ((OdbcCommand)Cmd).Parameters.Add(strValue, MapDataTypeToOdbcType(binderparam._DataType));
                        else
                            Param = ((OleDbCommand)Cmd).Parameters.Add(strValue, MapDataTypeToOleDbType(binderparam._DataType));
                    }
                    catch (InvalidDataException)
                    {
                        throw new ActivityException(DatabaseError.CommandError, "Data type " + binderparam.DataType.ToString() + " is invalid for this connection.");
                    }
                    // Size is set only when the binder supplies one, and Convert.ToInt32 throws on
                    // non-numeric text.
                    if (!string.IsNullOrEmpty(binderparam.Size))
                        Param.Size = Convert.ToInt32(binderparam.Size);
                    // Unknown, Input and any other direction map to Input, so only Output,
                    // InputOutput and ReturnValue parameters are read back later.
                    switch (binderparam._Direction)
                    {
                        case Direction.Output:
                            Param.Direction = ParameterDirection.Output;
                            break;
                        case Direction.InputOutput:
                            Param.Direction = ParameterDirection.InputOutput;
                            break;
                        case Direction.ReturnValue:
                            Param.Direction = ParameterDirection.ReturnValue;
                            break;
                        case Direction.Unknown:
                        default:
                            Param.Direction = ParameterDirection.Input;
                            break;

                    }
                    // Precision and scale are applied only when present and not '0', and they must
                    // fit a byte, 0 to 255, or Convert.ToByte throws.
                    if (!string.IsNullOrEmpty(binderparam.Precision))
                    {
                        if (binderparam.Precision != "0")
                            Param.Precision = Convert.ToByte(binderparam.Precision);
                    }
                    if (!string.IsNullOrEmpty(binderparam.Numeric))
                    {
                        if (binderparam.Numeric != "0")
                            Param.Scale = Convert.ToByte(binderparam.Numeric);
                    }
                    Param.IsNullable = binderparam.Null;
                    // Only parameters that send a value get one. A blank or whitespace result
                    // becomes null, a Guid type is parsed from the text, and anything else is
                    // passed as the evaluated string for the provider to convert.
                    if (Param.Direction != ParameterDirection.Output && Param.Direction != ParameterDirection.ReturnValue)
                    {
                        string strParamValue = Evaluator.Invoke(binderparam.Value);
                        if (string.IsNullOrWhiteSpace(strParamValue))
                            Param.Value = null;
                        else if (binderparam._DataType == DataType.Guid)
                            Param.Value = Guid.Parse(strParamValue);
                        else
                            Param.Value = strParamValue;
                    }
                    // Also covers Output and ReturnValue parameters, which never had a value
                    // assigned, so each parameter carries DBNull rather than null.
                    if (Param.Value == null)
                        Param.Value = DBNull.Value;

                }
                Task<DbDataReader> myOleReaderAsyncTask;
                DbDataReader myReader;
                try
                {
                    // Same unwrapping as in SelectQuery: the inner provider exception is rethrown
                    // so the handlers below can translate it.
                    myOleReaderAsyncTask = Cmd.ExecuteReaderAsync(CancelToken);
                    myReader = myOleReaderAsyncTask.Result;
                }
                catch (AggregateException ae)
                {
                    throw ae.InnerException;
                }
                // This is required when Return value is used
                // using the DataTable:Load() method will avoid the error: Dataset is locked
                MyDataSet = new DataSet();
                DataTable MyDataTable = new DataTable();
                MyDataSet.Tables.Add(MyDataTable);
                // DataSet.Load reads the reader into MyDataTable, and the output and return values
                // are collected only after that.
                MyDataSet.Load(myReader, LoadOption.OverwriteChanges, MyDataTable);

                // Stored procedures can return output and return values in addition 
                // to tables. (For an OLE DB command object, these are commonly 
                // populated as parameters.)
                for (int Index = 0; Index < binder.Parameters.Count; Index++)
                {
                    // Cmd.Parameters and binder.Parameters are matched by index, which holds
                    // because both were filled in the same order. Parameters without a
                    // ResultVariable are skipped. Dictionary.Add throws if two parameters share a
                    // ResultVariable or if the caller's dictionary already holds that key.
                    Plugins.Database.Binders.Database.Parameter binderparam = binder.Parameters[Index];
                    if (Cmd.Parameters[Index].Direction != ParameterDirection.Input)
                    {
                        if (!string.IsNullOrEmpty(binderparam.ResultVariable))
                            ReturnValues.Add(binderparam.ResultVariable, Cmd.Parameters[Index].Value);
                    }
                }
            }
            catch (OleDbException e)
            {
                // Provider errors become ActivityException codes, while other exceptions, such as
                // the CommandError thrown for a bad data type, pass through unchanged.
                ThrowDbExceptionAsAutoMateException(e);
            }
            catch (OdbcException e)
            {
                ThrowDbExceptionAsAutoMateException(e);
            }
            //We should not call connection.Close() or .Dispose() because there are other operations can/may
            //be called.
            return MyDataSet;
        }

        /// <summary>
        /// Get username and password
        /// </summary>
        /// <param name="Username"></param>
        /// <param name="Password"></param>
        /// <returns></returns>
        public static bool GetUsernameAndPassword(out string Username, out string Password)
        {
            // Shows the credential dialog modally and returns true only when OK was clicked, with
            // the entered values in the out parameters. While a dialog is already open, AuthBox is
            // non-null and the call returns false at once with empty strings. Afterwards the
            // dialog is cleaned up and the field cleared, so AbortAuthBox has nothing to reach.
            bool Retvalue = false;
            Username = string.Empty;
            Password = string.Empty;
            //prompt for UserName/Password
            if (AuthBox == null)
            {
                AuthBox = new Plugins.Advanced.Runtime.Dialogs.AuthenticateBox(false);
                AuthBox.setCaption(Resources.Plugins.Database.R.PasswordDialogCaption);
                AuthBox.ShowDialog();
                Username = AuthBox.EnteredUsername;
                Password = AuthBox.EnteredPassword;
                Retvalue = AuthBox.IsOKClicked;
                AuthBox.CleanUp();
                AuthBox = null;
            }

            return Retvalue;
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            CloseConnection();
        }

        /// <summary>
        /// Abort authbox
        /// </summary>
        public static void AbortAuthBox()
        {
            if (AuthBox != null)
            {
                // Only flags the open dialog, and has no effect when none is showing.
                AuthBox.IsTaskAborting = true;
            }
        }
        /// <summary>
        /// Only the first error's SQLSTATE and native code decide the exception, and the full
        /// provider message is kept as its text.
        /// </summary>
        public static void ThrowDbExceptionAsAutoMateException(OleDbException e)
        {
            ThrowSqlStateAsAutoMateException(e.Errors[0].SQLState, e.Errors[0].NativeError, e.Message);
        }
        public static void ThrowDbExceptionAsAutoMateException(OdbcException e)
        {
            ThrowSqlStateAsAutoMateException(e.Errors[0].SQLState, e.Errors[0].NativeError, e.Message);
        }
        /// <summary>
        /// Always throws. SQLSTATE 'HY000' with native error 1142, or '42000' with 229, gives
        /// PermissionDenied. 'HYT00' and 'HYT01' give QueryTimeOut and '42S02' gives TableNotExist,
        /// both with the plugin's own message instead of the provider's. Every other state,
        /// including '22002' and 'HYC00', gives CommandError with the provider message.
        /// </summary>
        private static void ThrowSqlStateAsAutoMateException(string SQLState, int NativeError, string Message)
        {
            //reference to sql state code in appendix E of
            //http://msdn.microsoft.com/en-us/library/ms716850
            switch (SQLState)
            {
                case "HY000":  // Generic database engine error
                               // Need to determine the exact error and throw the correct exception. Refer to
                               // https://msdn.microsoft.com/en-us/library/ms130214.aspx, Database Engine Error 1142
                    if (NativeError == 1142)
                        throw new ActivityException(DatabaseError.PermissionDenied, Message);

                    throw new ActivityException(DatabaseError.CommandError, Message);

                case "HYT00":  // Query timed out
                case "HYT01":  // Query timed out
                    throw new ActivityException(DatabaseError.QueryTimeOut, Resources.Plugins.Database.R.QueryTimeOut);

                // This is a data error. A better wording than CommandError may be needed though.
                case "22002": // Returned data truncated
                case "HYC00":  // Optional feature not supported
                    throw new ActivityException(DatabaseError.CommandError, Message);

                case "42S02":  // Table not exist
                    throw new ActivityException(DatabaseError.TableNotExist, Resources.Plugins.Database.R.TableNotExist);

                case "42000":
                    if (NativeError == 229)
                        throw new ActivityException(DatabaseError.PermissionDenied, Message);

                    throw new ActivityException(DatabaseError.CommandError, Message);

                default:
                    throw new ActivityException(DatabaseError.CommandError, Message);
            }
        }
        /// <param name="Binder"></param>
        /// <returns></returns>
        public static string ResolveConnectionStringFromBinder(SqlConnectionBinder Binder, GetPredefinedSqlConnectionStringHandler GetSqlConnectionString)
        {
            // Returns an empty string for a ConnectionType not listed below, and for Predefined
            // when no lookup handler is given. Exceptions from reading the connection file
            // propagate unchanged.
            string sConnectString = string.Empty;
            switch (Binder.ConnectionType)
            {
                case ConnectionType.Database:
                    sConnectString = Binder.BuildConnectionString;
                    break;
                // A non-empty corrected string takes precedence over the raw custom string.
                case ConnectionType.Custom:
                    //allow empty correct string
                    if (!string.IsNullOrEmpty(Binder.CustomeCorrectString))
                        sConnectString = Binder.CustomeCorrectString;
                    else
                        sConnectString = Binder.CustomeString;
                    break;
                case ConnectionType.File:
                    string[] strLines = File.ReadAllLines(Binder.BuildConnectionFile);
                    //It is possible that the connection of file to take more than one line
                    //becaue some parameters are so long when creating a DSN file
                    if (strLines.Length >= 3)
                    {
                        for (int Index = 2; Index < strLines.Length; Index++)
                        {
                            sConnectString += strLines[Index];
                        }
                    }
                    break;
                case ConnectionType.Predefined:
                    // An empty predefined name and any exception from the lookup both become
                    // CannotAccess, with the name in the message.
                    if (!string.IsNullOrEmpty(Binder.PredefinedString))
                    {
                        try
                        {
                            if (GetSqlConnectionString != null)
                                sConnectString = GetSqlConnectionString(Binder.PredefinedString);
                        }
                        catch
                        {
                            throw new ActivityException(DatabaseError.CannotAccess, string.Format(Resources.Plugins.Database.R.InvalidPredefinedConnectionString, Binder.PredefinedString));

                        }
                    }
                    else
                        throw new ActivityException(DatabaseError.CannotAccess, string.Format(Resources.Plugins.Database.R.InvalidPredefinedConnectionString, Binder.PredefinedString));
                    break;
            }
            return sConnectString;
        }
        /// <summary>
        /// Resolve connection string from looking session binder.
        /// </summary>
        /// <param name="Binder"></param>
        /// <returns></returns>
        public static string ResolveConnectionStringFromBinder(SessionBinder Binder, GetPredefinedSqlConnectionStringHandler GetSqlConnectionString)
        {
            //this will allow the connection for DSN file
            SqlConnectionBinder sqlBinder = new SqlConnectionBinder();
            // Copies the session binder's fields into a new SqlConnectionBinder and calls the
            // other overload, so both kinds of binder resolve by the same rules. Host connections
            // take the Database, Custom or File settings, and System connections become
            // Predefined. Session, any other host type, and an unmatched session type leave the
            // new binder at its default ConnectionType.
            switch (Binder.HostTypeConnection)
            {
                case HostTypeConnection.Host:
                    switch (Binder.ConnectionSessionType)
                    {
                        case ConnectionSessionType.Database:
                            sqlBinder.ConnectionType = ConnectionType.Database;
                            sqlBinder.BuildConnectionString = Binder.BuildConnectionString;
                            break;
                        case ConnectionSessionType.Custom:
                            sqlBinder.ConnectionType = ConnectionType.Custom;
                            sqlBinder.CustomeCorrectString = Binder.CustomeCorrectString;
                            sqlBinder.CustomeString = Binder.CustomeString;
                            break;
                        case ConnectionSessionType.File:
                            sqlBinder.ConnectionType = ConnectionType.File;
                            sqlBinder.BuildConnectionFile = Binder.BuildConnectionFile;
                            break;
                    }
                    break;
                case HostTypeConnection.System:
                    sqlBinder.ConnectionType = ConnectionType.Predefined;
                    sqlBinder.PredefinedString = Binder.PredefinedString;
                    break;
                case HostTypeConnection.Session:
                // The connecting is not pulled from
                // any connection string
                default:
                    //hoststing must be valid otherwise connection activity may ned do the string safe only
                    break;
            }
            return ResolveConnectionStringFromBinder(sqlBinder, GetSqlConnectionString);
        }
        /// <summary>
        /// Return ODBC type
        /// </summary>
        /// <param name="theType"></param>
        /// <returns></returns>
        public static OdbcType MapDataTypeToOdbcType(DataType theType)
        {
            // Cursor keeps the starting cast value, and unlisted types such as Variant, Interface
            // and IDispatch throw InvalidDataException. String, Meno and FmtMemo all map to NText,
            // and Word shares SmallInt with Smallint.
            OdbcType ReturnType = (OdbcType)0;
            switch (theType)
            {
                case DataType.String:
                    ReturnType = OdbcType.NText;
                    break;
                case DataType.Smallint:
                    ReturnType = OdbcType.SmallInt;
                    break;
                case DataType.Integer:
                    ReturnType = OdbcType.Int;
                    break;
                case DataType.Word:
                    ReturnType = OdbcType.SmallInt;
                    break;
                case DataType.Boolean:
                    ReturnType = OdbcType.Bit;
                    break;
                case DataType.Float:
                    ReturnType = OdbcType.Double;
                    break;
                case DataType.Currency:
                    ReturnType = OdbcType.Decimal;
                    break;
                case DataType.Date:
                    ReturnType = OdbcType.Date;
                    break;
                case DataType.Time:
                    ReturnType = OdbcType.Time;
                    break;
                case DataType.DateTime:
                    ReturnType = OdbcType.DateTime;
                    break;
                case DataType.Bytes:
                    ReturnType = OdbcType.Binary;
                    break;
                case DataType.VarBytes:
                    ReturnType = OdbcType.VarBinary;
                    break;
                case DataType.Blob:
                    ReturnType = OdbcType.Binary;
                    break;
                case DataType.Meno:
                    ReturnType = OdbcType.NText;
                    break;
                case DataType.Graphic:
                    ReturnType = OdbcType.Image;
                    break;
                case DataType.FmtMemo:
                    ReturnType = OdbcType.NText;
                    break;
                case DataType.TypeBinary:
                    ReturnType = OdbcType.Binary;
                    break;
                case DataType.Cursor:
                    break;
                case DataType.FixedChar:
                    ReturnType = OdbcType.Char;
                    break;
                case DataType.WideString:
                    ReturnType = OdbcType.NChar;
                    break;
                case DataType.Largeint:
                    ReturnType = OdbcType.BigInt;
                    break;
                case DataType.Guid:
                    ReturnType = OdbcType.UniqueIdentifier;
                    break;
                default:
                    throw new InvalidDataException();
            }
            return ReturnType;
        }
        /// <param name="theType"></param>
        /// <returns></returns>
        public static OleDbType MapDataTypeToOleDbType(DataType theType)
        {
            // Every listed case overwrites the starting BigInt. Unlike in the ODBC mapping, Cursor
            // is not listed here and throws. Meno, FmtMemo and WideString map to LongVarWChar,
            // while plain String maps to VarWChar.
            OleDbType ReturnType = OleDbType.BigInt;
            switch (theType)
            {
                case DataType.String:
                    ReturnType = OleDbType.VarWChar;
                    break;
                case DataType.Smallint:
                    ReturnType = OleDbType.SmallInt;
                    break;
                case DataType.Integer:
                    ReturnType = OleDbType.Integer;
                    break;
                case DataType.Word:
                    ReturnType = OleDbType.SmallInt;
                    break;
                case DataType.Boolean:
                    ReturnType = OleDbType.Boolean;
                    break;
                case DataType.Float:
                    ReturnType = OleDbType.Double;
                    break;
                case DataType.Currency:
                    ReturnType = OleDbType.Currency;
                    break;
                case DataType.Date:
                    ReturnType = OleDbType.DBDate;
                    break;
                case DataType.Time:
                    ReturnType = OleDbType.DBTime;
                    break;
                case DataType.DateTime:
                    ReturnType = OleDbType.DBTimeStamp;
                    break;
                case DataType.Bytes:
                    ReturnType = OleDbType.Binary;
                    break;
                case DataType.VarBytes:
                    ReturnType = OleDbType.VarBinary;
                    break;
                case DataType.Blob:
                    ReturnType = OleDbType.Binary;
                    break;
                case DataType.Meno:
                    ReturnType = OleDbType.LongVarWChar;
                    break;
                case DataType.FmtMemo:
                    ReturnType = OleDbType.LongVarWChar;
                    break;
                case DataType.TypeBinary:
                    ReturnType = OleDbType.Binary;
                    break;
                case DataType.FixedChar:
                    ReturnType = OleDbType.Char;
                    break;
                case DataType.WideString:
                    ReturnType = OleDbType.LongVarWChar;
                    break;
                case DataType.Largeint:
                    ReturnType = OleDbType.BigInt;
                    break;
                case DataType.Variant:
                    ReturnType = OleDbType.Variant;
                    break;
                case DataType.Interface:
                    ReturnType = OleDbType.IUnknown;
                    break;
                case DataType.IDispatch:
                    ReturnType = OleDbType.IUnknown;
                    break;
                case DataType.Guid:
                    ReturnType = OleDbType.Guid;
                    break;
                default:
                    throw new InvalidDataException();
            }
            return ReturnType;
        }
        /// <summary>
        /// Set the timeout in seconds. It will be shorten in the future.
        /// </summary>
        /// <param name="theAmount"></param>
        /// <param name="theMeasure"></param>
        /// <returns></returns>
        public static int TimeoutInSeconds(double theAmount, Measure theMeasure)
        {
            // Converts an amount and unit to whole seconds with a floor of 15. Convert.ToInt32
            // rounds to the nearest integer with ties going to even, so 20.5 seconds gives 20 and
            // 21.5 gives 22. A Measure outside the four cases keeps TimeSpan.MinValue, whose large
            // negative total falls under the floor and gives 15.
            TimeSpan timeoutSet = TimeSpan.MinValue;
            switch (theMeasure)
            {
                case Measure.Milliseconds:
                    timeoutSet = TimeSpan.FromMilliseconds(theAmount);
                    break;
                case Measure.Seconds:
                    timeoutSet = TimeSpan.FromSeconds(theAmount);
                    break;
                case Measure.Minutes:
                    timeoutSet = TimeSpan.FromMinutes(theAmount);
                    break;
                case Measure.Hours:
                    timeoutSet = TimeSpan.FromHours(theAmount);
                    break;
            }
            // We need to cap the timeouts at a minimum of 15 seconds
            if (timeoutSet.TotalSeconds < 15)
                return 15;
            return Convert.ToInt32(timeoutSet.TotalSeconds);
        }

        #region Delegates 
        /// <param name="Name"></param>
        /// <returns></returns>
        public delegate string GetPredefinedSqlConnectionStringHandler(string Name);
        /// <param name="Expression"></param>
        /// <returns></returns>
        public delegate string EvaluateStoredProcValue(string Expression);
        #endregion
    }
}
