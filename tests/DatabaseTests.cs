/*
 * Runs each Database plug-in activity (open, close, sql_query and stored_procedure) through
 * TaskRuntime.RunStep against a live PostgreSQL ODBC connection, then checks how binders save and
 * reload steps, how older AML is upgraded, and how RunTask refuses the licence. xUnit builds a new
 * instance for each test, so each test starts with an empty runtime, and Dispose closes any
 * session the test left open. The helpers build step markup, encrypt secrets the way the host
 * does, and turn a failing step into its error code.
 */
using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using AutoMate.Plugins;
using AutoMate.Plugins.Database.Actions;
using AutoMate.Plugins.Database.Binders.Database;
using AutoMate.Utilities.UI;
using Xunit;

/// <summary>
/// Each job through the host's step runner, then the rules and error paths the jobs rest on.
/// Needs the PostgreSQL database that test.sh prepares (or AUTOMATE_TEST_CONNECTION).
/// </summary>
public class DatabaseTests : IDisposable
{
    /// <summary>
    /// The environment variable, when set, replaces the built-in ODBC connection string.
    /// </summary>
    private static readonly string Connection = Environment.GetEnvironmentVariable("AUTOMATE_TEST_CONNECTION")
        ?? "Driver={PostgreSQL Unicode};Server=localhost;Port=5432;Database=automate;Uid=automate;Pwd=automate;";
    /// <summary>
    /// This step has no SESSION attribute, so it runs on the default session "DatabaseSession1". A
    /// test must therefore run Open() before it. "create or replace" lets the step run again on the
    /// same database without failing.
    /// </summary>
    private const string Procedure = "<AMDATABASE ACTIVITY=\"sql_query\" SQLQUERY=\"create or replace procedure add_one(a integer, inout b integer) language plpgsql as $$ begin b := a + 1; end $$\" />";

    /// <summary>
    /// This instance is separate from the actions TaskRuntime loads. Tests use it to read steps,
    /// encrypt secrets and upgrade AML without running anything.
    /// </summary>
    private readonly DatabaseAction _action = new DatabaseAction();
    private readonly TaskRuntime _runtime = new TaskRuntime(typeof(DatabaseAction).Assembly);

    /// <summary>
    /// Disposing the runtime disposes every session still in Sessions, so no connection outlives
    /// its test.
    /// </summary>
    public void Dispose() => _runtime.Dispose();

    /// <summary>
    /// SecurityElement.Escape turns &amp;, &lt;, &gt;, " and ' into entities, so the connection
    /// string stays one attribute value. The extra attributes go first, so a caller can add SESSION
    /// or even ACTIVITY, as QueryRunsOnItsOwnOrAPredefinedConnection does.
    /// </summary>
    private static string Open(string attributes = "", string connection = null) =>
        $"<AMDATABASE {attributes} CONNECTIONTYPE=\"connection_string\" CONNECTION=\"{SecurityElement.Escape(connection ?? Connection)}\" />";

    /// <summary>
    /// The result is "AM1" followed by base64 of IV, cipher and HMAC. Only the same passphrase
    /// decrypts it; with any other passphrase, Decrypt hands the text back unchanged.
    /// </summary>
    private string Encrypt(string text, string passphrase) => new BinderContext(_action).Encrypt(text, passphrase);

    /// <summary>
    /// ThrowsAny also accepts subclasses such as ActivityException. The Code it returns is 0 for
    /// the host's own errors.
    /// </summary>
    private int FailureCode(string step) => Assert.ThrowsAny<AutoMateException>(() => _runtime.RunStep(step)).Code;

    /// <summary>
    /// Reads the first row only. The cast holds because SetDataset stores every value as text.
    /// </summary>
    private string Value(string dataset, string column) => (string)_runtime.Datasets[dataset].Table.Rows[0][column];

    [Fact]
    public void OpenKeepsTheSessionUnderItsName()
    {
        _runtime.RunStep(Open());

        // The default name is the action's type name without "Action", plus "Session1":
        // DatabaseAction gives DatabaseSession1.
        Assert.IsType<DatabaseSession>(_runtime.Sessions["DatabaseSession1"]);
    }

