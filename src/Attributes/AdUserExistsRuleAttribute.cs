using System;
using System.Management;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Net.NetworkInformation;
using ConfigMgrPortalInstaller.Behaviors;
using ConfigMgrPortalInstaller.Utilities;
using ConfigMgrPortalInstaller.ViewModels;

namespace ConfigMgrPortalInstaller.Attributes
{
    /// <summary>
    /// Checks that the named account exists, either as a local account through WMI or as a domain
    /// account through a directory search.
    /// </summary>
    public class AdUserExistsRuleAttribute : AsyncValidationAttribute
    {
        public override bool IsValid(object value)
        {
            var userName = value as string;
            if (String.IsNullOrEmpty(userName))
            {
                // NotEmpty Rule will take care of this as it's the PowerShell script default
                return true;
            }
            var domain = "";

            if (userName.Contains("\\"))
            {
                var splits = userName.Split('\\');
                userName = splits.ElementAtOrDefault(1);
                domain = splits.ElementAtOrDefault(0);
            }
            // There are no AD providers running on Win10 environments, so validation of user objects and passwords on local SAMAccountNames will fail
            // This uses WMI instead if it detects a match with the local computer.  
           
            DirectorySearcher theSearcher = null;
            if (!String.IsNullOrEmpty(domain) && !String.IsNullOrEmpty(userName))
            {
                // A domain of the machine name, "." or "localhost" means a local account, so WMI
                // is used here instead of the domain searcher.
                if (domain.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase) || domain.Equals(".") || domain.Equals("localhost", StringComparison.OrdinalIgnoreCase))
                {
                    var wmiQuery = new SelectQuery("Win32_UserAccount");

                    using var objSearch = new ManagementObjectSearcher(wmiQuery);
                    using var accounts = objSearch.Get();
                    foreach (ManagementBaseObject mbo in accounts)
                    {
                        if (userName.Equals(mbo["Name"].ToString(), StringComparison.InvariantCultureIgnoreCase))
                            return true;
                    }
                }
                else
                {
                    // Any failure to reach the domain leaves the searcher null, so the rule
                    // reports the user as not found rather than throwing.
                    try
                    {
                        DirectoryContext context = new DirectoryContext(DirectoryContextType.Domain, domain);
                        using var dom = Domain.GetDomain(context);
                        var root = dom.GetDirectoryEntry();
                        theSearcher = new DirectorySearcher(root);
                        theSearcher.Filter = $"(SAMAccountName={AdAutocompleteDropDownBehavior.EscapeLdapFilterValue(userName)})";
                    }
                    catch
                    {
                        // Do Nothing
                    }
                }
            }
            else if(userName != null)
            {
                var wmiQuery = new SelectQuery("Win32_UserAccount");

                using var objSearch = new ManagementObjectSearcher(wmiQuery);
                using var accounts = objSearch.Get();
                foreach (ManagementBaseObject mbo in accounts)
                {
                    if (userName.Equals(mbo["Name"].ToString(), StringComparison.InvariantCultureIgnoreCase))
                        return true;
                }
            }
            else
            {
                // Both Domain and UserName are empty/null strings.  Let's not validate anything here
                return false;
            }
            // With no searcher, or a local name that matched no WMI account, FindOne is skipped
            // and the result is false.
            // The searcher and its root entry are released once the search is done.
            using (theSearcher)
            using (theSearcher?.SearchRoot)
            {
                var results = theSearcher?.FindOne();
                return results != null;
            }
        }
    }
}
