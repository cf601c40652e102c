/*
 * Tests the installer's main view model from start-up through saving, reloading, navigating back,
 * starting the install and logging. Every test gets its view model from FreshViewModel, which
 * removes the saved settings file and waits until loading has finished, so a test starts from
 * defaults and not from values another test saved. Effects that land after a call returns are
 * observed by polling with WaitFor. All tests in the class share one temporary application data
 * folder, and so share the settings file and the log.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ConfigMgrPortalInstaller.ViewModels;
using Xunit;

namespace ConfigMgrPortalInstaller.Tests
{
    /// <summary>
    /// The view model keeps its settings and log under the application data folder, which it fixes
    /// when its type is first used, so these tests point that folder at a folder of their own first.
    /// </summary>
    public class MainWindowViewModelTests
    {
        /// <summary>
        /// The GUID keeps each run's folder separate, so settings or logs left by an earlier run
        /// are never read.
        /// </summary>
        private static readonly string AppData = Path.Combine(Path.GetTempPath(), "installer-tests-" + Guid.NewGuid());
        private static readonly string InstallerFolder = Path.Combine(AppData, "Control Center Installer");
        private static readonly string SettingsFile = Path.Combine(InstallerFolder, "setup.config");

        static MainWindowViewModelTests()
        {
            // On Unix, .NET and Mono take the application data folder from XDG_CONFIG_HOME, so
            // this must be set before any view model exists, which a static constructor
            // guarantees.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", AppData);
        }

        private static async Task WaitFor(Func<bool> condition)
        {
            // Up to 200 polls of 50 ms, about ten seconds in all.
            for (var i = 0; i < 200 && !condition(); i++)
            {
                await Task.Delay(50);
            }
            // Checking once more after the loop makes a condition that never holds fail the test
            // rather than pass silently.
            Assert.True(condition());
        }

        /// <summary>
        /// A view model with no saved settings, once LoadParameters has finished.
        /// </summary>
        private static async Task<MainWindowViewModel> FreshViewModel()
        {
            // Removes whatever an earlier test saved, so this view model loads the defaults.
            File.Delete(SettingsFile);
            var viewModel = new MainWindowViewModel();
            // Waiting here keeps values a test sets from being overwritten by loading that is
            // still under way.
            await WaitFor(() => viewModel.ScriptParams.IsValidationEnabled);
            return viewModel;
        }

        [Fact]
        public async Task Start_ReachesSplashAndLoadsTheDefaults()
        {
            var viewModel = await FreshViewModel();

            Assert.Equal("Splash", viewModel.ViewState.ContentState);
            var parameters = viewModel.ScriptParams;
            // Hostname's default, "controlcenter", is also what the reload test waits to see
            // change.
            Assert.Equal("controlcenter", parameters.Hostname);
            Assert.True(parameters.InstallWebsite && parameters.InstallDatabase && parameters.InstallServices);
            Assert.True(parameters.EnableMdtIntegration && parameters.EnableSsrsIntegration);
        }

        [Fact]
        public async Task SaveParameters_IsRestoredByTheNextStart_WithPasswordsEncrypted()
        {
            var viewModel = await FreshViewModel();
            var parameters = viewModel.ScriptParams;
            parameters.Hostname = "portal01";
            parameters.CmpSqlLogin = "cmpuser";
            parameters.CmpSqlPassword = "CmpPa55!";
            parameters.ConfigMgrSqlPassword = "CmPa55!";
            parameters.PlatformServicePassword = "PlatformPa55!";
            parameters.AppPoolPassword = "AppPoolPa55!";
            await viewModel.SaveParameters();

            var saved = File.ReadAllText(SettingsFile);
            // Every password set above contains "Pa55", so this single check covers all four.
            Assert.DoesNotContain("Pa55", saved);

            // A second view model reads the file just written; Hostname is waited on because it is
            // the value changed from its default.
            var restored = new MainWindowViewModel();
            await WaitFor(() => restored.ScriptParams.Hostname == "portal01");
            var loaded = restored.ScriptParams;
            Assert.Equal("cmpuser", loaded.CmpSqlLogin);
            Assert.Equal("CmpPa55!", loaded.CmpSqlPassword);
            Assert.Equal("CmPa55!", loaded.ConfigMgrSqlPassword);
            Assert.Equal("PlatformPa55!", loaded.PlatformServicePassword);
            Assert.Equal("AppPoolPa55!", loaded.AppPoolPassword);
        }

        [Fact]
        public async Task GotoPreviousStep_RetracesTheSkippedPages()
        {
            var viewModel = await FreshViewModel();
            var parameters = viewModel.ScriptParams;
            // MDT integration is always switched off, so optional components are on only while
            // SSRS is. The expected pages show which step each switch controls: Step3 is skipped
            // without optional components, Step4 without the website, and Step5 without services.
            var cases = new[]
            {
                // from, optional components, website, services, expected
                ("Step4", true, true, true, "Step3"),
                ("Step4", false, true, true, "Step2"),
                ("Step6", true, true, true, "Step5"),
                ("Step6", true, true, false, "Step4"),
                ("Step6", true, false, false, "Step3"),
                ("Step6", false, false, false, "Step2"),
            };

            foreach (var (from, optional, website, services, expected) in cases)
            {
                parameters.EnableSsrsIntegration = optional;
                parameters.EnableMdtIntegration = false;
                parameters.InstallWebsite = website;
                parameters.InstallServices = services;
                // Sets the starting page directly, without walking through the earlier steps.
                viewModel.ViewStateName = from;

                viewModel.GotoPreviousStep();

                // The page change may land after GotoPreviousStep returns, so it is waited for.
                await WaitFor(() => viewModel.ViewStateName != from);
                Assert.Equal(expected, viewModel.ViewStateName);
            }
        }

        [Fact]
        public async Task StartInstall_SkipsThePrerequisitesOnlyWhenTheyAreCurrent()
        {
            var viewModel = await FreshViewModel();

            viewModel.StartInstall();
            // A fresh view model's prerequisite version doesn't count as current, so installing
            // starts with the prerequisites.
            Assert.Equal("InstallerPreReq", viewModel.ViewStateName);

            // With version 3 recorded, the prerequisite page is passed over and installing begins
            // at Step1.
            viewModel.ScriptParams.PreReqInstalledVersion = 3;
            viewModel.StartInstall();
            Assert.Equal("Step1", viewModel.ViewStateName);
        }

        [Fact]
        public async Task WriteToLogFile_MasksKnownPasswords()
        {
            var viewModel = await FreshViewModel();
            viewModel.ScriptParams.ConfigMgrSqlPassword = "Hunter2!x";

            viewModel.WriteToLogFile("connecting with Hunter2!x now");

            await WaitFor(() => ReadLog().Contains("connecting with"));
            // The mask is twelve asterisks for a nine-character password, so its length doesn't
            // follow the password's.
            Assert.Contains("connecting with ************ now", ReadLog());
            Assert.DoesNotContain("Hunter2!x", ReadLog());
        }

        private static string ReadLog()
        {
            // Single fails the test if the shared folder holds more than one log.
            var log = Directory.GetFiles(InstallerFolder, "*-setuplog.txt").Single();
            // FileShare.ReadWrite lets the log be read while the view model may still hold it open
            // for writing.
            using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