    [Theory]
    [InlineData("database")]
    [InlineData("protected")]
    [InlineData("legacy")]
    [InlineData("file")]
    public void OpenReadsEachWayOfGivingTheConnection(string way)
    {
        // The file has the layout of a .udl file and is written as UTF-16 through
        // Encoding.Unicode. Its OLE DB line uses the MSDASQL provider and carries the ODBC string
        // in Extended Properties, the form PurifyOdbcConnectionString unwraps.
        string file = Path.GetTempFileName();
        File.WriteAllText(file, "[oledb]\r\n; Everything after this line is an OLE DB initstring\r\nProvider=MSDASQL.1;Persist Security Info=False;Extended Properties=\""
            + Connection + "\"\r\n", Encoding.Unicode);
        // There are four spellings of one connection. "database" has no CONNECTIONTYPE and a "0"
        // before a secret encrypted with the given text. "protected" has a "1" before a secret
        // encrypted with the action's CryptPassphrase. "legacy" uses the older CONNECTIONSTRING
        // attribute. "file" gives the file's path.
        string step = way == "database" ? $"<AMDATABASE CONNECTION=\"0{Encrypt(Connection, "the database connection is invalid")}\" />"
            : way == "protected" ? $"<AMDATABASE CONNECTIONTYPE=\"connection_string\" CONNECTION=\"1{Encrypt(Connection, _action.CryptPassphrase)}\" />"
            : way == "legacy" ? $"<AMDATABASE CONNECTIONSTRING=\"{Encrypt(Connection, _action.CryptPassphrase)}\" />"
            : $"<AMDATABASE CONNECTIONTYPE=\"file\" CONNECTION=\"{file}\" />";

        _runtime.RunStep(step);

        Assert.IsType<DatabaseSession>(_runtime.Sessions["DatabaseSession1"]);
        File.Delete(file);
    }

    [Fact]
    public void OpenFailsOnABadConnection()
    {
        // A wrong password must give ConnectionFailed. A predefined name that is not in
        // PredefinedConnections must give CannotAccess.
        Assert.Equal((int)DatabaseError.ConnectionFailed, FailureCode(Open(connection: Connection.Replace("Pwd=automate", "Pwd=wrong"))));
        Assert.Equal((int)DatabaseError.CannotAccess, FailureCode("<AMDATABASE CONNECTIONTYPE=\"predefined\" CONNECTION=\"nowhere\" />"));
        // A failed open must not leave a session behind.
        Assert.Empty(_runtime.Sessions);
    }

    [Fact]
    public void AbortingTheTaskCancelsTheLogin()
    {
        // With LOGIN="YES" the open shows a login form and blocks, so it runs on another thread.
        // The loop waits at most 200 × 50 ms = 10 s for that form to appear.
        Task open = Task.Run(() => _runtime.RunStep(Open("LOGIN=\"YES\"")));
        for (int wait = 0; wait < 200 && Application.OpenForms.Count == 0; wait++)
            Thread.Sleep(50);

        _runtime.Cancellation.Cancel();

        // Wait wraps the step's exception in an AggregateException. If the step has not ended
        // within 10 s, Wait returns false instead and Assert.Throws fails.
        var failure = Assert.IsType<ActivityException>(Assert.Throws<AggregateException>(() => open.Wait(10000)).InnerException);
        Assert.Equal((int)DatabaseError.OperationCancelled, failure.Code);
        Assert.Empty(_runtime.Sessions);
    }

    [Fact]
    public void CloseClosesAndForgetsTheSession()
    {
        _runtime.RunStep(Open("SESSION=\"s1\""));

        _runtime.RunStep("<AMDATABASE ACTIVITY=\"close\" SESSION=\"s1\" />");

        Assert.Empty(_runtime.Sessions);
        // Close forgets the name, so a second close of "s1" must fail with SessionNotFound.
        Assert.Equal((int)DatabaseError.SessionNotFound, FailureCode("<AMDATABASE ACTIVITY=\"close\" SESSION=\"s1\" />"));
    }

    [Fact]
    public void QueryOnASessionFillsTheDataset()
    {
        _runtime.RunStep(Open("SESSION=\"s1\""));
        _runtime.RunStep("<AMDATABASE ACTIVITY=\"sql_query\" SESSION=\"s1\" SQLQUERY=\"select 1 as a\" RESULTDATASET=\"ds\" />");
        _runtime.RunStep("<AMDATABASE ACTIVITY=\"close\" SESSION=\"s1\" />");

        Assert.Equal(1, _runtime.Datasets["ds"].Table.Rows.Count);
        // The dataset holds text, so the integer 1 comes back as "1".
        Assert.Equal("1", Value("ds", "a"));
    }

