/*
 * Maps the connection parameters of a query or stored-procedure step onto one of three
 * HostTypeConnection modes, and back again. Load lets an OpenSQLConnectionBinder parse the
 * parameters, so the fields are read exactly as the open step reads them, then copies them across
 * and chooses the mode. Save writes the session name alone, the predefined connection name alone,
 * or a full connection through an OpenSQLConnectionBinder. Both methods stop right after the base
 * call when no context is given.
 */
using AutoMate.Plugins.Database.Actions;
using AutoMate.Utilities.UI;

namespace AutoMate.Plugins.Database.Binders.Database
{
    /// <summary>
    /// Where a query or stored procedure step gets its connection: a session, a predefined
    /// connection, or the step's own connection, read and written as the open step does.
    /// </summary>
    public class SessionBinder : GenericBinder
    {
        private HostTypeConnection _HostTypeConnection;
        private ConnectionSessionType _ConnectionSessionType;
        private string _BuildConnectionString;
        private string _CustomeString;
        private string _CustomeCorrectString;
        private string _BuildConnectionFile;
        private string _PredefinedString;

        public HostTypeConnection HostTypeConnection { get { return _HostTypeConnection; } set { _HostTypeConnection = value; RaisePropertyChanged("HostTypeConnection"); } }
        public ConnectionSessionType ConnectionSessionType { get { return _ConnectionSessionType; } set { _ConnectionSessionType = value; RaisePropertyChanged("ConnectionSessionType"); } }
        public string BuildConnectionString { get { return _BuildConnectionString; } set { _BuildConnectionString = value; RaisePropertyChanged("BuildConnectionString"); } }
        public string CustomeString { get { return _CustomeString; } set { _CustomeString = value; RaisePropertyChanged("CustomeString"); } }
        public string CustomeCorrectString { get { return _CustomeCorrectString; } set { _CustomeCorrectString = value; RaisePropertyChanged("CustomeCorrectString"); } }
        public string BuildConnectionFile { get { return _BuildConnectionFile; } set { _BuildConnectionFile = value; RaisePropertyChanged("BuildConnectionFile"); } }
        public string PredefinedString { get { return _PredefinedString; } set { _PredefinedString = value; RaisePropertyChanged("PredefinedString"); } }

        /// <summary>
        /// These are the AML parameter names for a session reference and a predefined connection.
        /// </summary>
        private const string PSession = "SESSION";
        private const string PPredefinedString = "PREDEFINEDCONNECTION";

        public override void Load(AmlParam p, IContext context)
        {
            base.Load(p, context);
            //without a context (upgrading a step) nothing can be decrypted, so the step stays as it is
            if (context == null)
                return;
            // Example: a step carrying SESSION loads as Session mode, a Predefined connection type
            // loads as System, and a Database type with a built string loads as Host.
            OpenSQLConnectionBinder connection = new OpenSQLConnectionBinder();
            connection.Load(p, context);
            SessionName = connection.SessionName;
            // The cast keeps the numeric value, so the members of ConnectionType and
            // ConnectionSessionType must line up one to one. Save casts back the same way.
            ConnectionSessionType = (ConnectionSessionType)connection.ConnectionType;
            BuildConnectionString = connection.BuildConnectionString;
            CustomeString = connection.CustomeString;
            CustomeCorrectString = connection.CustomeCorrectString;
            BuildConnectionFile = connection.BuildConnectionFile;
            PredefinedString = connection.PredefinedString;
            //a step that names no connection runs on a session
            if (p.Has(PSession) || (connection.ConnectionType == ConnectionType.Database && string.IsNullOrEmpty(BuildConnectionString)))
                HostTypeConnection = HostTypeConnection.Session;
            else if (connection.ConnectionType == ConnectionType.Predefined)
                HostTypeConnection = HostTypeConnection.System;
            else
                HostTypeConnection = HostTypeConnection.Host;
        }

        public override void Save(AmlParam p, IContext context)
        {
            base.Save(p, context);
            if (context == null)
                return;
            switch (HostTypeConnection)
            {
                case HostTypeConnection.Session:
                    // Only the session name is written in this mode. The connection fields held by
                    // this binder are not saved.
                    context.Info.Action.SetSessionName(p, SessionName);
                    break;
                case HostTypeConnection.System:
                    // Only the predefined connection's name is stored, not the string it stands
                    // for.
                    p.Set(PPredefinedString, PredefinedString);
                    break;
                // Host mode and any other value fall here and save a complete connection.
                default:
                    OpenSQLConnectionBinder connection = new OpenSQLConnectionBinder();
                    connection.ConnectionType = (ConnectionType)ConnectionSessionType;
                    connection.BuildConnectionString = BuildConnectionString;
                    connection.CustomeString = CustomeString;
                    connection.CustomeCorrectString = CustomeCorrectString;
                    // The connection is marked protected exactly when CustomeCorrectString holds
                    // text.
                    connection.IsProtected = !string.IsNullOrEmpty(CustomeCorrectString);
                    connection.BuildConnectionFile = BuildConnectionFile;
                    // The connection binder is always saved with a fixed 15-second timeout,
                    // whatever timeout fields this step holds.
                    connection.TimeOutAfter = "15";
                    connection.TimeOutMeasure = Measure.Seconds;
                    // This writes into the same parameter set that the base Save filled.
                    connection.Save(p, context);
                    break;
            }
        }
    }
}
