using System;
using System.Reflection;
using System.Threading.Tasks;
using ConfigMgrPortalInstaller.ViewModels;
using ConfigMgrPortalInstaller.Validation;
using System.ComponentModel.DataAnnotations;

namespace ConfigMgrPortalInstaller.Attributes
{
    /// <summary>
    /// Base for the wizard's rules: runs the synchronous IsValid on a worker thread and carries a
    /// severity that subclasses may lower to Warning.
    /// </summary>
    public abstract class AsyncValidationAttribute : ValidationAttribute
    {
        public AsyncValidationAttribute()
        {
            this.Severity = ValidationErrorModel.ErrorSeverity.Error;
        }

        public ValidationErrorModel.ErrorSeverity Severity { get; set; }

        public virtual async Task<bool> IsValidAsync(object value)
        {
            return await Task.Run(() => IsValid(value));
        }

        public virtual async Task<ValidationResult> IsValidAsync(object value, ValidationContext context)
        {
            return await Task.Run(() => IsValid(value, context));
        }

        /// <summary>
        /// This function allows the ability to set dependencies on validators when necessary.
        /// </summary>
        /// <param name="evaluateFunction">The function including all logic to evaluate when the property and inverse value matches</param>
        /// <returns>Returns true by default</returns>
        public virtual bool CheckDependentProperty(Func<bool> evaluateFunction)
        {
            // DependsOnBoolProperty must name a bool property on ViewModel; a name that matches
            // nothing means the rule always runs, and a non-bool property throws on the cast.
            var dependsOnProp = ViewModel.GetType().GetProperty(this.DependsOnBoolProperty);
            if (dependsOnProp != null)
            {
                // With InverseDependentBoolValue set, the evaluation runs when the property is
                // false instead of true.
                bool evaluate = !this.InverseDependentBoolValue ? (bool)dependsOnProp.GetValue(ViewModel) : !(bool)dependsOnProp.GetValue(ViewModel);
                
                if (evaluate)
                {
                    return evaluateFunction.Invoke();
                }

                // Returning true when the condition is not met means a skipped rule never blocks
                // the user.
                return true;
            }

            return true;
        }

        /// <summary>
        /// The viewmodel which contains the property that is being validated
        /// This is required for the CheckDependentProperty function to work properly
        /// </summary>
        public object ViewModel { get; set; }

        /// <summary>
        /// This is to allow for you to lookup a boolean property on the viewmodel upon which this validation is dependent
        /// Used to automatically skip validation if the property this is checking is false
        /// </summary>
        public string DependsOnBoolProperty { get; set; }

        /// <summary>
        /// This property, when true apply's the AsyncValidationAttribute only when the DependsOnBoolProperty value is false
        /// </summary>
        public bool InverseDependentBoolValue { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = true)]
    public sealed class DependsOnAttribute : Attribute
    {
        public DependsOnAttribute(string propertyName)
        {
            this.PropertyName = propertyName;
        }

        public string PropertyName { get; private set; }
    }
    
}
