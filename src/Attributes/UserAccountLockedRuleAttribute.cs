/*
 * Fails a UsernamePasswordModel whose account is locked out. The user is looked up among the local
 * machine's accounts when the domain is empty, '.', 'localhost' or this computer's name, and in
 * the named domain otherwise. Values of any other type fail, and a blank password skips the lookup
 * and passes. With DependsOnBoolProperty set, the check runs only while that flag (or its inverse)
 * is true.
 */
using System;
using System.DirectoryServices.AccountManagement;
using ConfigMgrPortalInstaller.ViewModels;
using ConfigMgrPortalInstaller.Validation;

namespace ConfigMgrPortalInstaller.Attributes
{
    public class UserAccountLockedRuleAttribute : AsyncValidationAttribute
    {
        public override bool IsValid(object value)
        {
            if (!(value is UsernamePasswordModel))
            {
                return false;
            }

            var user = value as UsernamePasswordModel;

            if(String.IsNullOrEmpty(this.DependsOnBoolProperty))
            {
                return !this.IsUserAccountLocked(user);
            }

            return CheckDependentProperty(() => { return !this.IsUserAccountLocked(user); });

        }
        
        private bool IsUserAccountLocked(UsernamePasswordModel user)
        {
            // With no password to check there is nothing to report, so the account is treated as
            // not locked.
            if (String.IsNullOrWhiteSpace(user.Password)) return false;

            if (String.IsNullOrEmpty(user.Domain))
            {
                using (var context = new PrincipalContext(ContextType.Machine, null))
                {
                    // FindByIdentity returns null when no such account exists, and that counts as
                    // not locked.
                    var userprincipal = UserPrincipal.FindByIdentity(context, user.UserWithoutDomain);
                    return userprincipal != null && userprincipal.IsAccountLockedOut();
                }
            }
            if(user.Domain.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase) || user.Domain.Equals(".") || user.Domain.Equals("localhost", StringComparison.OrdinalIgnoreCase))
            {
                using (var context = new PrincipalContext(ContextType.Machine, null))
                {
                    var userprincipal = UserPrincipal.FindByIdentity(context, user.UserWithoutDomain);
                    return userprincipal != null && userprincipal.IsAccountLockedOut();
                }
            }

            using (var context = new PrincipalContext(ContextType.Domain, user.Domain))
            {
                // Any failure inside this block, including a missing account, falls through to
                // false, so the rule passes.
                try
                {
                    var userprincipal = UserPrincipal.FindByIdentity(context, user.UserWithoutDomain);
                    return userprincipal.IsAccountLockedOut();
                }
                catch
                {

                }
            }
            return false;
        }
    }
}
