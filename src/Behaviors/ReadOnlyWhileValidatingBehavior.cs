/*
 * Toggles the attached element's IsEnabled on Validation.Error routed events. The handler reads
 * the errors of the sender, which is the element the handler is attached to, and disables that
 * element while any of them is a ValidationErrorModel of Validating severity.
 */
using ConfigMgrPortalInstaller.Validation;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using static ConfigMgrPortalInstaller.Validation.ValidationErrorModel;

namespace ConfigMgrPortalInstaller.Behaviors
{
    public class ReadOnlyWhileValidatingBehavior : Behavior<FrameworkElement>
    {
        protected override void OnAttached()
        {
            AssociatedObject.AddHandler(System.Windows.Controls.Validation.ErrorEvent, new RoutedEventHandler(OnValidationError));
            base.OnAttached();
        }

        private void OnValidationError(object sender, RoutedEventArgs args)
        {
            var errors = System.Windows.Controls.Validation.GetErrors(sender as DependencyObject);

            // Errors whose content is not a ValidationErrorModel are skipped, so a plain string
            // error alone leaves the target enabled.
            var hasValidating = errors.Select(e => e.ErrorContent as ValidationErrorModel).Where(e => e != null).Any(e => e.Severity == ErrorSeverity.Validating);

            if (hasValidating)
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
