/*
 * Requires a password whenever a UsernamePasswordModel has a user name. A value of any other type
 * fails, and a blank user name passes.
 */
using System;
using ConfigMgrPortalInstaller.ViewModels;
using ConfigMgrPortalInstaller.Validation;

namespace ConfigMgrPortalInstaller.Attributes
{
    public class PasswordNotSetValidationRuleAttribute : AsyncValidationAttribute
    {
        public override bool IsValid(object value)
        {
            if (!(value is UsernamePasswordModel))
            {
                return false;
            }
            var user = value as UsernamePasswordModel;

            if (String.IsNullOrWhiteSpace(user.UserName)) return true;

            // With DependsOnBoolProperty set, the password check runs only while that view model
            // flag (or its inverse) is true; otherwise the rule passes.
            if (String.IsNullOrEmpty(this.DependsOnBoolProperty))
            { 
                return !string.IsNullOrWhiteSpace(user.Password);
            }
            else
            {
                return CheckDependentProperty(() => { return !string.IsNullOrWhiteSpace(user.Password); });
            }

        }
    }
}
