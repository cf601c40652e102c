/*
 * Restarts the application on a Button click: it starts a new process from
 * Application.ResourceAssembly's file location, then shuts the current application down.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace ConfigMgrPortalInstaller.Behaviors
{
    public class RestartAppBehavior : Behavior<Button>
    {
        protected override void OnAttached()
        {
            AssociatedObject.Click += AssociatedObject_Click;
            base.OnAttached();
        }

        private void AssociatedObject_Click(object sender, RoutedEventArgs e)
        {
            // The new process is launched before Shutdown, so it is already starting when this one
            // exits.
            Process.Start(Application.ResourceAssembly.Location);
            Application.Current.Shutdown();
        }
    }
}
