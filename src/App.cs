/*
 * When the application object is created, it checks for administrator rights. If they are missing,
 * it shows a message asking the user to restart setup elevated and then requests shutdown.
 */
using System.Windows;
using ConfigMgrPortalInstaller;
using ConfigMgrPortalInstaller.Utilities;

namespace ConfigMgrPortalInstaller
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            if (!PermissionsHelper.IsAdministrator())
            {
                // The message box blocks until it is dismissed, so shutdown is requested only
                // afterwards.
                MessageBox.Show(
                    "Prirolio ConfigMgr Portal Installer is not running under an elevated context.  Please restart setup under the Administrator or equivalent account.");
                Application.Current.Shutdown();
            }
        }
    }
}
