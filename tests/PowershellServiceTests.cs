/*
 * Runs PowershellService.ExecutePS on a script written to a temporary file. The test checks that
 * lines marked %progress%=, %warning%= and %error%= reach their own events with the marker
 * removed, and that other lines reach OnMessageReceived. It also checks that parameters arrive in
 * the script as typed values and that a missing script gives an empty result and an error event,
 * not an exception.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using ConfigMgrPortalInstaller.Utilities;
using Xunit;

namespace ConfigMgrPortalInstaller.Tests
{
    public class PowershellServiceTests
    {
        [Fact]
        public async Task ExecutePS_RoutesScriptLinesToEventsAndPassesTypedParameters()
        {
            var script = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ps1");
            // The last line prints each parameter and the runtime type of Flag and Port, so the
            // output shows the quote in O'Brien surviving and the numbers and flags arriving typed
            // rather than as text.
            File.WriteAllText(script, string.Join("\n",
                "param($Name, $Flag, $Port)",
                "Write-Output '%progress%=40'",
                "Write-Output '%warning%=disk=low'",
                "Write-Output '%error%=service failed'",
                "Write-Output 'plain line'",
                "Write-Output \"$Name|$Flag|$Port|$($Flag.GetType().Name)|$($Port.GetType().Name)\""));
            var service = new PowershellService();
            // Concurrent queues are used because the events may be raised on a thread other than
            // the test's.
            var progress = new ConcurrentQueue<int>();
            var messages = new ConcurrentQueue<string>();
            var warnings = new ConcurrentQueue<string>();
            var errors = new ConcurrentQueue<string>();
            service.OnProgressChanged += (s, e) => progress.Enqueue(e.ProgressPct);
            service.OnMessageReceived += (s, e) => messages.Enqueue(e.Message);
            service.OnWarningReceived += (s, e) => warnings.Enqueue(e.Message);
            service.OnErrorReceived += (s, e) => errors.Enqueue(e.Message);

            var output = await service.ExecutePS(script,
                new KeyValuePair<string, object>("Name", "O'Brien"),
                new KeyValuePair<string, object>("Flag", true),
                new KeyValuePair<string, object>("Port", 80));

            // "%progress%=40" becomes the integer 40, and it is the only progress reported.
            Assert.Equal(new[] { 40 }, progress);
            // Only the first '=' ends the marker, so "disk=low" keeps its own '='.
            Assert.Equal(new[] { "disk=low" }, warnings);
            Assert.Equal(new[] { "service failed" }, errors);
            // Contains is used because messages may hold lines besides this one.
            Assert.Contains("plain line", messages);
            Assert.Contains("O'Brien|True|80|Boolean|Int32", output);

            var missing = new PowershellService();
            var missingErrors = new ConcurrentQueue<string>();
            missing.OnErrorReceived += (s, e) => missingErrors.Enqueue(e.Message);

            // A missing script returns an empty string and reports the failure through
            // OnErrorReceived.
            Assert.Equal("", await missing.ExecutePS(Path.Combine(Path.GetTempPath(), "no-such-script.ps1")));
            Assert.Contains(missingErrors, m => m.StartsWith("Error processing powershell"));
        }
    }
}
