// Stand-in for the AutoMate host: the runtime a task's steps run in (sessions, variables, datasets,
// the %name% evaluator, predefined connection strings, the task's cancellation) and its step runner.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using AutoMate.Plugins.Attributes;
using AutoMate.Utilities.UI;

namespace AutoMate.Plugins
{
    /// <summary>
    /// A dataset of the task: text values, and the rows the statement that made it affected.
    /// </summary>
    public class Dataset
    {
        public DataTable Table { get; set; }
        public int TotalRowsAffected { get; set; }
    }

    public class TaskRuntime : IDisposable
    {
        private readonly List<ActionInfo> _actions = new List<ActionInfo>();

        /// <summary>
        /// Loads a plug-in as the host does: each class marked [Action], with the exceptions it declares.
        /// </summary>
        public TaskRuntime(Assembly plugin)
        {
            foreach (Type type in plugin.GetTypes().Where(type => type.GetCustomAttribute<ActionAttribute>() != null))
            {
                var action = (ActionInfo)Activator.CreateInstance(type);
                action.DeclareExceptions(DeclaredExceptions);
                _actions.Add(action);
            }
        }

        public IList<AutoMateException> DeclaredExceptions { get; } = new List<AutoMateException>();
        public Dictionary<string, IDisposable> Sessions { get; } = new Dictionary<string, IDisposable>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, object> Variables { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, Dataset> Datasets { get; } = new Dictionary<string, Dataset>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, string> PredefinedConnections { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public CancellationTokenSource Cancellation { get; } = new CancellationTokenSource();
        public CancellationToken CancellationToken => Cancellation.Token;

        /// <summary>
        /// A predefined connection string by name; an unknown name throws.
        /// </summary>
        public string GetPredefinedConnectionString(string name)
        {
            return PredefinedConnections[name];
        }

        /// <summary>
        /// Replaces each %name% of a variable with its value.
        /// </summary>
        public string Evaluate(string expression)
        {
            return expression == null ? null : Regex.Replace(expression, "%([^%]+)%",
                match => Variables.TryGetValue(match.Groups[1].Value, out object value) ? Convert.ToString(value, CultureInfo.InvariantCulture) : match.Value);
        }

        /// <summary>
        /// Keeps a table as the named dataset, its values as text; date and time values keep their
        /// milliseconds only when asked to.
        /// </summary>
        public void SetDataset(string name, DataTable table, int totalRowsAffected, bool keepMilliseconds)
        {
            var text = new DataTable(name);
            foreach (DataColumn column in table.Columns)
                text.Columns.Add(column.ColumnName);
            foreach (DataRow row in table.Rows)
                text.Rows.Add(row.ItemArray.Select(value => (object)Text(value, keepMilliseconds)).ToArray());
            Datasets[name] = new Dataset { Table = text, TotalRowsAffected = totalRowsAffected };
        }

        /// <summary>
        /// Runs a task as the host does: the licence of each action it uses is checked before any
        /// step runs, then the steps run in order. A task saved by an older version gives it.
        /// </summary>
        public void RunTask(IEnumerable<string> steps, Version savedWith = null)
        {
            List<string> lines = steps.Where(line => !string.IsNullOrWhiteSpace(line)).ToList();
            foreach (ActionInfo action in lines.Select(FindAction).Distinct())
            {
                string licenseId = action.GetType().GetCustomAttribute<ActionMetadataAttribute>()?.LicenseId;
                if (!LicenseSource.IsLicensed(licenseId))
                    throw new AutoMateException($"The action {action.Tag} needs licence {licenseId}, which this host does not have.");
            }
            foreach (string line in lines)
                RunStep(line, savedWith);
        }

        /// <summary>
        /// The step runner, behind the licence check: one AML step in, its activity run. A step
        /// saved by an older version is upgraded first.
        /// </summary>
        public void RunStep(string aml, Version savedWith = null)
        {
            ActionInfo action = FindAction(aml);
            if (savedWith != null)
                aml = action.UpgradeAML3(action.UpgradeAML(aml, savedWith.Major, savedWith.Minor, savedWith.Build), savedWith);
            AmlParam step = action.CreateParam(aml);
            Type type = action.Activities.First(activity => ActivityAttribute.Of(activity).Id == step.ActivityId);
            var runner = (IActivity)Activator.CreateInstance(type);
            GenericBinder binder = runner.CreateBinder();
            binder.Load(step, new BinderContext(action));
            runner.Run(binder, this);
        }

        /// <summary>
        /// Ends the task: its open sessions are disposed.
        /// </summary>
        public void Dispose()
        {
            foreach (IDisposable session in Sessions.Values)
                session.Dispose();
            Sessions.Clear();
        }

        private ActionInfo FindAction(string aml)
        {
            string tag = XElement.Parse(aml).Name.LocalName;
            return _actions.FirstOrDefault(action => action.Handles(tag)) ?? throw new AutoMateException($"No action runs {tag} steps.");
        }

        private static string Text(object value, bool keepMilliseconds)
        {
            if (value is DateTime)
                return ((DateTime)value).ToString(keepMilliseconds ? "yyyy-MM-dd HH:mm:ss.fff" : "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            if (value is TimeSpan)
                return ((TimeSpan)value).ToString(keepMilliseconds ? @"hh\:mm\:ss\.fff" : @"hh\:mm\:ss", CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
