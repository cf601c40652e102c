using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

using System.Windows;
using ConfigMgrPortalInstaller.Validation;
using ConfigMgrPortalInstaller.Attributes;
using ConfigMgrPortalInstaller.Utilities;

namespace ConfigMgrPortalInstaller.ViewModels
{
    public abstract class BindableBase : INotifyPropertyChanged, IValidatingViewModel, INotifyDataErrorInfo
    {
        /// <summary>
        /// Tracks dependencies we'll need to reevaluate
        /// </summary>
        private Dictionary<string, List<PropertyInfo>> _chainedDependencies = new Dictionary<string, List<PropertyInfo>>();

        /// <summary>
        /// Validation switch
        /// </summary>
        private bool _IsValidationEnabled;

        /// <summary>
        ///  Validation dictionary for errors
        /// </summary>
        private readonly Dictionary<string, ICollection<ValidationErrorModel>> _validationErrors = new Dictionary<string, ICollection<ValidationErrorModel>>();

        /// <summary>
        /// The number of the latest validation run of each property
        /// </summary>
        private readonly Dictionary<string, int> _validationRuns = new Dictionary<string, int>();

        #region ctor

        public BindableBase()
        {
            // This runs before any derived constructor body, but GetType() already returns the
            // derived type, so DependsOn attributes declared on subclasses are found.
            ResolveDependencyChains();
        }

        #endregion

        #region props

        public bool IsValidationEnabled
        {
            set { SetProperty(ref _IsValidationEnabled, value); }
            get { return _IsValidationEnabled; }
        }

        #endregion

        #region methods
        /// <summary>
        /// Looks for any property that's dependent on another property and tracks those relationships.
        /// If any property's value changes, we need to notify its chained properties as well.
        /// </summary>
        private void ResolveDependencyChains()
        {
            // GetProperties() with no flags sees public properties only, so a DependsOn on a
            // non-public property is never tracked.
            IEnumerable<PropertyInfo> properties = this.GetType().GetProperties().Where(p => p.GetCustomAttributes<DependsOnAttribute>().Count() > 0);
            foreach (PropertyInfo prop in properties)
            {
                var deps = prop.GetCustomAttributes<DependsOnAttribute>();
                if (deps.Count() == 0) continue;

                foreach (DependsOnAttribute attr in deps)
                {
                    // Keys are the names of the properties being depended on, and each value lists
                    // the properties to refresh when that key changes. Two DependsOn attributes
                    // naming the same source add two separate entries.
                    if (!_chainedDependencies.ContainsKey(attr.PropertyName))
                    {
                        _chainedDependencies.Add(attr.PropertyName, new List<PropertyInfo>());
                    }
                    _chainedDependencies[attr.PropertyName].Add(prop);
                }
            }
        }
        #endregion

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// <para>
        /// Sets the value of control and notifies any attached handlers
        /// associated with the current viewmodel.
        /// </para>
        ///
        /// <para>
        /// Returns true for succesfull value change and notificiation,
        /// false otherwise.
        /// </para>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="storage"></param>
        /// <param name="value"></param>
        /// <param name="propertyName"></param>
        /// <returns>bool</returns>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] String propertyName = null)
        {

            // When the new value equals the stored one, nothing is stored, no notification is
            // raised and dependents are not re-evaluated. Two nulls count as equal.
            if (Object.Equals(storage, value))
            {
                return false;
            }

            storage = value;

            // Process any property that depends on this one
            ProcessDependsOn( propertyName, value );

            return true;
        }

        /// <summary>
        /// Recursively process any dependent property changes
        /// </summary>
        /// <param name="propertyName">The property name to evaluate for dependent properties</param>
        /// <param name="value">The value that's changed</param>
        /// <param name="processedProperties">Keep track of which properties we've already processed, so we don't examine the same one twice</param>
        private void ProcessDependsOn(string propertyName, object value, HashSet<string> processedProperties = null)
        {
            // Set up an empty hashset to initialize
            if (processedProperties == null)
            {
                processedProperties = new HashSet<string>();
            }

            // Don't process something we've already done once
            if (processedProperties.Contains(propertyName)) return;

            // Let subscribers know the property value has changed
            OnPropertyChanged(propertyName);

            // Need to check the validation whenever the value changes, save off this view model,
            // and get our reference in
            ValidateModelProperty(value, propertyName);

            // Mark the change as complete
            processedProperties.Add(propertyName);

            // Okay, we've successfully validated and changed the viewmodel value.  Let's check
            // other controls that are chained to perhaps trigger their change too
            if (_chainedDependencies.ContainsKey(propertyName))
            {

                // Dependents are read through their getters, so a derived property reports its
                // current computed value rather than the value that triggered the change.
                foreach (PropertyInfo prop in _chainedDependencies[propertyName])
                {
                    // Fire off notifications that need to keep happening
                    ProcessDependsOn(prop.Name, prop.GetValue(this), processedProperties);
                }
            }
        }

