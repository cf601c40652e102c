/*
 * Checks a username and password against the local machine's accounts or a domain, as chosen by
 * the model's Domain value. IsValid rejects anything that is not a UsernamePasswordModel, then
 * runs the check directly or, when DependsOnBoolProperty is set, hands it to
 * CheckDependentProperty.
 */
using System;
using System.DirectoryServices.AccountManagement;

namespace ConfigMgrPortalInstaller.Attributes
{
    public class UsernamePasswordRuleAttribute : AsyncValidationAttribute
    {
        public override bool IsValid(object value)
        {
            if (!(value is ViewModels.UsernamePasswordModel))
            {
                return false;
            }

            var user = value as ViewModels.UsernamePasswordModel;
            if (string.IsNullOrEmpty(DependsOnBoolProperty))
            {
                return ValidateUserNamePassword(user);
            }
            return CheckDependentProperty(() => ValidateUserNamePassword(user));
        }

        private bool ValidateUserNamePassword(ViewModels.UsernamePasswordModel user)
        {
            // A blank or whitespace-only password passes without any account lookup.
            if (string.IsNullOrWhiteSpace(user.Password))
            {
                return true;
            }
            if (string.IsNullOrEmpty(user.Domain))
            {
                using (var context = new PrincipalContext(ContextType.Machine))
                {
                    return context.ValidateCredentials(user.UserWithoutDomain, user.Password);
                }
            }
            if (user.Domain.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase) || user.Domain.Equals(".") || user.Domain.Equals("localhost", StringComparison.OrdinalIgnoreCase))
            {
                using (var context = new PrincipalContext(ContextType.Machine))
                {
                    return context.ValidateCredentials(string.Format("{0}\\{1}", Environment.MachineName, user.UserWithoutDomain), user.Password);
                }
            }
            // Any other Domain value is used as the name of the domain to contact.
            using (var context = new PrincipalContext(ContextType.Domain, user.Domain))
            {
                return context.ValidateCredentials(user.UserWithoutDomain, user.Password);
            }
        }
    }
}
