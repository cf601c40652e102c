using System.Windows.Controls;

namespace ConfigMgrPortalInstaller.Controls
{
    /// <summary>
    /// The rotating image shown on the installing page.
    /// </summary>
    public class ImageRotator : Control
    {
    }
}