        /// <summary>
        /// Raises PropertyChanged for the given property name, defaulting to the calling member's name.
        /// </summary>
        /// <param name="propertyName"></param>

        protected void OnPropertyChanged([CallerMemberName] String propertyName = null)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Validation

        #region Events
        /// <summary>
        /// Event used to handle async errors
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        #endregion

        #region Validation Methods
        /// <summary>
        /// Validate the full view model
        /// </summary>
        public void ValidateModel()
        {
            // Every public readable property is validated, including AllErrors, HasErrors and
            // IsValidationEnabled. Only those carrying async validation attributes end up with an
            // error entry.
            IEnumerable<PropertyInfo> properties =
                GetType().GetProperties().Where( p => p.GetGetMethod() != null );

            foreach (PropertyInfo property in properties)
            {
                var value = property.GetValue( this );
                var propertyName = property.Name;

                ValidateModelProperty( value, propertyName );
            }
        }

        /// <summary>
        /// Validates property name and method and handles errors and updates the 
        /// view model.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="propertyName"></param>
        protected async void ValidateModelProperty(object value, String propertyName)
        {
            // While validation is off, nothing is cleared, so errors from an earlier run stay
            // visible.
            if( !IsValidationEnabled )
                return;
            try
            {
                // Old errors are dropped before the new run. A property with no async validation
                // attributes therefore ends with no entry at all, which means no errors.
                if (_validationErrors.ContainsKey(propertyName))
                    _validationErrors.Remove(propertyName);
                // An unknown name gives null here, and the resulting exception is caught below. By
                // then the old errors have already been removed.
                PropertyInfo propertyInfo = GetType().GetProperty( propertyName );

                List<AsyncValidationAttribute> validationAttributes =
                       propertyInfo.GetCustomAttributes( true )
                            .OfType<AsyncValidationAttribute>().ToList();

                RaiseErrorsChanged( propertyName );

                if (validationAttributes.Count > 0)
                {
                    // Seeded errors data structure
                    _validationErrors.Add( propertyName, new List<ValidationErrorModel>() );
                    // Number this run, so that an earlier run finishing later can tell it is stale.
                    int run;
                    _validationRuns.TryGetValue( propertyName, out run );
                    _validationRuns[propertyName] = ++run;

                    // Get a reference to the custom async validation implementation for this property, if any.
                    // We should fall back to just using true for the IsValid bit then.
                    MethodInfo validateCheckFunction = GetType().GetMethod( "Validate" + propertyName );
                    // If there is no such method, or it returns true, mark the property as validating
                    // and run the validators.
                    if (validateCheckFunction == null || (bool)validateCheckFunction.Invoke(this, null))
                    {
                        ValidationErrorModel validatingMessage =
                            new ValidationErrorModel 
                            { 
                                Severity = ValidationErrorModel.ErrorSeverity.Validating, 
                                Message = "Validating" 
                            };
                        
                        // While the awaits below are pending, the property shows a single
                        // "Validating" entry.
                        _validationErrors[propertyName].AddOnDispatcher(validatingMessage);
                        RaiseErrorsChanged( propertyName );

                        // This serves as our temp storage for validation errors to put onto the dispatcher after validation for this key (property) completes.
                        List<ValidationErrorModel> tempErrorList = new List<ValidationErrorModel>( );

                        // Validators run one after another, each awaited in turn. Their results
                        // collect in tempErrorList, so the UI never sees a partial set.
                        foreach (AsyncValidationAttribute validator in validationAttributes)
                        {
                            bool isValid;

                            try
                            {
                               // Let the validator have a reference back to the viewmodel
                                validator.ViewModel = this;
                                // Check if the value is valid (no exception during the underlying call)
                                isValid = await validator.IsValidAsync( value );

                                // If the underlying value is invalid, add it to the overall errors
                                if (isValid == false)
                                {
                                    tempErrorList.Add(new ValidationErrorModel
                                    {
                                        Severity = validator.Severity,
                                        // Format the message to the particular key/property we're working in
                                        Message = validator.FormatErrorMessage(propertyName)
                                    });
                                }
                            }
                            catch (Exception ex)
                            {
                                // If an exception occurs during evaluation of the IsValid attempt, we need to store it as a
                                // warning in the severity data struct/info model
                                isValid = false;

                                // A validator that throws is always reported as a Warning,
                                // whatever severity it declares, and its exception message is
                                // appended.
                                tempErrorList.Add( new ValidationErrorModel
                                {
                                    Severity = ValidationErrorModel.ErrorSeverity.Warning,
                                    // Format the message to the particular key/property we're working in
                                    Message = validator.FormatErrorMessage( propertyName ) + " Exception: " + ex.Message
                                } );
                            }
                        }
                        // A newer run of this property started meanwhile, and its results stand.
                        if (_validationRuns[propertyName] != run)
                            return;

                        // First clear the old errors
                        _validationErrors.Remove( propertyName );
                        // Change IsValid to true for the key processed, which will trigger any binds to update
                        // and trigger the validation update, from false to true, which will cause a re-render event to be processed in the UI.
                        RaiseErrorsChanged( propertyName );
                        
                        // Now apply the new errors. With none, the key stays out, so HasErrors doesn't
                        // count a property that passed.
                        if (tempErrorList.Count > 0)
                            _validationErrors.Add( propertyName, tempErrorList );
                    }
                    // Close it out so we can continue to update other properties with their own independent bind mechanisms.
                    RaiseErrorsChanged(propertyName);
                }
            }
            catch (Exception ex)
            {
                // Failures are swallowed. Raising here lets the UI refresh against whatever state
                // the dictionary was left in.
                RaiseErrorsChanged( propertyName );
            }
        }