    [Fact]
    public void QueryRunsOnItsOwnOrAPredefinedConnection()
    {
        _runtime.PredefinedConnections["pg"] = Connection;

        // Adding ACTIVITY to an open step turns it into a query that opens its own connection.
        // Like the PREDEFINEDCONNECTION query below, it leaves nothing in Sessions.
        _runtime.RunStep(Open("ACTIVITY=\"sql_query\" SQLQUERY=\"select 'own' as w\" RESULTDATASET=\"own\""));
        _runtime.RunStep("<AMDATABASE ACTIVITY=\"sql_query\" PREDEFINEDCONNECTION=\"pg\" SQLQUERY=\"select 'predefined' as w\" RESULTDATASET=\"predefined\" />");

        Assert.Equal("own", Value("own", "w"));
        Assert.Equal("predefined", Value("predefined", "w"));
        Assert.Empty(_runtime.Sessions);
    }

    [Fact]
    public void QueryDatasetRules()
    {
        _runtime.RunStep(Open());
        // The query returns five rows with two columns both named "a", plus a timestamp with
        // milliseconds.
        const string select = "select 1 as a, 2 as a, timestamp '2020-01-02 03:04:05.678' as t from generate_series(1, 5)";

        _runtime.RunStep($"<AMDATABASE ACTIVITY=\"sql_query\" SQLQUERY=\"{select}\" MAXROWS=\"2\" INCLUDEMILLISECONDS=\"YES\" RESULTDATASET=\"ms\" />");
        _runtime.RunStep($"<AMDATABASE ACTIVITY=\"sql_query\" SQLQUERY=\"{select}\" RESULTDATASET=\"s\" />");
        _runtime.RunStep("<AMDATABASE ACTIVITY=\"sql_query\" SQLQUERY=\"create temp table t as select generate_series(1, 3) as n\" RESULTDATASET=\"created\" />");

        // MAXROWS="2" limits both the rows kept and TotalRowsAffected to 2.
        Assert.Equal(2, _runtime.Datasets["ms"].Table.Rows.Count);
        Assert.Equal(2, _runtime.Datasets["ms"].TotalRowsAffected);
        // The second "a" is renamed "a1", as Uniquify does: "a" is already taken, so n = 1 is
        // appended.
        Assert.Equal("2", Value("ms", "a1"));
        Assert.Equal("2020-01-02 03:04:05.678", Value("ms", "t"));
        // Without INCLUDEMILLISECONDS, SetDataset's format drops the ".678".
        Assert.Equal("2020-01-02 03:04:05", Value("s", "t"));
        // A statement that returns no rows still reports the 3 rows it created.
        Assert.Equal(3, _runtime.Datasets["created"].TotalRowsAffected);
    }

    [Fact]
    public void SqlErrorComesOutAsItsDatabaseError()
    {
        _runtime.RunStep(Open());

        Assert.Equal((int)DatabaseError.CommandError, FailureCode("<AMDATABASE ACTIVITY=\"sql_query\" SQLQUERY=\"select * from missing_table\" />"));
    }

    [Fact]
    public void StoredProcedureSetsItsOutputVariable()
    {
        _runtime.RunStep(Open());
        _runtime.RunStep(Procedure);
        // VALUE="%x%" is replaced through TaskRuntime.Evaluate, so a = 41. The output parameter
        // named "?" writes b = 42 into the variable "out".
        _runtime.Variables["x"] = 41;

        _runtime.RunStep("<AMDATABASE ACTIVITY=\"stored_procedure\" PROCEDURE=\"add_one\">"
            + "<PARAMETER NAME=\"a\" VALUE=\"%x%\" DIRECTION=\"input\" DATATYPE=\"integer\" />"
            + "<PARAMETER NAME=\"?\" DIRECTION=\"output\" DATATYPE=\"integer\" RESULTVARIABLE=\"out\" /></AMDATABASE>");

        Assert.Equal(42, Convert.ToInt32(_runtime.Variables["out"]));

        // The procedure is redefined on numeric so it adds 0.01. Its output is read once as
        // currency and once as float, giving 12345678.91m and the double 12345678.91.
        _runtime.RunStep(Procedure.Replace("add_one(a integer, inout b integer)", "add_cent(a numeric, inout b numeric)").Replace("a + 1", "a + 0.01"));
        foreach (string type in new[] { "currency", "float" })
            _runtime.RunStep("<AMDATABASE ACTIVITY=\"stored_procedure\" PROCEDURE=\"add_cent\">"
                + "<PARAMETER NAME=\"a\" VALUE=\"12345678.90\" DIRECTION=\"input\" DATATYPE=\"currency\" />"
                + $"<PARAMETER NAME=\"?\" DIRECTION=\"output\" DATATYPE=\"{type}\" RESULTVARIABLE=\"{type}\" /></AMDATABASE>");
        Assert.Equal(12345678.91m, Convert.ToDecimal(_runtime.Variables["currency"]));
        Assert.Equal(12345678.91, Convert.ToDouble(_runtime.Variables["float"]));
    }

