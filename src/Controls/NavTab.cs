/*
 * Declares a NavTab control that adds no members of its own, plus two parallel listings of its
 * states, Active, Inactive and Success.
 */
using ConfigMgrPortalInstaller.Validation;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ConfigMgrPortalInstaller.Controls
{
    /// <summary>
    /// One step of the wizard's side navigation.
    /// </summary>
    public class NavTab : Control
    {
    }

    /// <summary>
    /// Each constant's string equals the name of the matching NavTabStates member.
    /// </summary>
    public struct NavTabStateNames
    {
        public const string Active = "Active";
        public const string Inactive = "Inactive";
        public const string Success = "Success";
    }
    public enum NavTabStates
    {
        Active,
        Inactive,
        Success
    }
}
