/*
 * Fails any value that is not a UsernamePasswordModel, and fails a model whose password contains a
 * dollar sign; an empty or blank password passes.
 */
using System;
using System.Linq;
using ConfigMgrPortalInstaller.ViewModels;
using ConfigMgrPortalInstaller.Validation;

namespace ConfigMgrPortalInstaller.Attributes
{
    public class PasswordCannotContainSpecialCharRuleAttribute : AsyncValidationAttribute
    {
        public override bool IsValid(object value)
        {
            if (!(value is UsernamePasswordModel))
            {
                return false;
            }

            var user = value as UsernamePasswordModel;

            // Only "$" is checked; other special characters pass.
            if (!String.IsNullOrWhiteSpace(user.Password) && user.Password.Contains("$"))
            {
                return false;
            }

            return true;
        }
    }
}
