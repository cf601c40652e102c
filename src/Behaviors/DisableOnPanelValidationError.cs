/*
 * Enables or disables the attached element according to the validation errors shown inside another
 * element, Panel. A model implementing INotifyDataErrorInfo is bound as ValidatingModel, and each
 * of its ErrorsChanged events triggers a check of the elements GetAllChildren returns for Panel.
 * Any error that is not a ValidationErrorModel, or is one with Error severity, disables the
 * target. Nothing is re-evaluated until the model raises ErrorsChanged.
 */
using ConfigMgrPortalInstaller.Validation;
using ConfigMgrPortalInstaller.Utilities;
using ConfigMgrPortalInstaller.ViewModels;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using static ConfigMgrPortalInstaller.Validation.ValidationErrorModel;

namespace ConfigMgrPortalInstaller.Behaviors
{
    public class DisableOnPanelValidationError : Behavior<FrameworkElement>
    {
        public static readonly DependencyProperty PanelProperty =
            DependencyProperty.Register("Panel", typeof(FrameworkElement), typeof(DisableOnPanelValidationError), new PropertyMetadata(null));

        [CustomPropertyValueEditor(CustomPropertyValueEditor.ElementBinding)]
        public FrameworkElement Panel
        {
            get { return (FrameworkElement)GetValue(PanelProperty); }
            set { SetValue(PanelProperty, value); }
        }

        public static readonly DependencyProperty ValidatingModelProperty =
          DependencyProperty.Register("ValidatingModel", typeof(INotifyDataErrorInfo), typeof(DisableOnPanelValidationError), new PropertyMetadata(null, (s, a) =>
          {
              // Moving the handler from the old model to the new one keeps a replaced model from
              // still toggling the target.
              var behavior = s as DisableOnPanelValidationError;
              var oldModel = a.OldValue as INotifyDataErrorInfo;
              var newModel = a.NewValue as INotifyDataErrorInfo;

              if (oldModel != null)
              {
                  oldModel.ErrorsChanged -= behavior.newModel_ErrorsChanged;
              }

              // new one's events
              if (newModel != null)
              {
                  newModel.ErrorsChanged += behavior.newModel_ErrorsChanged;
              }
          }));
        public INotifyDataErrorInfo ValidatingModel
        {
            get { return (INotifyDataErrorInfo)GetValue(ValidatingModelProperty); }
            set { SetValue(ValidatingModelProperty, value); }
        }

        private void newModel_ErrorsChanged(object sender, DataErrorsChangedEventArgs e)
        {
            var viewModel = sender as IValidatingViewModel;

            var hasErrors = false;
            if (this.Panel != null)
            {
                // Other severities, such as Validating, leave the target enabled, and a null Panel
                // counts as no errors, so it enables the target. A plain string error under the
                // panel disables it, because a string is not a ValidationErrorModel and so yields
                // null.
                var allErrors = this.Panel.GetAllChildren().SelectMany(c => System.Windows.Controls.Validation.GetErrors(c)).Select(c => c.ErrorContent as ValidationErrorModel);
                hasErrors = allErrors.Any(err => err == null || err?.Severity == ErrorSeverity.Error);
            }

            if (hasErrors)
            {
                // disable target we are attached to
                AssociatedObject.IsEnabled = false;
            }
            else
            {
                // Enable target
                AssociatedObject.IsEnabled = true;
            }
        }

    }
}