    [Fact]
    public void SaveKeepsAProtectedConnectionStringEncrypted()
    {
        var context = new BinderContext(_action);
        var binder = new OpenSQLConnectionBinder();
        binder.Load(_action.CreateParam($"<AMDATABASE SESSION=\"s2\" CONNECTIONTYPE=\"connection_string\" CONNECTION=\"1{Encrypt(Connection, _action.CryptPassphrase)}\" />"), context);
        AmlParam saved = _action.CreateParam("<AMDATABASE />");

        binder.Save(saved, context);
        _runtime.RunStep(saved.Markup);

        // After loading a "1"-prefixed secret, the binder shows it masked.
        Assert.Equal("********", binder.CustomeString);
        // "automate" appears in the plain connection string as database, user and password. Its
        // absence shows that Save kept the secret encrypted, and the run below shows it still
        // opens session s2.
        Assert.DoesNotContain("automate", saved.Markup);
        Assert.IsType<DatabaseSession>(_runtime.Sessions["s2"]);
    }

    [Fact]
    public void SaveDropsTheStoredProcedureParametersTheUserRemoved()
    {
        var context = new BinderContext(_action);
        var binder = new StoredProcedureBinder();
        AmlParam step = _action.CreateParam("<AMDATABASE ACTIVITY=\"stored_procedure\" PROCEDURE=\"p\"><PARAMETER NAME=\"a\" /></AMDATABASE>");
        binder.Load(step, context);

        // Clearing the list must make Save remove the old PARAMETER children. Otherwise the reload
        // would bring "a" back.
        binder.Parameters.Clear();
        binder.Save(step, context);
        binder.Load(step, context);

        Assert.Empty(binder.Parameters);
    }

    /// <summary>
    /// Each pair is a loaded step and the markup Save writes into a fresh step that holds only
    /// ACTIVITY. The expected strings leave out the default session, TIMEOUT 15 seconds and LOGIN
    /// NO, write booleans as YES, and fix the attribute order. In the third pair, for example,
    /// INCLUDEMILLISECONDS moves ahead of SQLQUERY.
    /// </summary>
    [Theory]
    [InlineData("<AMDATABASE ACTIVITY=\"close\" SESSION=\"DatabaseSession1\" />", "<AMDATABASE ACTIVITY=\"close\" />")]
    [InlineData("<AMDATABASE ACTIVITY=\"open\" CONNECTIONTYPE=\"predefined\" CONNECTION=\"pg\" TIMEOUT=\"15\" MEASURE=\"seconds\" LOGIN=\"NO\" />",
        "<AMDATABASE ACTIVITY=\"open\" CONNECTIONTYPE=\"predefined\" CONNECTION=\"pg\" />")]
    [InlineData("<AMDATABASE ACTIVITY=\"sql_query\" PREDEFINEDCONNECTION=\"pg\" SQLQUERY=\"select 1\" MAXROWS=\"5\" TIMEOUT=\"2\" MEASURE=\"minutes\" INCLUDEMILLISECONDS=\"YES\" />",
        "<AMDATABASE ACTIVITY=\"sql_query\" PREDEFINEDCONNECTION=\"pg\" INCLUDEMILLISECONDS=\"YES\" SQLQUERY=\"select 1\" MAXROWS=\"5\" TIMEOUT=\"2\" MEASURE=\"minutes\" />")]
    [InlineData("<AMDATABASE ACTIVITY=\"stored_procedure\" SESSION=\"s1\" PROCEDURE=\"p\" RESULTDATASET=\"ds\"><PARAMETER NAME=\"a\" DIRECTION=\"input\" DATATYPE=\"integer\" NULL=\"YES\" /></AMDATABASE>",
        "<AMDATABASE ACTIVITY=\"stored_procedure\" SESSION=\"s1\" PROCEDURE=\"p\" RESULTDATASET=\"ds\"><PARAMETER NAME=\"a\" DIRECTION=\"input\" DATATYPE=\"integer\" NULL=\"YES\" /></AMDATABASE>")]
    public void SaveWritesTheStepAsTheTaskBuilderDoes(string step, string expected)
    {
        AmlParam loaded = _action.CreateParam(step);
        var binder = loaded.ActivityId == "open" ? new OpenSQLConnectionBinder() : loaded.ActivityId == "close" ? new CloseSQLConnectionBinder()
            : loaded.ActivityId == "sql_query" ? new SQLQueryBinder() : (GenericBinder)new StoredProcedureBinder();
        var context = new BinderContext(_action);
        binder.Load(loaded, context);
        AmlParam saved = _action.CreateParam($"<AMDATABASE ACTIVITY=\"{loaded.ActivityId}\" />");

        binder.Save(saved, context);

        Assert.Equal(expected, saved.Markup);
    }

