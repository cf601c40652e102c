using System;
using ConfigMgrPortalInstaller.Utilities;
using ConfigMgrPortalInstaller.ViewModels;

namespace ConfigMgrPortalInstaller.Attributes
{
    /// <summary>
    /// Fails when the host name and port are already bound by another site; ErrorMessage is
    /// formatted with the conflicting site name and the host name.
    /// </summary>
    public class WebsiteHostNameConflictRuleAttribute : AsyncValidationAttribute
    {
        public override bool IsValid(object value)
        {
            if (value == null)
            {
                // NotEmpty Rule will take care of this as it's the PowerShell script default
                return true;
            }

            // An empty host name passes without any conflict check.
            if (!String.IsNullOrEmpty(value.ToString()))
            {
                var hostName = value.ToString();
                var viewModel = this.ViewModel as ScriptParametersViewModel;

                if (viewModel != null)
                {
                    var result = WebsiteAdminHelpers.GetConflictingSiteName(viewModel.SiteName, hostName, viewModel.SitePort);
                    if (!String.IsNullOrEmpty(result))
                    {
                        return false;
                    }
                }
                else
                {
                    // The check needs ScriptParametersViewModel; any other view model fails the
                    // rule.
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

            // ConflictingWebsiteToStop is read from the view model, so the message shows whatever
            // name is set there.
            return String.Format(this.ErrorMessage, viewModel.ConflictingWebsiteToStop, viewModel.Hostname);
        }
    }
}
