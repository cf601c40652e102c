/*
 * Tests the validation attributes on ScriptParametersViewModel's properties one rule at a time.
 * Check finds the attribute of the given type on the named property, binds it to the view model
 * and runs it on a value. Rules that depend on other properties (upgrade state, MDT integration,
 * the local system account) are checked with that setting both on and off. Severity and message
 * are asserted where the test depends on them. The SQL tests target a local port with no listener.
 * The IIS tests write their own applicationHost.config and point windir at its folder, so they
 * need no real server or site.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ConfigMgrPortalInstaller.Attributes;
using ConfigMgrPortalInstaller.ViewModels;
using Xunit;
using static ConfigMgrPortalInstaller.Validation.ValidationErrorModel;

namespace ConfigMgrPortalInstaller.Tests
{
    public class RuleTests
    {
        /// <summary>
        /// Runs the property's rule as BindableBase does.
        /// </summary>
        internal static async Task<(bool Valid, ErrorSeverity Severity, string Message)> Check<TRule>(
            ScriptParametersViewModel viewModel, string propertyName, object value) where TRule : AsyncValidationAttribute
        {
            // Single throws unless the property carries exactly one attribute of type TRule.
            var rule = typeof(ScriptParametersViewModel).GetProperty(propertyName).GetCustomAttributes(true).OfType<TRule>().Single();
            // Rules read other properties through ViewModel, so it must be set before IsValidAsync
            // runs.
            rule.ViewModel = viewModel;
            var valid = await rule.IsValidAsync(value);
            // The message is formatted with the property's name.
            return (valid, rule.Severity, rule.FormatErrorMessage(propertyName));
        }

        [Fact]
        public async Task LicenseKey_BlankPassesOnAFreshInstallOnly_AndNoKeyIsAccepted()
        {
            var viewModel = new ScriptParametersViewModel();
            // On a fresh install a blank licence key passes.
            Assert.True((await Check<LicenseKeyValidatorAttribute>(viewModel, nameof(viewModel.LicenseKey), "")).Valid);

            // Once an upgrade is detected, a blank key fails, but only as a warning.
            viewModel.IsUpgradeScenario = true;
            var upgrade = await Check<LicenseKeyValidatorAttribute>(viewModel, nameof(viewModel.LicenseKey), "");
            Assert.False(upgrade.Valid);
            Assert.Equal(ErrorSeverity.Warning, upgrade.Severity);
            Assert.Equal("An upgrade scenario has been detected. You will need a valid license key.", upgrade.Message);

            // A well-formed key still fails, and with the invalid-key message rather than the
            // upgrade one.
            var key = await Check<LicenseKeyValidatorAttribute>(viewModel, nameof(viewModel.LicenseKey), "AAAA-BBBB-CCCC-DDDD");
            Assert.False(key.Valid);
            Assert.Equal("The license key entered is not valid.", key.Message);
        }

        [Fact]
        public async Task Required_FailsOnBlank_WhileItsDependencyHolds()
        {
            var viewModel = new ScriptParametersViewModel();
            // A missing port fails, and the failure is only a warning.
            var sitePort = await Check<RequiredValidationRuleAttribute>(viewModel, nameof(viewModel.SitePort), null);
            Assert.False(sitePort.Valid);
            Assert.Equal(ErrorSeverity.Warning, sitePort.Severity);

            viewModel.SiteRootPath = "";
            Assert.False((await Check<RequiredValidationRuleAttribute>(viewModel, nameof(viewModel.SiteRootPath), viewModel.SiteRootPath)).Valid);

            // MdtSqlServer is required only while MDT integration is on.
            viewModel.EnableMdtIntegration = true;
            Assert.False((await Check<RequiredValidationRuleAttribute>(viewModel, nameof(viewModel.MdtSqlServer), "")).Valid);
            viewModel.EnableMdtIntegration = false;
            Assert.True((await Check<RequiredValidationRuleAttribute>(viewModel, nameof(viewModel.MdtSqlServer), "")).Valid);

            // ServiceUser is required only when the local system account is not used.
            viewModel.UseLocalSystemAsServiceAccount = false;
            Assert.False((await Check<RequiredValidationRuleAttribute>(viewModel, nameof(viewModel.ServiceUser), "")).Valid);
            viewModel.UseLocalSystemAsServiceAccount = true;
            Assert.True((await Check<RequiredValidationRuleAttribute>(viewModel, nameof(viewModel.ServiceUser), "")).Valid);
        }

        [Fact]
        public async Task FormatRules_RejectMalformedValues()
        {
            var viewModel = new ScriptParametersViewModel();
            // "80a" fails, so a value must be all digits.
            Assert.True((await Check<IsNumericRuleAttribute>(viewModel, nameof(viewModel.SitePort), "8080")).Valid);
            Assert.False((await Check<IsNumericRuleAttribute>(viewModel, nameof(viewModel.SitePort), "80a")).Valid);

            // Exactly one backslash with text on both sides is accepted: "svc" has none, "a\b\c"
            // has two, and "a\\b" has two with nothing between them.
            Assert.True((await Check<AdDomainUserFormatRuleAttribute>(viewModel, nameof(viewModel.ServiceUser), @"CONTOSO\svc")).Valid);
            Assert.False((await Check<AdDomainUserFormatRuleAttribute>(viewModel, nameof(viewModel.ServiceUser), "svc")).Valid);
            Assert.False((await Check<AdDomainUserFormatRuleAttribute>(viewModel, nameof(viewModel.ServiceUser), @"a\b\c")).Valid);
            Assert.False((await Check<AdDomainUserFormatRuleAttribute>(viewModel, nameof(viewModel.ServiceUser), @"a\\b")).Valid);

            // The temp folder exists; a folder named by a new GUID doesn't, and its failure is a
            // warning.
            Assert.True((await Check<ExistingDirectoryRuleAttribute>(viewModel, nameof(viewModel.SiteRootPath), Path.GetTempPath())).Valid);
            var missing = await Check<ExistingDirectoryRuleAttribute>(viewModel, nameof(viewModel.SiteRootPath), Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
            Assert.False(missing.Valid);
            Assert.Equal(ErrorSeverity.Warning, missing.Severity);
        }

        [Fact]
        public async Task PasswordNotSet_FailsForAUserWithoutPassword_UnlessSwitchedOff()
        {
            var viewModel = new ScriptParametersViewModel { ServiceUser = @"CONTOSO\svc" };

            // A service user with no password fails; switching to the local system account lifts
            // the rule.
            Assert.False((await Check<PasswordNotSetValidationRuleAttribute>(viewModel, nameof(viewModel.ServiceUserValidationModel), viewModel.ServiceUserValidationModel)).Valid);

            viewModel.UseLocalSystemAsServiceAccount = true;
            Assert.True((await Check<PasswordNotSetValidationRuleAttribute>(viewModel, nameof(viewModel.ServiceUserValidationModel), viewModel.ServiceUserValidationModel)).Valid);
        }

        [Fact]
        public async Task SqlRules_AgainstAnUnreachableServer()
        {
            // Nothing listens on port 1 of this machine.
            var viewModel = new ScriptParametersViewModel
            {
                ConfigMgrSqlServer = "127.0.0.1,1", ConfigMgrDatabaseName = "CM_P01", ConfigMgrDbUseWinAuth = false,
                ConfigMgrSqlLogin = "sa", ConfigMgrSqlPassword = "pw", ConfigMgrSiteServer = "cm01",
                CmpSqlServer = "127.0.0.1,1", CmpDbUseWinAuth = false, CmpSqlLogin = "sa", CmpSqlPassword = "pw",
                IsUpgradeScenario = true
            };

            // An unreachable ConfigMgr database fails with Error severity, and the message begins
            // with the connection text.
            var configMgr = await Check<ConfigMgrDatabaseRuleAttribute>(viewModel, nameof(viewModel.ConfigMgrDatabaseName), viewModel.ConfigMgrDatabaseName);
            Assert.False(configMgr.Valid);
            Assert.Equal(ErrorSeverity.Error, configMgr.Severity);
            Assert.StartsWith("Unable to connect to database. Exception: ", configMgr.Message);

            // When the portal server can't be reached, its database counts as absent: the rule
            // passes and IsUpgradeScenario is set back to false.
            Assert.True((await Check<PortalDatabaseExistsAttribute>(viewModel, nameof(viewModel.CmpDatabaseName), viewModel.CmpDatabaseName)).Valid);
            Assert.False(viewModel.IsUpgradeScenario);

            // Against the same unreachable address, an instance name plus port also fails the
            // version rule.
            Assert.False((await Check<SqlServerVersionRuleAttribute>(viewModel, nameof(viewModel.ConfigMgrSqlServer), @"127.0.0.1\CMP,1")).Valid);
        }

        [Fact]
        public async Task WebsiteConflicts_NameTheRunningSiteOnTheCheckedPortAndHost()
        {
            // ServerManager builds its path from the windir variable, so a temporary folder laid
            // out like Windows stands in for IIS's configuration. Busy binds ports 80 and 8082 on
            // host portal, and Idle, with serverAutoStart false, counts as stopped.
            var windir = Path.Combine(Path.GetTempPath(), "windir-" + Guid.NewGuid());
            var config = Path.Combine(windir, "System32", "inetsrv", "config");
            Directory.CreateDirectory(config);
            File.WriteAllText(Path.Combine(config, "applicationHost.config"),
                @"<configuration><system.applicationHost><sites>
                    <site name=""Busy"" id=""1""><bindings>
                      <binding protocol=""http"" bindingInformation=""*:80:portal"" />
                      <binding protocol=""http"" bindingInformation=""*:8082:portal"" />
                    </bindings></site>
                    <site name=""Idle"" id=""2"" serverAutoStart=""false""><bindings>
                      <binding protocol=""http"" bindingInformation=""*:8083:portal"" />
                    </bindings></site>
                  </sites></system.applicationHost></configuration>");
            // Changes windir for the whole process, and it isn't set back afterwards.
            Environment.SetEnvironmentVariable("windir", windir);
            var viewModel = new ScriptParametersViewModel { Hostname = "portal", SitePort = 80 };

            // Port 80 with hostname portal matches Busy's first binding.
            var sitePort = await Check<WebsitePortConflictRuleAttribute>(viewModel, nameof(viewModel.SitePort), 80);
            Assert.False(sitePort.Valid);
            Assert.Equal("The site 'Busy' is already using port 80.", sitePort.Message);

            var hostname = await Check<WebsiteHostNameConflictRuleAttribute>(viewModel, nameof(viewModel.Hostname), "portal");
            Assert.False(hostname.Valid);
            Assert.Equal("The site 'Busy' is already using hostname portal.", hostname.Message);

            // Moving SitePort off 80 checks that the cache port conflict is found on its own.
            viewModel.SitePort = 81;
            var cachePort = await Check<WebsitePortConflictRuleAttribute>(viewModel, nameof(viewModel.CacheServicePort), 8082);
            Assert.False(cachePort.Valid);
            // StartsWith allows the message to carry more text after the site and port.
            Assert.StartsWith("The site 'Busy' is already using port 8082.", cachePort.Message);

            // Port 8083 is bound only by Idle, which is stopped, so it passes.
            Assert.True((await Check<WebsitePortConflictRuleAttribute>(viewModel, nameof(viewModel.CacheServicePort), 8083)).Valid);
            viewModel.Hostname = "other";
            // Once the hostname differs, Busy's binding on 8082 no longer counts as a conflict.
            Assert.True((await Check<WebsitePortConflictRuleAttribute>(viewModel, nameof(viewModel.CacheServicePort), 8082)).Valid);
        }
    }
}