    [Fact]
    public void LegacyStoredProcedureStepIsUpgradedAndRuns()
    {
        // The legacy step describes its parameters as comma-separated lists: the i-th entry of
        // NAMES, DIRECTIONS, TYPES, VALUES, ATTRIBUTES and VARIABLES belongs to parameter i.
        const string legacy = "<AMSQLSTOREDPROC PROCEDURE=\"add_one\" NAMES=\"a,?\" DIRECTIONS=\"input,output\" TYPES=\"integer,integer\" VALUES=\"%x%,\" ATTRIBUTES=\",\" VARIABLES=\",out\" />";
        _runtime.RunStep(Open());
        _runtime.RunStep(Procedure);
        _runtime.Variables["x"] = 1;

        // RunStep below applies the same UpgradeAML, then UpgradeAML3, before it reads the step.
        // With x = 1 the output "out" becomes 2.
        string upgraded = _action.UpgradeAML(legacy, 10, 5, 0);
        _runtime.RunStep(legacy, new Version(10, 5, 0));

        // The lists become PARAMETER children of an AMDATABASE stored_procedure step, and the
        // default session is written out.
        Assert.StartsWith("<AMDATABASE SESSION=\"DatabaseSession1\" PROCEDURE=\"add_one\" ACTIVITY=\"stored_procedure\"><PARAMETER NAME=\"a\" VALUE=\"%x%\" DIRECTION=\"input\"", upgraded);
        Assert.DoesNotContain("NAMES", upgraded);
        Assert.Equal(2, Convert.ToInt32(_runtime.Variables["out"]));
    }

    [Fact]
    public void LegacyQueryStepRunsOnTheDefaultSession()
    {
        _runtime.RunStep(Open());

        const string legacy = "<AMSQLQUERY SQLQUERY=\"select 'old' as w\" RESULTDATASET=\"ds\" />";

        // The upgrade adds SESSION="DatabaseSession1", so the query runs on the session Open()
        // made.
        _runtime.RunStep(legacy, new Version(10, 0, 0));

        Assert.Equal("old", Value("ds", "w"));
        Assert.Contains("SESSION=\"DatabaseSession1\"", _action.UpgradeAML(legacy, 10, 0, 0));
    }

    [Theory]
    [InlineData("11.0.5", "27218")]
    [InlineData("11.0.6", "15909")]
    public void OlderStepsGetTheNewRecordNotFoundError(string savedWith, string expected)
    {
        // Saved with 11.0.5, ERRORLIST 15909 becomes 27218. Saved with 11.0.6, it stays as it is.
        string step = _action.UpgradeAML3("<AMDATABASE ACTIVITY=\"close\" ERRORLIST=\"15909\" />", new Version(savedWith));

        Assert.Contains($"ERRORLIST=\"{expected}\"", step);
    }

    [Fact]
    public void TheExampleTaskStopsAtTheLicenceAndRunsBehindIt()
    {
        string[] task = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "task.aml"));

        // RunTask checks the licence of every action the task uses before any step runs.
        // LicenseSource refuses all of them, so the message names the action's tag and its
        // LicenseId, and no dataset is made.
        var refusal = Assert.Throws<AutoMateException>(() => _runtime.RunTask(task));
        Assert.Contains("amdatabase", refusal.Message);
        Assert.Contains("A64A1E95-7C1D-4AAB-88E2-4A2CB03B8D5C", refusal.Message);
        Assert.Empty(_runtime.Datasets);

        // RunStep has no licence check. Unlike RunTask, this loop does not skip blank lines, so
        // every line of task.aml must be a step.
        foreach (string step in task)
            _runtime.RunStep(step);
        Assert.Equal(3, _runtime.Datasets["visits"].Table.Rows.Count);
        // The task must close every session it opens.
        Assert.Empty(_runtime.Sessions);
    }
}
