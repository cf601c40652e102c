/*
 * Requires a non-blank value, or, when DependsOnBoolProperty is set, requires a value only while
 * that view model flag (or its inverse) is true.
 */
using System;
using ConfigMgrPortalInstaller.Validation;
using System.ComponentModel.DataAnnotations;

namespace ConfigMgrPortalInstaller.Attributes
{
    public class RequiredValidationRuleAttribute : AsyncValidationAttribute
    {
        public override bool IsValid(object value)
        {
            if (String.IsNullOrEmpty(this.DependsOnBoolProperty))
            {
                return !string.IsNullOrWhiteSpace(value?.ToString());
            }

            return CheckDependentProperty(() => { return !String.IsNullOrEmpty(value?.ToString()); });
        }
    }
}
