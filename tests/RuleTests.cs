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
            var rule = typeof(ScriptParametersViewModel).GetProperty(propertyName).GetCustomAttributes(true).OfType<TRule>().Single();
            rule.ViewModel = viewModel;
            var valid = await rule.IsValidAsync(value);
            return (valid, rule.Severity, rule.FormatErrorMessage(propertyName));
        }

        [Fact]
        public async Task LicenseKey_BlankPassesOnAFreshInstallOnly_AndNoKeyIsAccepted()
        {
            var viewModel = new ScriptParametersViewModel();
            Assert.True((await Check<LicenseKeyValidatorAttribute>(viewModel, nameof(viewModel.LicenseKey), "")).Valid);

            viewModel.IsUpgradeScenario = true;
            var upgrade = await Check<LicenseKeyValidatorAttribute>(viewModel, nameof(viewModel.LicenseKey), "");
            Assert.False(upgrade.Valid);
            Assert.Equal(ErrorSeverity.Warning, upgrade.Severity);
            Assert.Equal("An upgrade scenario has been detected. You will need a valid license key.", upgrade.Message);

            var key = await Check<LicenseKeyValidatorAttribute>(viewModel, nameof(viewModel.LicenseKey), "AAAA-BBBB-CCCC-DDDD");
            Assert.False(key.Valid);
            Assert.Equal("The license key entered is not valid.", key.Message);
        }
    }
}
