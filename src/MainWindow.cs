/*
 * Builds the main window, then checks internet access. Without access, setup continues only if an
 * OfflineCpex folder exists. If it does not, the user is warned and the process ends with exit
 * code 1.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using ConfigMgrPortalInstaller;
using ConfigMgrPortalInstaller.Validation;
using ConfigMgrPortalInstaller.ViewModels;

namespace ConfigMgrPortalInstaller
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            if (!MainWindowViewModel.HasInternetAccess())
            {
                // The path is built from the current working directory, not the executable's
                // folder, so launching from elsewhere changes which folder is checked.
                string offlineCpexDir = System.IO.Path.Combine(Directory.GetCurrentDirectory(), "OfflineCpex");

                if (!Directory.Exists(offlineCpexDir))
                {
                    MessageBoxResult response = MessageBox.Show("Cannot get access to required online resources. Please run setup on a computer with internet access and build an offline media that you can use for installing the product.", "Prirolio Control Center Setup", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    // This ends the process at once, so the window is never shown.
                    Environment.Exit(1);
                }
            }
            
        }
    }
}
