/*
 * Fails a host name that ends with this machine's own DNS domain, compared case-insensitively
 * after trimming trailing whitespace; null passes.
 */
using System;
using System.Net.NetworkInformation;

namespace ConfigMgrPortalInstaller.Attributes
{
    class DnsHostNameValidationRuleAttribute : AsyncValidationAttribute
    {
        public override bool IsValid(object value)
        {
            if (value == null)
            {
                return true;
            }

            var hostName = value.ToString();

            IPGlobalProperties ipProperties = IPGlobalProperties.GetIPGlobalProperties();

            var fqdn = ipProperties.DomainName;

            if (hostName != string.Empty && fqdn != string.Empty)
            {
                // Example: with domain corp.example, "web.corp.example " fails and "web" passes;
                // an empty host name or a machine with no domain also passes.
                if (hostName.TrimEnd().ToLower().EndsWith(fqdn.ToLower()))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
