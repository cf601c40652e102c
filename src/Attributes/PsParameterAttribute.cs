/*
 * Turns a parameter object into PowerShell arguments. Every public property marked with this
 * attribute becomes a name/value pair, named by PSParameterName or, when that is blank, by the
 * property's own name. OmitIfEmpty drops a property whose value is null or blank.
 * ResolveCommandLine joins the pairs after the script path, single-quoting each value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ConfigMgrPortalInstaller.Attributes
{
    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    sealed class PsParameterAttribute : Attribute
    {
        public PsParameterAttribute(string psParameterName, bool omitIfEmpty) : this(omitIfEmpty)
        {
            this.PSParameterName = psParameterName;
        }

        public PsParameterAttribute(string psParameterName) : this(false)
        {
            this.PSParameterName = psParameterName;
        }

        public PsParameterAttribute(bool omitIfEmpty)
        {
            this.OmitIfEmpty = omitIfEmpty;
        }

        public PsParameterAttribute()
        {
            // Defaults
        }
        public string PSParameterName { get; set; }
        public bool OmitIfEmpty { get; set; }

        /// <summary>
        /// The pairs are yielded lazily, so property values are read when the sequence is
        /// enumerated, not when this method is called.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, object>> ResolveArgumentList(object parameterObject)
        {
            var thisType = typeof(PsParameterAttribute);
            // AllowMultiple is false, so a property carries at most one of these attributes, and
            // First takes it.
            foreach (var p in parameterObject.GetType().GetProperties().Where(p => p.GetCustomAttributes(thisType, false).Any()).Select(p => new { Property = p, PSAttribute = (PsParameterAttribute)p.GetCustomAttributes(thisType, false).First() }))
            {
                
                var propValue = p.Property.GetValue(parameterObject);

                // OmitIfEmpty causes empty parameters to be excluded from the resulting PowerShell Invocation
                if (p.PSAttribute.OmitIfEmpty && (propValue == null || string.IsNullOrWhiteSpace(propValue.ToString())))
                {
                    continue;
                }

                if(!String.IsNullOrWhiteSpace(p.PSAttribute.PSParameterName))
                {
                    yield return new KeyValuePair<string, object>(p.PSAttribute.PSParameterName, propValue);
                }
                else
                {
                    yield return new KeyValuePair<string, object>(p.Property.Name, propValue);
                }
            }
        }

        public static string ResolveCommandLine(object parameterObject, string psScriptPath)
        {
            var argList = ResolveArgumentList(parameterObject);

            // Single quotes inside a value are doubled, PowerShell's escape within single-quoted
            // text: key Name with value O'Neil gives -Name 'O''Neil', and a null value gives -Name
            // ''.
            var argString = String.Join(" ", argList.Select(p => String.Format("-{0} '{1}'", p.Key, p.Value?.ToString().Replace("'", "''"))));

            return String.Format("{0} {1}", psScriptPath, argString);
        }
    }
}
