/*
 * Shuts the whole WPF application down when the attached Button is clicked, by hooking Click on
 * attach and calling Application.Current.Shutdown.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace ConfigMgrPortalInstaller.Behaviors
{
    public class CloseAppBehavior : Behavior<Button>
    {
        protected override void OnAttached()
        {
            AssociatedObject.Click += AssociatedObject_Click;
            base.OnAttached();
        }

        private void AssociatedObject_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }
    }
}
