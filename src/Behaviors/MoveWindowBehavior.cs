using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace ConfigMgrPortalInstaller.Behaviors
{
    public class MoveWindowBehavior : Behavior<FrameworkElement>
    {
        protected override void OnAttached()
        {
            // You should use "+=", because let other behaviors attach the same event if any
            AssociatedObject.MouseLeftButtonDown += AssociatedObject_MouseLeftButtonDown;
            // Always call at the end of method for base class correctly handle OnAttached event
            base.OnAttached();
        }


        /// <summary>
        /// Always drags the application's main window, whichever window holds the element.
        /// </summary>
        private static void AssociatedObject_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                Application.Current.MainWindow.DragMove();
            }
            catch (Exception)
            {
                // Expected behaviour as its not in the scope of this object
                // to determine when we can move the window if the operation is invalid
            }
        }
    }
}