        /// <summary>
        /// Assists with invoking the ErrorsChanged event argument on viewmodel property changes
        /// </summary>
        /// <param name="propertyName"></param>
        private void RaiseErrorsChanged(string propertyName)
        {
            if (ErrorsChanged != null)
            {
                ErrorsChanged( this, new DataErrorsChangedEventArgs( propertyName ) );
            }
            // Every errors change also refreshes bindings on AllErrors, since that list is derived
            // from the same dictionary.
            OnPropertyChanged( "AllErrors" );
        }
        #endregion

        #region Validation properties

        /// <summary>
        /// Gets an enumerable collection of all validation issues from all of the errors structure's keys
        /// </summary>
        public IEnumerable<ValidationErrorModel> AllErrors
        {
            get
            {
                // ToList returns a snapshot, so later changes to the dictionary do not affect a
                // list the UI is already showing.
                return this._validationErrors.SelectMany( v => v.Value ).ToList();
            }
        }

        #endregion

        #region Validation Interface Implementation

        /// <summary>
        /// Gets the <see cref="IEnumerable"/> of all validation issues for the 
        /// specified <paramref name="propertyName"/>.
        /// </summary>
        /// <param name="propertyName">The name of the property to validate.</param>
        /// <returns>
        /// The validation issues associated with the defined <paramref name="propertyName"/>
        /// </returns>
        public IEnumerable GetErrors(string propertyName)
        {
            if (_validationErrors.ContainsKey(propertyName))
            {
                return this._validationErrors[propertyName];
            }

            // A property that has never been validated, or that has no async validators, yields an
            // empty sequence rather than null.
            return Enumerable.Empty<object>();
        }

        /// <summary>
        /// Gets a value that indicates whether the object or any of its child objects have errors.
        /// </summary>
        public Boolean HasErrors
        {
            // This counts keys, not messages. A property that is still validating, or one whose
            // gate returned false, still counts.
            get { return this._validationErrors.Count > 0; }
        }

        #endregion Methods


        #endregion
    }
}
