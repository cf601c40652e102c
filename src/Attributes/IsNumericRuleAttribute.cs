/*
 * Accepts only text made entirely of digits; null or blank text passes.
 */
using System;
using System.Linq;

namespace ConfigMgrPortalInstaller.Attributes
{
    public class IsNumericRuleAttribute : AsyncValidationAttribute
    {
        public IsNumericRuleAttribute()
        {
        }

        public override bool IsValid(object value)
        {
            if (value == null || String.IsNullOrWhiteSpace(value.ToString()))
            {
                return true;
            }
            
            // Char.IsDigit accepts any Unicode decimal digit, so "12" passes while "-5", "1.5" and
            // " 7" fail on the sign, point or space.
            if (value.ToString().All(c => Char.IsDigit(c)))
            {
                return true;
            }

            return false;
        }
    }
}
