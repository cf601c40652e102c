/*
 * Fills a RichTextBox with the contents of an RTF file once the box has loaded; Path defaults to
 * the relative path InstallationFiles/EULA/EULA.rtf.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace ConfigMgrPortalInstaller.Behaviors
{
    public class RTFStaticLoaderBehavior : Behavior<RichTextBox>
    {
        public static readonly DependencyProperty PathProperty =
            DependencyProperty.Register("Path", typeof(string), typeof(RTFStaticLoaderBehavior), new PropertyMetadata("InstallationFiles/EULA/EULA.rtf"));
        public string Path
        {
            get { return (string)GetValue(PathProperty); }
            set { SetValue(PathProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            // The Loaded handler is subscribed here and removed in OnDetaching, so a detached
            // behavior no longer loads into the box.
            AssociatedObject.Loaded += AssociatedObject_Loaded;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.Loaded -= AssociatedObject_Loaded;
            base.OnDetaching();
        }

        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            // Selecting everything first makes Selection.Load replace the whole document instead
            // of inserting at the caret. A relative Path is resolved against the process's current
            // directory.
            AssociatedObject.SelectAll();
            // A missing file throws from inside the Loaded handler. The file is closed once loaded.
            using (System.IO.FileStream fs = System.IO.File.OpenRead(Path))
                AssociatedObject.Selection.Load(fs, DataFormats.Rtf);
        }
    }
}
