/*
 * Fails a port that another site already uses for the view model's host name, as reported by
 * WebsiteAdminHelpers. The port and the conflicting site name are kept so FormatErrorMessage can
 * put them into ErrorMessage as {0} and {1}. Non-numeric text passes, and a missing view model
 * fails.
 */
using System;
using ConfigMgrPortalInstaller.Utilities;
using ConfigMgrPortalInstaller.ViewModels;

namespace ConfigMgrPortalInstaller.Attributes
{
    public class WebsitePortConflictRuleAttribute : AsyncValidationAttribute
    {
        /// <summary>
        /// Set only when a conflict is found and never cleared, so these fields describe the last
        /// conflict this instance found.
        /// </summary>
        private int _port;
        private string _conflictingSiteName;

        public override bool IsValid(object value)
        {
            if (value == null)
            {
                // NotEmpty Rule will take care of this as it's the PowerShell script default
                return true;
            }

            int port;

            // Text that does not parse as an Int32, such as "80a", skips the conflict check and
            // passes.
            if (Int32.TryParse(value.ToString(), out port))
            {

                var viewModel = this.ViewModel as ScriptParametersViewModel;

                if (viewModel != null)
                {
                    var result = WebsiteAdminHelpers.GetConflictingSiteName(viewModel.SiteName, viewModel.Hostname, port);
                    if (!String.IsNullOrEmpty(result))
                    {
                        _port = port;
                        _conflictingSiteName = result;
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

        /// <summary>
        /// Example: with ErrorMessage "Port {1} is used by {0}", a conflict on 8080 with site
        /// Default gives "Port 8080 is used by Default".
        /// </summary>
        public override string FormatErrorMessage(string name)
        {
            var viewModel = this.ViewModel as ScriptParametersViewModel;
            if (viewModel == null)
            {
                return base.FormatErrorMessage(name);
            }

            // Reports the port just validated and the site found on it.
            return String.Format(this.ErrorMessage, _conflictingSiteName, _port);
        }
    }
}
