/*
 * Binders that move the settings of database actions between an AmlParam and bindable properties
 * that raise change notifications. Each Load reads keys from the parameter into properties, and
 * each Save writes them back, usually leaving out values equal to the defaults Load would restore.
 * The open-connection binder keeps one shared "connection" key whose content depends on the
 * connection type, with a one-character prefix and encryption through the context for some types.
 * The stored-procedure binder reads parameters either as stored objects or, failing that, as
 * parallel comma-delimited lists, and Save always writes the object form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using AutoMate.Utilities.UI;
using AutoMate.Resources.Plugins.Database;
using AutoMate.Plugins.Database.Actions;
using Data = System.Data;
using OleDB = System.Data.OleDb;
using Sql = System.Data.SqlClient;

namespace AutoMate.Plugins.Database.Binders.Database
{    
    /// <summary>
    /// Holds the properties shared by connection editors; every setter stores the value and then
    /// raises a change notification with that property's own name, so bound views refresh.
    /// </summary>
    public class SqlConnectionBinder : GenericBinder
    {
        private string _CustomeString;
        /// <summary>
        /// Decrypted value read from the CONNECTIONSTRING key in OpenSQLConnectionBinder.Load; when
        /// non-empty it replaces CustomeString at the end of the Custom branch.
        /// </summary>
        private string _connctionString;
        /// <summary>
        /// For a protected custom connection, holds the decrypted real string while CustomeString
        /// only shows a mask; Save re-encrypts it when the mask is left unchanged, and Load sets it
        /// to empty for unprotected ones.
        /// </summary>
        private string _CustomeCorrectString;
        private string _PredefinedString;
        private AutoMate.Plugins.Database.Actions.ConnectionType _ConnectionType;

        private string _BuildConnectionString;

        private string _BuildConnectionFile;

        private string _Connection;
        private string _TimeOutAfter;
        private AutoMate.Plugins.Database.Actions.Measure _TimeOutMeasure;

        public string CustomeString { get { return _CustomeString; } set { _CustomeString = value; RaisePropertyChanged("CustomeString"); } }
        public string connctionString { get { return _connctionString; } set { _connctionString = value; RaisePropertyChanged("connctionString"); } }
        public string CustomeCorrectString { get { return _CustomeCorrectString; } set { _CustomeCorrectString = value; RaisePropertyChanged("CustomeCorrectString"); } }
        public string PredefinedString { get { return _PredefinedString; } set { _PredefinedString = value; RaisePropertyChanged("PredefinedString"); } }
        public AutoMate.Plugins.Database.Actions.ConnectionType ConnectionType { get { return _ConnectionType; } set { _ConnectionType = value; RaisePropertyChanged("ConnectionType"); } }

        public string BuildConnectionString { get { return _BuildConnectionString; } set { _BuildConnectionString = value; RaisePropertyChanged("BuildConnectionString"); } }

        public string BuildConnectionFile { get { return _BuildConnectionFile; } set { _BuildConnectionFile = value; RaisePropertyChanged("BuildConnectionFile"); } }

        public string Connection { get { return _Connection; } set { _Connection = value; RaisePropertyChanged("Connection"); } }
        public string TimeOutAfter { get { return _TimeOutAfter; } set { _TimeOutAfter = value; RaisePropertyChanged("TimeOutAfter"); } }
        public AutoMate.Plugins.Database.Actions.Measure TimeOutMeasure { get { return _TimeOutMeasure; } set { _TimeOutMeasure = value; RaisePropertyChanged("TimeOutMeasure"); } }
    }

    /// <summary>
    /// Loads and saves an open-connection action, resolving which connection type applies and then
    /// decoding the stored connection value for that type.
    /// </summary>
    public class OpenSQLConnectionBinder : SqlConnectionBinder
    {
        private string _ButtonConnection;
        private string _ButtonFile;
        private bool _PromptUser;
        private bool _IsPlainText;
        private bool _IsProtected;
        public string ButtonConnection { get { return _ButtonConnection; } set { _ButtonConnection = value; RaisePropertyChanged("ButtonConnection"); } }
        public string ButtonFile { get { return _ButtonFile; } set { _ButtonFile = value; RaisePropertyChanged("ButtonFile"); } }
        public bool PromptUser { get { return _PromptUser; } set { _PromptUser = value; RaisePropertyChanged("PromptUser"); } }
        public bool IsPlainText { get { return _IsPlainText; } set { _IsPlainText = value; RaisePropertyChanged("IsPlainText"); } }
        public bool IsProtected { get { return _IsProtected; } set { _IsProtected = value; RaisePropertyChanged("IsProtected"); } }
        private const string PIsPlainText = "PlainText";
        private const string PConnectionType = "ConnectionType";
   public const AutoMate.Plugins.Database.Actions.ConnectionType Default_ConnectionType = AutoMate.Plugins.Database.Actions.ConnectionType.Database;
        private const string PBuildConnectionString = "DATABASECONNECTION";
        private const string PBuildConnectionFile = "DATALINKFILE";
        private const string PCustomeString = "CONNECTIONSTRING";
        private const string PPredefinedString = "PREDEFINEDCONNECTION";
        private const string PTimeOut = "TIMEOUT";
        private const string PTimeOutMeasure = "MEASURE";
   public const AutoMate.Plugins.Database.Actions.Measure Default_TimeOut = AutoMate.Plugins.Database.Actions.Measure.Seconds;
        private const string PPromptUser = "LOGIN";
        /// <summary>
        /// One key shared by every connection type: it holds the built connection, the custom
        /// string, the file or the predefined name, depending on ConnectionType.
        /// </summary>
        private const string PConnection = "connection";

        public override void Load(AmlParam p, IContext context)
        {
            base.Load(p, context);
            SessionName = context.Info.Action.GetSessionName(p);
            // Database is the fallback when no type is stored, which is why Save writes the type
            // only for other values.
            ConnectionType = p.GetEnum<AutoMate.Plugins.Database.Actions.ConnectionType>(PConnectionType, AutoMate.Plugins.Database.Actions.ConnectionType.Database, false);

            // Default labels for a missing connection; the Database branch replaces both only when
            // it finds a non-empty connection string.
            Connection = R.ConnectionNotDefine;
            ButtonConnection = R.BuildConnection;
            IsPlainText = p.GetBoolean(PIsPlainText);

            // Presence of CONNECTIONSTRING forces the Custom type; PREDEFINEDCONNECTION is checked
            // after it, so when both keys exist Predefined wins.
            if (p.Has(PCustomeString))
            {
                ConnectionType = AutoMate.Plugins.Database.Actions.ConnectionType.Custom;
                string ConnectionString = p.GetString(PCustomeString);
                if (context != null && ConnectionString != null)
                {
                    if (context.IsEncrypted(ConnectionString))
                    {
                        // Encrypted values beginning with AM2 go through the Decrypt overload with
                        // an extra argument; other encrypted values use the single-argument
                        // overload.
                        if (ConnectionString.StartsWith("AM2")) 
                            connctionString = context.Decrypt(ConnectionString, "TForm::TForm()"); 
                        else 
                            connctionString = context.Decrypt(ConnectionString);
                    }
                    else
                    {
                        connctionString = context.Decrypt(ConnectionString, "");
                    }
                }
            }
            if (p.Has(PPredefinedString))
            {
                ConnectionType = AutoMate.Plugins.Database.Actions.ConnectionType.Predefined;
                PredefinedString = p.GetString(PPredefinedString);
            }
            if (ConnectionType == AutoMate.Plugins.Database.Actions.ConnectionType.Database)
            {
                string connString = p.GetString(PConnection, null);
                if (!string.IsNullOrEmpty(connString))
                {
                    // Save writes this value with a leading "0", so the first character is dropped
                    // before decryption; for example a stored "0abc" is decoded from "abc".
                    connString = connString.Substring(1);
                    if (context != null && connString != null)
                    {
                        // The two second arguments are tried in turn; a value matching neither is
                        // kept as read, with its prefix already removed.
                        if (context.IsEncrypted(connString, "the database connection is invalid"))
                            connString = context.Decrypt(connString, "the database connection is invalid");
                        else if (context.IsEncrypted(connString, "please provide a connection string"))
                            connString = context.Decrypt(connString, "please provide a connection string");
                    }
                }
               
                // An empty result, from a missing key or an empty decryption, leaves the
                // not-defined labels in place and BuildConnectionString unset.
                if (!string.IsNullOrEmpty(connString))
                {
                    Connection = R.ConnectionCreteDatalink;
                    ButtonConnection = R.Editconnection;
                    BuildConnectionString = connString;
                }
            }
            if (ConnectionType == AutoMate.Plugins.Database.Actions.ConnectionType.Custom)
            { 
                string CustomeString1 = p.GetString(PConnection);
                string CustomeString2 = p.GetString(PConnection);
                // Cleared first so that an unprotected or unreadable value leaves nothing for Save
                // to re-encrypt.
                CustomeCorrectString = string.Empty;
                try
                {
                    if (!string.IsNullOrEmpty(CustomeString1))
                    {
                        // Protected values are saved as "1" plus the encrypted text, so the
                        // protection check runs on the string without its first character.
                        CustomeString1 = CustomeString1.Substring(1);
                        if (context != null && CustomeString1 != null)
                        {
                            if (context.IsEncrypted(CustomeString1, "please provide a connection string"))
                            {
                                // The real string stays only in CustomeCorrectString; the eight
                                // asterisks are what Save later compares against to tell whether
                                // the user typed a new value.
                                IsProtected = true;
                                string con = context.Decrypt(CustomeString1, "please provide a connection string");
                                CustomeCorrectString = con; //for save action , editor text box summary correct connection string here
                                CustomeString = new string('*', 8);//for display
                            }
                            else
                            {
                                // Unprotected values carry no prefix, so the full unstripped value
                                // is used here; for example a saved "Server=x" yields "erver=x"
                                // above, fails the protected check, and CustomeString starts again
                                // from the whole "Server=x".
                                CustomeString = CustomeString2;
                                if (context.IsEncrypted(CustomeString))
                                {
                                    if (CustomeString2.StartsWith("AM2")) 
                                        CustomeString = context.Decrypt(CustomeString2, "TForm::TForm()"); 
                                    else 
                                        CustomeString = context.Decrypt(CustomeString2);
                                }
                                else
                                {
                                    CustomeString = context.Decrypt(CustomeString2, "");
                                }
                                IsProtected = false;
                                CustomeCorrectString = string.Empty;
                            }
                        }
                    }
                    else 
                    {
                        // An empty stored value is shown as is and leaves IsProtected unchanged.
                        CustomeString = CustomeString1;
                    }
                }
                catch (Exception)
                {
                    // Any exception during decoding falls back to the raw stored value, prefix
                    // included.
                    CustomeString = CustomeString1;
                }
               
                // A value from the CONNECTIONSTRING key overrides whatever the shared connection
                // key produced.
                if (!string.IsNullOrEmpty(connctionString))
                {
                    CustomeString = connctionString;
                }
            }
            // File and Predefined types keep their value in the shared key with no prefix and no
            // encryption.
            if (ConnectionType == AutoMate.Plugins.Database.Actions.ConnectionType.File)
            {
                BuildConnectionFile = p.GetString(PConnection, null);
            }

            // A name from PREDEFINEDCONNECTION wins; the shared connection key is read only when
            // that name is null or empty.
            if (ConnectionType == AutoMate.Plugins.Database.Actions.ConnectionType.Predefined)
            {
                if (!string.IsNullOrEmpty(PredefinedString))
                {
                    PredefinedString = PredefinedString;
                }
                else
                {
                    PredefinedString = p.GetString(PConnection, null);
                }
            }

            // Timeout defaults to "15" in Seconds, the same pair Save treats as the default and
            // leaves out.
            TimeOutMeasure = p.GetEnum<AutoMate.Plugins.Database.Actions.Measure>(PTimeOutMeasure, AutoMate.Plugins.Database.Actions.Measure.Seconds, false);
            TimeOutAfter = p.GetString(PTimeOut, "15");

            PromptUser = p.GetBoolean(PPromptUser);
        }

        /// <summary>
        /// Writes the settings back in the encoding Load expects: the type only when not Database,
        /// the connection key per type, and timeout keys only when they differ from the defaults.
        /// </summary>
        public override void Save(AmlParam p, IContext context)
        {
            base.Save(p, context);


            context.Info.Action.SetSessionName(p, SessionName);
            if (ConnectionType != AutoMate.Plugins.Database.Actions.ConnectionType.Database)
            {
                p.Set(PConnectionType, ConnectionType);
            }

            if (ConnectionType == AutoMate.Plugins.Database.Actions.ConnectionType.Database)
            {
                if (!string.IsNullOrEmpty(BuildConnectionString))
                {
                    // Prefixed with "0" so that Load's Substring(1) removes exactly this character
                    // before decryption.
                    string encString = context.Encrypt(BuildConnectionString, "the database connection is invalid");
                    encString = "0" + encString;
                    p.Set(PConnection, encString);
                }
            }
            if (ConnectionType == AutoMate.Plugins.Database.Actions.ConnectionType.Custom)
            {
                string UserInput = CustomeString;
                // Protected strings are always saved encrypted with a "1" prefix; the three
                // branches differ only in which text is encrypted.
                if (IsProtected)
                {
                    // No stored real value means the text was never masked, so the current input
                    // is encrypted.
                    if (string.IsNullOrEmpty(CustomeCorrectString))
                    {
                        string encString = context.Encrypt(UserInput, "please provide a connection string");
                        encString = "1" + encString;
                        p.Set(PConnection, encString);
                    }
                    else if (!CustomeString.Equals("********") && !string.IsNullOrEmpty(CustomeCorrectString))
                    {
                        // The user replaced the mask with new text, so that text is saved instead
                        // of the stored value.
                        string encString = context.Encrypt(UserInput, "please provide a connection string");
                        encString = "1" + encString;
                        p.Set(PConnection, encString);
                    }
                    else//the user did not change the masked connection string, so the stored one is kept
                    {
                        // The mask was left unchanged, so the decrypted value kept from Load is
                        // encrypted again rather than the asterisks.
                        string preEncString = context.Encrypt(CustomeCorrectString, "please provide a connection string");
                        preEncString = "1" + preEncString;
                        p.Set(PConnection, preEncString);                      
                    }
                }
                else
                {
                    // Unprotected input is written as typed and without prefix, which Load relies
                    // on when it rereads the full value.
                    p.Set(PConnection, UserInput);
                }             
            }
            if (ConnectionType == AutoMate.Plugins.Database.Actions.ConnectionType.File)
            {
                p.Set(PConnection, BuildConnectionFile);
            }
            if (ConnectionType == AutoMate.Plugins.Database.Actions.ConnectionType.Predefined)
            {
                p.Set(PConnection, PredefinedString);
            }
            // TIMEOUT is omitted only when the value is "15" and the measure is Seconds; "30" in
            // Seconds or "15" in any other measure is written.
            if (!TimeOutAfter.Equals("15") || TimeOutMeasure != AutoMate.Plugins.Database.Actions.Measure.Seconds)
            {
                p.Set(PTimeOut, TimeOutAfter);
            }
            if (TimeOutMeasure != AutoMate.Plugins.Database.Actions.Measure.Seconds)
            {
                p.Set(PTimeOutMeasure, TimeOutMeasure);
            }
            // LOGIN is always written, even when false.
            p.Set(PPromptUser, PromptUser);
        }
    }

    /// <summary>
    /// Only carries the session name between the parameter and the binder.
    /// </summary>
    public class CloseSQLConnectionBinder : GenericBinder
    {
        public override void Load(AmlParam p, IContext context)
        {
            base.Load(p, context);
            SessionName = context.Info.Action.GetSessionName(p);
        }
        public override void Save(AmlParam p, IContext context)
        {
            base.Save(p, context);
            context.Info.Action.SetSessionName(p, SessionName);
        }
    }

    /// <summary>
    /// Binder for a query action: the presence of CACHEDAFTER decides the cache type, and optional
    /// values are written only when set.
    /// </summary>
    public class SQLQueryBinder : SessionBinder
    {
        private AutoMate.Plugins.Database.Actions.ConnectionStringType _ConnectionStringType;
        private string _Dataset;
        private string _SQLStatement;
        private bool _DateTimeFormat;
        private AutoMate.Plugins.Database.Actions.CacheType _CacheType;
        private string _Expression;
        private string _MaxRowReturned;
        private string _TimeOutAfter;
        private AutoMate.Plugins.Database.Actions.Measure _TimeOutMeasure;

        public AutoMate.Plugins.Database.Actions.ConnectionStringType ConnectionStringType { get { return _ConnectionStringType; } set { _ConnectionStringType = value; RaisePropertyChanged("ConnectionStringType"); } }
        public string Dataset { get { return _Dataset; } set { _Dataset = value; RaisePropertyChanged("Dataset"); } }
        public string SQLStatement { get { return _SQLStatement; } set { _SQLStatement = value; RaisePropertyChanged("SQLStatement"); } }
        public bool DateTimeFormat { get { return _DateTimeFormat; } set { _DateTimeFormat = value; RaisePropertyChanged("DateTimeFormat"); } }
        public AutoMate.Plugins.Database.Actions.CacheType CacheType { get { return _CacheType; } set { _CacheType = value; RaisePropertyChanged("CacheType"); } }
        public string Expression { get { return _Expression; } set { _Expression = value; RaisePropertyChanged("Expression"); } }
        public string MaxRowReturned { get { return _MaxRowReturned; } set { _MaxRowReturned = value; RaisePropertyChanged("MaxRowReturned"); } }
        public string TimeOutAfter { get { return _TimeOutAfter; } set { _TimeOutAfter = value; RaisePropertyChanged("TimeOutAfter"); } }
        public AutoMate.Plugins.Database.Actions.Measure TimeOutMeasure { get { return _TimeOutMeasure; } set { _TimeOutMeasure = value; RaisePropertyChanged("TimeOutMeasure"); } }

        private const string PDataset = "RESULTDATASET";
        private const string PDateTimeFormat = "INCLUDEMILLISECONDS";
        private const string PMaxRowReturned = "MAXROWS";
        private const string PTimeOut = "TIMEOUT";
        private const string PTimeOutMeasure = "MEASURE";
   public const AutoMate.Plugins.Database.Actions.Measure Default_TimeOut = AutoMate.Plugins.Database.Actions.Measure.Seconds;

        public override void Load(AmlParam p, IContext context)
        {
            base.Load(p, context);            
            Dataset = p.GetString(PDataset, null);            
            DateTimeFormat = p.GetBoolean(PDateTimeFormat);            
            SQLStatement = p.GetString("SQLQUERY");            
            // CACHEDAFTER present means cached results, with its value as the expression; absent
            // means never cached.
            if (p.Has("CACHEDAFTER"))
            {
                CacheType = AutoMate.Plugins.Database.Actions.CacheType.UseCached;
                Expression = p.GetString("CACHEDAFTER"); 
            }
            if (!p.Has("CACHEDAFTER"))
            {
                CacheType = AutoMate.Plugins.Database.Actions.CacheType.NeverCached;
            }
            MaxRowReturned = p.GetString(PMaxRowReturned, null); 
            // Unlike the open-connection binder there is no "15" default here: an absent timeout
            // stays null and Save then writes no TIMEOUT key.
            TimeOutAfter = p.GetString(PTimeOut, null); 
            TimeOutMeasure = p.GetEnum<AutoMate.Plugins.Database.Actions.Measure>(PTimeOutMeasure, AutoMate.Plugins.Database.Actions.Measure.Seconds, false);
        }

        public override void Save(AmlParam p, IContext context)
        {
            base.Save(p, context);            
            if (!string.IsNullOrEmpty(Dataset))
            {
                p.Set(PDataset, Dataset);
            }
            p.Set(PDateTimeFormat, DateTimeFormat);
            p.Set("SQLQUERY", SQLStatement);            
            // Only UseCached writes CACHEDAFTER, which is the key Load tests to restore that type.
            if (CacheType == AutoMate.Plugins.Database.Actions.CacheType.UseCached)
            {
                p.Set("CACHEDAFTER", Expression);
            }            
            if (!string.IsNullOrEmpty(MaxRowReturned))
            {
                p.Set(PMaxRowReturned, MaxRowReturned);
            }
            if (!string.IsNullOrEmpty(TimeOutAfter))
            {
                p.Set(PTimeOut, TimeOutAfter);
            }
            if (TimeOutMeasure != AutoMate.Plugins.Database.Actions.Measure.Seconds)
            {
                p.Set(PTimeOutMeasure, TimeOutMeasure);
            }

        }
    }
    
    /// <summary>
    /// Binder for a stored-procedure action whose parameters are kept as a collection of Parameter
    /// objects, with a fallback reader for comma-delimited lists.
    /// </summary>
    public class StoredProcedureBinder : SessionBinder, IMultiObjectBinder
    {
        private AutoMate.Plugins.Database.Actions.ConnectionStringType _ConnectionStringType;
        private string _StoredProcedure;
        private string _Dataset;
        private bool _DateTimeFormat;
        private string _TimeOutAfter;
        private AutoMate.Plugins.Database.Actions.Measure _TimeOutMeasure;

        /// <summary>
        /// Created here so Load can clear and fill the collection without a null check.
        /// </summary>
        public StoredProcedureBinder()
        {
            Parameters = new System.Collections.ObjectModel.ObservableCollection<Parameter>();
        }

        public ObservableCollection<Parameter> Parameters { get; set; }
        
        private const string PConnectionStringType = "CONNECTIONTYPE";
 
        public const AutoMate.Plugins.Database.Actions.ConnectionStringType Default_ConnectionStringType = AutoMate.Plugins.Database.Actions.ConnectionStringType.CustomConnectionString;
        private const string PStoredProcedure = "PROCEDURE";
        private const string PNames = "NAMES";
        private const string PDirection = "DIRECTIONS";
        private const string PVariables = "VARIABLES";
        private const string PType = "TYPES";
        private const string PValues = "VALUES";
        private const string PPrecision = "PRECISIONS";
        private const string PNumScales = "NUMSCALES";
        private const string PSizes = "SIZES";
        private const string PAttribute = "ATTRIBUTES";
        private const string PSigned = "SIGNED";
        private const string PNull = "NULL";
        private const string PLong = "LONG";
        private const string PDataset = "RESULTDATASET";
        private const string PTimeOut = "TIMEOUT";
        private const string PTimeOutMeasure = "MEASURE";
        public const AutoMate.Plugins.Database.Actions.Measure Default_TimeOut = AutoMate.Plugins.Database.Actions.Measure.Seconds;
        private const string PDateTimeFormat = "INCLUDEMILLISECONDS";

        public AutoMate.Plugins.Database.Actions.ConnectionStringType ConnectionStringType { get { return _ConnectionStringType; } set { _ConnectionStringType = value; RaisePropertyChanged("ConnectionStringType"); } }
        public string StoredProcedure { get { return _StoredProcedure; } set { _StoredProcedure = value; RaisePropertyChanged("StoredProcedure"); } }
        public string Dataset { get { return _Dataset; } set { _Dataset = value; RaisePropertyChanged("Dataset"); } }
        public bool DateTimeFormat { get { return _DateTimeFormat; } set { _DateTimeFormat = value; RaisePropertyChanged("DateTimeFormat"); } }
        public string TimeOutAfter { get { return _TimeOutAfter; } set { _TimeOutAfter = value; RaisePropertyChanged("TimeOutAfter"); } }
        public AutoMate.Plugins.Database.Actions.Measure TimeOutMeasure { get { return _TimeOutMeasure; } set { _TimeOutMeasure = value; RaisePropertyChanged("TimeOutMeasure"); } }

        public override void Load(AmlParam p, IContext context)
        {
            base.Load(p, context);
            StoredProcedure = p.GetString(PStoredProcedure, null);
            Parameters.Clear();
            // Stored Parameter objects take precedence; the delimited keys are read only when none
            // were found.
            if (p.GetObjects<Parameter>() != null)
            {
                foreach (var parameter in p.GetObjects<Parameter>())
                    Parameters.Add(parameter);
            }
            if (Parameters.Count == 0)
            {
                // Each key holds one comma-delimited list, and entries at the same index describe
                // the same parameter; NAMES sets how many parameters are built.
                List<string> Attributes = new List<string>(SplitDelimited(p.GetString(PAttribute)));
                List<string> Signed = new List<string>(SplitDelimited(p.GetString(PSigned, null)));
                List<string> Null = new List<string>(SplitDelimited(p.GetString(PNull, null)));
                List<string> LongBinary = new List<string>(SplitDelimited(p.GetString(PLong, null)));
                List<string> Names = new List<string>(SplitDelimited(p.GetString(PNames, null)));
                List<string> Directions = new List<string>(SplitDelimited(p.GetString(PDirection, null)));
                List<string> Types = new List<string>(SplitDelimited(p.GetString(PType, null)));
                List<string> Values = new List<string>(SplitDelimited(p.GetString(PValues, null)));
                List<string> Precisions = new List<string>(SplitDelimited(p.GetString(PPrecision, null)));
                List<string> Numerics = new List<string>(SplitDelimited(p.GetString(PNumScales, null)));
                List<string> Sizes = new List<string>(SplitDelimited(p.GetString(PSizes, null)));
                List<string> ResultVariables = new List<string>(SplitDelimited(p.GetString(PVariables, null)));
                int count = Names.Count;
                for (int i = 0; i < count; i++)
                {
                    Parameter param = new Parameter();
                    Parameters.Add(param);
                    // An attribute entry may combine markers; each of Signed, Null and Long is
                    // found by substring, and a missing marker leaves that flag at the Parameter's
                    // default.
                    if (string.IsNullOrEmpty(Attributes[i]))
                    {
                        param.Signed = false;
                        param.Null = false;
                        param.LongBinary = false;
                    }
                    else
                    {
                        if (Attributes[i].Contains("Signed"))
                        {
                            param.Signed = true;
                        }
                        if (Attributes[i].Contains("Null"))
                        {
                            param.Null = true;
                        }
                        if (Attributes[i].Contains("Long"))
                        {
                            param.LongBinary = true;
                        }
                    }
                    // Lists shorter than NAMES leave the remaining parameters' fields unset.
                    if (i < Names.Count)
                    {
                        // A literal pair of double quotes in a list stands for an empty value.
                        param.Name = string.Equals(Names[i], "\"\"") ? string.Empty : Names[i];
                    }

                    if (i < Values.Count)
                    {
                        param.Value = string.Equals(Values[i], "\"\"") ? string.Empty : Values[i];
                    }

                    if (i < Sizes.Count)
                    {
                        param.Size = string.Equals(Sizes[i], "\"\"") ? string.Empty : Sizes[i];
                    }

                    if (i < Numerics.Count)
                    {
                        param.Numeric = string.Equals(Numerics[i], "\"\"") ? string.Empty : Numerics[i];
                    }

                    if (i < Precisions.Count)
                    {
                        param.Precision = string.Equals(Precisions[i], "\"\"") ? string.Empty : Precisions[i];
                    }

                    if (i < ResultVariables.Count)
                    {
                        param.ResultVariable = string.Equals(ResultVariables[i], "\"\"") ? string.Empty : ResultVariables[i];
                    }
                }
                int index = 0;
                // Directions and types are assigned by position to the parameters built above.
                foreach (string Direction in Directions)
                {
                    Parameters[index].Direction = Direction;
                    index++;
                }
                int j = 0;
                foreach (string Type in Types)
                {
                    Parameters[j].DataType = Type;
                    j++;
                }
            }
             
            Dataset = p.GetString(PDataset, null);
            DateTimeFormat = p.GetBoolean(PDateTimeFormat);
            TimeOutAfter = p.GetString(PTimeOut, null);
            TimeOutMeasure = p.GetEnum<AutoMate.Plugins.Database.Actions.Measure>(PTimeOutMeasure, AutoMate.Plugins.Database.Actions.Measure.Seconds, false);
        }

        public override void Save(AmlParam p, IContext context)
        {
            base.Save(p, context);            
            p.Set(PStoredProcedure, StoredProcedure);
            // All delimited-list keys are removed, so after a save the parameters exist only as
            // stored objects, the form Load reads first.
            p.Unset(PAttribute);
            p.Unset(PNames);
            p.Unset(PValues);
            p.Unset(PType);
            p.Unset(PDirection);
            p.Unset(PSizes);
            p.Unset(PNumScales);
            p.Unset(PPrecision);
            p.Unset(PVariables);
            p.Unset(PSigned);
            p.Unset(PNull);
            p.Unset(PLong);  
            if (!string.IsNullOrEmpty(Dataset))
            {
                p.Set(PDataset, Dataset);
            }
            // INCLUDEMILLISECONDS is always written; dataset and timeout only when non-empty, and
            // the measure only when not Seconds.
            p.Set(PDateTimeFormat, DateTimeFormat);
            if (!string.IsNullOrEmpty(TimeOutAfter))
            {
                p.Set(PTimeOut, TimeOutAfter);
            }
            if (TimeOutMeasure != AutoMate.Plugins.Database.Actions.Measure.Seconds)
            {
                p.Set(PTimeOutMeasure, TimeOutMeasure);
            }
           
            // Existing objects are removed before the current list is added, and nothing is added
            // for an empty list.
            p.RemoveObjects();
            if (Parameters.Count > 0)
            {
                p.AddObjects(Parameters);
            }

        }

        /// <summary>
        /// Returns the largest argument, for example Max(2, 5, 3) gives 5; the search starts at -1,
        /// so no arguments, or arguments all below -1, give -1.
        /// </summary>
        protected static int Max(params int[] numbers)
        {
            int result = -1;
            foreach (int number in numbers) if (number > result) result = number;
            return result;
        }

        /// <summary>
        /// Splits on commas while treating a doubled comma as an escaped literal comma: "a,,b,c"
        /// becomes "a\0b,c", then ["a\0b", "c"], then ["a,b", "c"]. Pairs are replaced left to
        /// right, so "a,,,b" gives ["a,", "b"]. A null input yields no items and an empty string
        /// yields one empty item.
        /// </summary>
        protected static IEnumerable<string> SplitDelimited(string csv)
        {
            if (csv == null) return new string[] { };
            csv = csv.Replace(",,", "\0");
            var parts = new List<string>(csv.Split(','));
            return parts.Select(s => s.Replace("\0", ","));
        }        
    }
}
