/*
 * Makes a PasswordBox's text bindable through the Password dependency property, because
 * PasswordBox.Password is not itself a dependency property. A new Password value is written into
 * the box. The box's text is copied back only on LostFocus, so Password lags behind the box while
 * it has focus.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace ConfigMgrPortalInstaller.Behaviors
{
    public class SecurePasswordBinderBehavior : Behavior<PasswordBox>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Password = Password;
            AssociatedObject.LostFocus += AssociatedObject_PasswordChanged;
        }

        public static readonly DependencyProperty PasswordProperty =
           DependencyProperty.Register("Password", typeof(string),
           typeof(SecurePasswordBinderBehavior), new PropertyMetadata("", (s, a) =>
           {
               // A null value is ignored, and before attachment the box is left alone; OnAttached
               // then copies the current value in.
               if (a.NewValue == null) return;
               var behavior = s as SecurePasswordBinderBehavior;
               if (behavior?.AssociatedObject != null)
               {
                   behavior.AssociatedObject.Password = a.NewValue as string;
               }
           }));

        public string Password
        {
            get { return (string)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        private void AssociatedObject_PasswordChanged(object sender, RoutedEventArgs e)
        {
            Password = (sender as PasswordBox).Password;
        }
    }
}
