// Stand-in for System.Management.Automation (Windows PowerShell 5.1's hosting API), which is not
// served for .NET Framework. It hands each command on to real PowerShell: pwsh, found on PATH.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Management.Automation.Runspaces;
using System.Text;

namespace System.Management.Automation
{
    public class PSObject
    {
        private readonly object _baseObject;

        public PSObject(object obj)
        {
            _baseObject = obj;
        }

        public override string ToString()
        {
            return _baseObject?.ToString() ?? string.Empty;
        }
    }

    public class RunspaceInvoke : IDisposable
    {
        public RunspaceInvoke(Runspace runspace)
        {
        }

        public Collection<PSObject> Invoke(string script)
        {
            return Pwsh.Run(script, null);
        }

        public void Dispose()
        {
        }
    }

    internal static class Pwsh
    {
        /// <summary>
        /// Runs the command text in pwsh and gives each line of its output to onLine as it arrives.
        /// When pwsh exits non-zero, throws with its error text.
        /// </summary>
        internal static Collection<PSObject> Run(string script, Action<PSObject> onLine)
        {
            var encoded = Convert.ToBase64String(Encoding.Unicode.GetBytes(script));
            var startInfo = new ProcessStartInfo("pwsh", "-NoProfile -NonInteractive -OutputFormat Text -EncodedCommand " + encoded)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            startInfo.EnvironmentVariables["NO_COLOR"] = "1";

            var results = new Collection<PSObject>();
            using (var process = Process.Start(startInfo))
            {
                var error = process.StandardError.ReadToEndAsync();
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                {
                    var item = new PSObject(line);
                    results.Add(item);
                    onLine?.Invoke(item);
                }
                process.WaitForExit();

                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException(error.Result.Trim());
                }
            }
            return results;
        }
    }
}

namespace System.Management.Automation.Runspaces
{
    public class RunspaceConfiguration
    {
        public static RunspaceConfiguration Create()
        {
            return new RunspaceConfiguration();
        }
    }

    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace(RunspaceConfiguration runspaceConfiguration)
        {
            return new Runspace();
        }
    }

    /// <summary>
    /// Each pipeline runs in a pwsh process of its own, so opening and closing hold nothing.
    /// </summary>
    public class Runspace : IDisposable
    {
        public void Open()
        {
        }

        public void Close()
        {
        }

        public Pipeline CreatePipeline()
        {
            return new Pipeline();
        }

        public void Dispose()
        {
        }
    }

    public class Pipeline
    {
        public List<Command> Commands { get; } = new List<Command>();

        public PipelineReader<PSObject> Output { get; } = new PipelineReader<PSObject>();

        /// <summary>
        /// Each command is called with its parameters as typed PowerShell values. Returns the output
        /// objects that no DataReady handler has read.
        /// </summary>
        public Collection<PSObject> Invoke()
        {
            var script = string.Join("; ", Commands.Select(c =>
                "& " + Quote(c.CommandText) + string.Concat(c.Parameters.Select(p => " -" + p.Name + " " + Literal(p.Value)))));
            Pwsh.Run(script, Output.Write);
            return Output.ReadUnread();
        }

        private static string Literal(object value)
        {
            switch (value)
            {
                case null:
                    return "$null";
                case bool flag:
                    return flag ? "$true" : "$false";
                case int number:
                    return number.ToString(CultureInfo.InvariantCulture);
                default:
                    return Quote(value.ToString());
            }
        }

        private static string Quote(string text)
        {
            return "'" + text.Replace("'", "''") + "'";
        }
    }

    public class Command
    {
        public Command(string command)
        {
            CommandText = command;
        }

        public string CommandText { get; }

        public List<CommandParameter> Parameters { get; } = new List<CommandParameter>();
    }

    public class CommandParameter
    {
        public CommandParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; }
    }

    /// <summary>
    /// Output objects as they arrive: DataReady fires once for each, and Read takes the oldest.
    /// </summary>
    public class PipelineReader<T>
    {
        private readonly Queue<T> _items = new Queue<T>();

        public event EventHandler DataReady;

        public T Read()
        {
            lock (_items)
            {
                return _items.Dequeue();
            }
        }

        internal Collection<T> ReadUnread()
        {
            lock (_items)
            {
                var unread = new Collection<T>(_items.ToList());
                _items.Clear();
                return unread;
            }
        }

        internal void Write(T item)
        {
            lock (_items)
            {
                _items.Enqueue(item);
            }
            DataReady?.Invoke(this, EventArgs.Empty);
        }
    }
}
