using System;
using ConfigMgrPortalInstaller.Utilities;
using ConfigMgrPortalInstaller.ViewModels;

namespace ConfigMgrPortalInstaller.Attributes
{
    /// <summary>
    /// Fails when the port together with the host name is already bound by another site.
    /// </summary>
    public class WebsitePortConflictRuleAttribute : AsyncValidationAttribute
    {
        public override bool IsValid(object value)
        {
            if (value == null)
            {
                // NotEmpty Rule will take care of this as it's the PowerShell script default
                return true;
            }

            int port;

            // A port that is not a number passes here; IsNumericRule covers that case.
            if (Int32.TryParse(value.ToString(), out port))
            {

                var viewModel = this.ViewModel as ScriptParametersViewModel;

                if (viewModel != null)
                {
                    var result = WebsiteAdminHelpers.GetConflictingSiteName(viewModel.SiteName, viewModel.Hostname, port);
                    if (!String.IsNullOrEmpty(result))
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        public override string FormatErrorMessage(string name)
        {
            var viewModel = this.ViewModel as ScriptParametersViewModel;
            if (viewModel == null)
            {
                return base.FormatErrorMessage(name);
            }

            // Uses the view model's SitePort rather than the port just validated, so the two can
            // differ.
            return String.Format(this.ErrorMessage, viewModel.ConflictingWebsiteToStop, viewModel.SitePort);
        }
    }
}
