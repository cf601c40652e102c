/*
 * Passes null, empty or whitespace paths, and otherwise requires the text to name a directory that
 * exists when checked.
 */
using System;
using System.IO;

namespace ConfigMgrPortalInstaller.Attributes
{
    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public sealed class ExistingDirectoryRuleAttribute : AsyncValidationAttribute
    {
        public override bool IsValid(object value)
        {
            if (value == null)
            {
                return true;
            }

            var path = value.ToString();
            // Directory.Exists returns false rather than throwing for an invalid or inaccessible
            // path, so such input fails.
            return String.IsNullOrWhiteSpace(path) || Directory.Exists(path);
        }
    }
}
