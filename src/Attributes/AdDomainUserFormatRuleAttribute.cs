/*
 * Accepts text made of exactly two non-empty parts separated by a single backslash, such as a
 * domain and a name; null, non-string, empty or whitespace values pass.
 */
using System.Linq;

namespace ConfigMgrPortalInstaller.Attributes
{
    public class AdDomainUserFormatRuleAttribute : AsyncValidationAttribute
    {
        public override bool IsValid(object value)
        {
            if (string.IsNullOrWhiteSpace(value as string)) return true;

            return (value.ToString().Split(new char[] { '\\' }, System.StringSplitOptions.RemoveEmptyEntries).Count() == 2)
                && (value.ToString().Split('\\').Count() == 2);
        }
    }
}
