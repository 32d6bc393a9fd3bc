using System;
using System.Data;
using System.IO;
using System.Linq;
using AutoMate.Plugins;
using AutoMate.Plugins.Database.Actions;

/// <summary>
/// Does the AutoMate host's part and no more: loads the Database plug-in's actions, then runs a task
/// file (one AML step a line) with the host stand-in, which first checks the actions' licences.
/// Usage: Example.exe TASK [PREDEFINED] [--version X.Y.Z]
///   PREDEFINED: predefined connection strings, "name=connection string" a line
///   --version: the AutoMate version the task was saved with; its steps are upgraded first
/// </summary>
internal static class Program
{
    private static int Main(string[] args)
    {
        int version = Array.IndexOf(args, "--version");
        Version savedWith = version >= 0 ? new Version(args[version + 1]) : null;
        string[] files = args.Where((arg, i) => version < 0 || (i != version && i != version + 1)).ToArray();
        if (files.Length == 0)
        {
            Console.Error.WriteLine("usage: Example.exe TASK [PREDEFINED] [--version X.Y.Z]");
            return 2;
        }
        using (var runtime = new TaskRuntime(typeof(DatabaseAction).Assembly))
        {
            foreach (string line in files.Length > 1 ? File.ReadAllLines(files[1]) : new string[0])
            {
                int equals = line.IndexOf('=');
                if (equals > 0)
                    runtime.PredefinedConnections[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
            }
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                runtime.Cancellation.Cancel();
            };
            try
            {
                runtime.RunTask(File.ReadAllLines(files[0]), savedWith);
                return 0;
            }
            catch (AutoMateException e)
            {
                Console.Error.WriteLine(e.Code == 0 ? e.Message : $"Error {e.Code}: {e.Message}");
                return 1;
            }
            finally
            {
                foreach (var dataset in runtime.Datasets)
                {
                    Console.WriteLine($"dataset {dataset.Key} ({dataset.Value.TotalRowsAffected} rows affected)");
                    DataTable table = dataset.Value.Table;
                    Console.WriteLine(string.Join("\t", table.Columns.Cast<DataColumn>().Select(column => column.ColumnName)));
                    foreach (DataRow row in table.Rows)
                        Console.WriteLine(string.Join("\t", row.ItemArray));
                }
                foreach (var variable in runtime.Variables)
                    Console.WriteLine($"variable {variable.Key} = {variable.Value}");
            }
        }
    }
}
