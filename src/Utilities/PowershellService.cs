/*
 * Runs a PowerShell script in a fresh runspace on a thread-pool task and relays each output line
 * as it arrives. Lines prefixed %progress%=, %warning% and %error% go to matching events, and all
 * other lines go to the message event. The returned string joins the lines read during the run
 * with whatever the pipeline invocation still returns. Each event is raised on its own Task.Run,
 * and handler exceptions are swallowed. _outputLines is an instance field that every call appends
 * to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Threading.Tasks;

namespace ConfigMgrPortalInstaller.Utilities
{
  public class PowershellService
  {
    public event EventHandler<PowershellProgressEventArgs> OnProgressChanged;
    public event EventHandler<PowershellMessageEventArgs> OnMessageReceived;
    public event EventHandler<PowershellMessageEventArgs> OnWarningReceived;
    public event EventHandler<PowershellMessageEventArgs> OnErrorReceived;

    // Output lines that Output_DataReady has read, and so taken out of what Invoke returns.
    private readonly List<string> _outputLines = new List<string>();

    /// <summary>
    /// Parameters are added in the order given. On any exception the caller gets an empty string,
    /// and the details go only to OnErrorReceived.
    /// </summary>
    public async Task<string> ExecutePS(string scriptPath, params KeyValuePair<string, Object>[] parameters)
    {
      string psExceptionMessage = "";

      // Task.Run keeps the synchronous runspace work and Invoke off the caller's thread.
      var scriptOutput = await Task.Run(async () =>
      {
        try
        {
          var runspaceConfiguration = RunspaceConfiguration.Create();

          using (var runspace = RunspaceFactory.CreateRunspace(runspaceConfiguration))
          {
            runspace.Open();

            using (var scriptInvoker = new RunspaceInvoke(runspace))
            {
              // Run with a bypass on the PS execution policy
              try
              {
                // A failure here is reported as an ordinary message, not an error, and the script
                // still runs.
                scriptInvoker.Invoke("Set-ExecutionPolicy Unrestricted -scope process");
              }
              catch (Exception ex)
              {
                if (!string.IsNullOrEmpty(ex.Message))
                {
                  MessageReceived(ex.Message);
                }
              }


              var pipeline = runspace.CreatePipeline();
              var myCommand = new Command(scriptPath);

              // Inject params into powershell invocation, preserving the order that was provided
              foreach (KeyValuePair<string, Object> param in parameters)
              {
                var commandParam = new CommandParameter(param.Key, param.Value);
                myCommand.Parameters.Add(commandParam);
              }

              pipeline.Commands.Add(myCommand);


              // Subscribing before Invoke lets lines be relayed while the script runs. Each line
              // read by the handler is removed from the pipeline output, which is why _outputLines
              // is concatenated with results below.
              pipeline.Output.DataReady += Output_DataReady;

              // Invoke and return the output
              var results = pipeline.Invoke();
              runspace.Close();
              await Task.Delay(1000);
              // Lines are joined with CRLF, for example "a" read live plus "b" left in results
              // gives "a\r\nb".
              return string.Join("\r\n", _outputLines.Concat(results.Select(r => r.ToString())));
            }
          }
        }
        catch (Exception ex)
        {
          // Report the powershell exception as an error
          psExceptionMessage = $"Error processing powershell: {ex.Message} \r\n{ex.StackTrace}";
        }

        // Reached only after an exception, because the successful path has already returned the
        // joined output.
        if (!string.IsNullOrEmpty(psExceptionMessage))
        {
          await ErrorReceived(psExceptionMessage);
        }
        return "";
      });


      return scriptOutput;
    }

    /// <summary>
    /// Each DataReady reads one object, which is stored in _outputLines before any await. This
    /// means the line is kept even if routing below throws and the empty catch swallows it.
    /// </summary>
    private async void Output_DataReady(object sender, EventArgs e)
    {
      try
      {
        var output = sender as PipelineReader<PSObject>;
        var data = output.Read().ToString();
        _outputLines.Add(data);


        // Parse out the current progress here and fire OnProgressChanged
        if (data.StartsWith("%progress%="))
        {
          int pct;
          // For "%progress%=45" the event gets 45. For "%progress%=abc" parsing fails, so neither
          // a progress event nor a message is raised.
          if (int.TryParse(data.Split('=')[1], out pct))
          {
            await ProgressChanged(pct);

          }
        }
        // Parse out any warnings
        else if (data.StartsWith("%warning%"))
        {
          // Splitting into at most two parts keeps later '=' in the text, so "%warning%=a=b" gives
          // "a=b". With no '=' at all, indexing [1] throws and the empty catch drops the line.
          await WarningReceived(data.Split(new[] { '=' }, 2)[1]);
        }
        // Parse out any errors
        else if (data.StartsWith("%error%"))
        {
          await ErrorReceived(data.Split(new[] { '=' }, 2)[1]);
        }
        else
        {
          // Simple message 
          await MessageReceived(data);
        }

      }
      catch
      {
      }
    }

    /// <summary>
    /// Handlers run on a pool thread, so any UI work they do must go through the dispatcher, for
    /// example Extensions.RunOnUI.
    /// </summary>
    private async Task ProgressChanged(int pct)
    {
      if (OnProgressChanged != null)
      {
        await Task.Run(() =>
        {
          try
          {
            OnProgressChanged(this, new PowershellProgressEventArgs { ProgressPct = pct });
          }
          catch
          {
          }
        });
      }
    }

    /// <summary>
    /// Whitespace-only lines are dropped here, so the blank lines scripts often print never reach
    /// subscribers.
    /// </summary>
    private async Task MessageReceived(string message)
    {
      // Ignore empty strings
      if (string.IsNullOrWhiteSpace(message))
      {
        return;
      }

      if (OnMessageReceived != null)
      {
        await Task.Run(() =>
        {
          try
          {
            OnMessageReceived(this, new PowershellMessageEventArgs { Message = message });
          }
          catch
          {
          }
        });
      }
    }

    private async Task WarningReceived(string message)
    {
      // Ignore empty strings
      if (string.IsNullOrWhiteSpace(message))
      {
        return;
      }

      if (OnWarningReceived != null)
      {
        await Task.Run(() =>
        {
          try
          {
            OnWarningReceived(this, new PowershellMessageEventArgs { Message = message });
          }
          catch
          {
          }
        });
      }
    }

    /// <summary>
    /// Serves both the error-prefixed lines and the exception report from ExecutePS.
    /// </summary>
    private async Task ErrorReceived(string message)
    {
      // Ignore empty strings
      if (string.IsNullOrWhiteSpace(message))
      {
        return;
      }

      if (OnErrorReceived != null)
      {
        await Task.Run(() =>
        {
          try
          {
            OnErrorReceived(this, new PowershellMessageEventArgs { Message = message });
          }
          catch
          {
          }
        });
      }
    }
  }


  #region EventArgs



  /// <summary>
  /// ProgressPct is whatever integer followed the progress prefix; no range check limits it to
  /// 0–100.
  /// </summary>
  public class PowershellProgressEventArgs : EventArgs
  {
    public int ProgressPct { get; set; }
  }

  public class PowershellMessageEventArgs : EventArgs
  {
    public string Message { get; set; }
  }

  #endregion
}
