/*
 * Four activities work against database sessions kept by name in the runtime's Sessions map. The
 * open activity resolves a connection string, may ask the user for credentials, converts its
 * timeout to seconds and stores the new session under the step's session name. The close activity
 * looks that name up, closes the connection and removes the entry. The query and stored-procedure
 * activities go through SessionActivity.Run, which either borrows the named session or opens a
 * connection for that one step and closes it afterwards. Connect turns a DatabaseSessionException
 * into an ActivityException with the same code.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AutoMate.Plugins.Attributes;
using AutoMate.Plugins.Database.Actions;
using AutoMate.Plugins.Database.Binders.Database;
using AutoMate.Resources.Plugins.Database;

namespace AutoMate.Plugins.Database.Activities.Database
{
    /// <summary>
    /// Opens a database session and keeps it under its name.
    /// </summary>
    [Activity(Id = "open")]
    public class OpenSQLConnectionActivity : Activity<OpenSQLConnectionBinder>
    {
        protected override void Run(OpenSQLConnectionBinder binder, TaskRuntime runtime)
        {
            // The runtime's lookup is passed as a delegate, so a predefined connection name is
            // turned into its string only when the binder selects one.
            string ConnectionString = DatabaseSession.ResolveConnectionStringFromBinder(binder, runtime.GetPredefinedConnectionString);
            // The credentials stay empty unless the step asks for them, and the session is then
            // opened with whatever the connection string itself carries.
            string Username = string.Empty;
            string Password = string.Empty;
            if (binder.PromptUser)
            {
                bool IsOKClicked;
                //aborting the task closes the login dialog
                using (runtime.CancellationToken.Register(DatabaseSession.AbortAuthBox))
                {
                    // Leaving the using block disposes the registration, so a cancellation that
                    // comes after the dialog has closed no longer calls AbortAuthBox.
                    IsOKClicked = DatabaseSession.GetUsernameAndPassword(out Username, out Password);
                }
                // Without OK the step fails with OperationCancelled before any session is created
                // or stored.
                if (!IsOKClicked)
                    throw new ActivityException(DatabaseError.OperationCancelled, R.OperationCancelled);
            }
            int TimeoutInS = DatabaseSession.TimeoutInSeconds(Convert.ToDouble(binder.TimeOutAfter), binder.TimeOutMeasure);
            // The indexer overwrites an entry that already has this session name. It does not add
            // a second one.
            runtime.Sessions[binder.SessionName] = SessionActivity.Connect(() => new DatabaseSession(ConnectionString, Username, Password, TimeoutInS));
        }
    }

    /// <summary>
    /// Closes a session and forgets it.
    /// </summary>
    [Activity(Id = "close")]
    public class CloseSQLConnectionActivity : Activity<CloseSQLConnectionBinder>
    {
        protected override void Run(CloseSQLConnectionBinder binder, TaskRuntime runtime)
        {
            // GetSession throws SessionNotFound for an unknown name, so in that case nothing is
            // closed or removed.
            SessionActivity.GetSession(binder, runtime).CloseConnection();
            runtime.Sessions.Remove(binder.SessionName);
        }
    }

    /// <summary>
    /// Runs a SQL statement; its result becomes a dataset.
    /// </summary>
    [Activity(Id = "sql_query", LegacyTag = "amsqlquery")]
    public class SQLQueryActivity : Activity<SQLQueryBinder>
    {
        protected override void Run(SQLQueryBinder binder, TaskRuntime runtime)
        {
            SessionActivity.Run(binder, runtime, binder.TimeOutAfter, binder.TimeOutMeasure, session =>
            {
                // Only the first table of the result becomes the dataset, and its row count is
                // taken from the session's TotalRowAffected.
                DataSet Result = session.SelectQuery(binder, runtime.CancellationToken);
                // With no dataset name the statement still runs, and its result is dropped.
                if (!string.IsNullOrEmpty(binder.Dataset))
                    runtime.SetDataset(binder.Dataset, Result.Tables[0], session.TotalRowAffected, binder.DateTimeFormat);
            });
        }
    }

    /// <summary>
    /// Runs a stored procedure; its output values go to variables and its rows to a dataset.
    /// </summary>
    [Activity(Id = "stored_procedure", LegacyTag = "amsqlstoredproc")]
    public class StoredProcedureActivity : Activity<StoredProcedureBinder>
    {
        protected override void Run(StoredProcedureBinder binder, TaskRuntime runtime)
        {
            SessionActivity.Run(binder, runtime, binder.TimeOutAfter, binder.TimeOutMeasure, session =>
            {
                Dictionary<string, object> ReturnValues = new Dictionary<string, object>();
                // The session fills ReturnValues. Each entry is then copied into the runtime's
                // variables and overwrites any variable with the same name.
                DataSet Result = session.StoredProcedure(binder.StoredProcedure, binder, runtime.CancellationToken, ReturnValues, runtime.Evaluate);
                foreach (KeyValuePair<string, object> ReturnValue in ReturnValues)
                    runtime.Variables[ReturnValue.Key] = ReturnValue.Value;
                // Unlike the query step, the count passed here is the first table's row count, not
                // the session's affected-row total.
                if (!string.IsNullOrEmpty(binder.Dataset))
                    runtime.SetDataset(binder.Dataset, Result.Tables[0], Result.Tables[0].Rows.Count, binder.DateTimeFormat);
            });
        }
    }

    /// <summary>
    /// What the activities share: the named session, or the step's own connection.
    /// </summary>
    internal static class SessionActivity
    {
        internal static DatabaseSession GetSession(Utilities.UI.GenericBinder binder, TaskRuntime runtime)
        {
            IDisposable Session;
            // A missing name and an entry that is not a DatabaseSession both give the same
            // SessionNotFound error.
            if (!runtime.Sessions.TryGetValue(binder.SessionName, out Session) || !(Session is DatabaseSession))
                throw new ActivityException(DatabaseError.SessionNotFound, R.SessionNotFound);
            return (DatabaseSession)Session;
        }

        internal static DatabaseSession Connect(Func<DatabaseSession> open)
        {
            try
            {
                return open();
            }
            catch (DatabaseSessionException e)
            {
                // The session's numeric code is cast straight to DatabaseError, so the two code
                // sets must share their values.
                throw new ActivityException((DatabaseError)e.Code, e.Message);
            }
        }

        /// <summary>
        /// Runs the work on the step's session, or on its own connection, opened before and closed after.
        /// </summary>
        internal static void Run(SessionBinder binder, TaskRuntime runtime, string TimeOutAfter, Measure TimeOutMeasure, Action<DatabaseSession> work)
        {
            // In session mode the connection is neither opened nor closed here, and it stays open
            // for later steps. Every other mode builds its own connection below.
            if (binder.HostTypeConnection == HostTypeConnection.Session)
            {
                work(GetSession(binder, runtime));
                return;
            }
            string ConnectionString = DatabaseSession.ResolveConnectionStringFromBinder(binder, runtime.GetPredefinedConnectionString);
            int TimeoutInS = DatabaseSession.TimeoutInSeconds(Convert.ToDouble(TimeOutAfter), TimeOutMeasure);
            // This constructor takes no username or password, so a connection made for a single
            // step never prompts.
            DatabaseSession Session = Connect(() => new DatabaseSession(ConnectionString, TimeoutInS));
            try
            {
                work(Session);
            }
            finally
            {
                // The connection is closed in finally, so it is released even when the work throws
                // or is cancelled.
                Session.CloseConnection();
            }
        }
    }
}
