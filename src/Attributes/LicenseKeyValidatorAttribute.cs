/*
 * Checks a license key against the core license library. In an upgrade scenario an empty key fails
 * as a warning; otherwise an empty key passes. A non-empty key must validate and must not be past
 * its expiration date. Each failure sets ErrorMessage to its own text, and an exception from the
 * library fails with the exception's message.
 */
using System;
using ConfigMgrPortalInstaller.Validation;
using ConfigMgrPortalInstaller.ViewModels;
using ConfigMgrPortal.Core.License;

namespace ConfigMgrPortalInstaller.Attributes
{
    public class LicenseKeyValidatorAttribute : AsyncValidationAttribute
    {
        public override bool IsValid(object value)
        {
            var parameters = this.ViewModel as ScriptParametersViewModel;

            // PortalDatabaseExistsAttribute sets IsUpgradeScenario on the same view model, so this
            // outcome follows whatever that rule last recorded.
            if(parameters.IsUpgradeScenario && String.IsNullOrEmpty((string)value))
            {
                // Severity is raised to Warning here, and this method does not set it back on a
                // later call.
                this.Severity = ValidationErrorModel.ErrorSeverity.Warning;

                this.ErrorMessage = "An upgrade scenario has been detected. You will need a valid license key.";
                return false;
            }

            if (String.IsNullOrEmpty((string)value))
                return true;

            try
            {
                var valid = ConfigMgrPortal.Core.License.Validation.Validate((string)value);
                if (valid)
                {
                    var exp = ConfigMgrPortal.Core.License.Validation.ExpirationDate((string)value);

                    // A key that checks out but has passed its expiration date fails with the
                    // expired message.
                    if (System.DateTime.Now > exp)
                    {
                        this.ErrorMessage = "The license key has expired.";
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }

                // Reached only when Validate returns false.
                this.ErrorMessage = "The license key entered is not valid.";
                return false;
            }
            catch (Exception e)
            {
                this.ErrorMessage = $"The license key entered cannot be validated. Exception: {e.Message}";
                return false;
            }
        }
    }
}
