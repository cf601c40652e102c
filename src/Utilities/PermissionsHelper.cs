/*
 * Reports whether the current process's Windows identity token is in the built-in Administrators
 * role.
 */
using System.Security.Principal;

namespace ConfigMgrPortalInstaller.Utilities
{
  public static class PermissionsHelper
  {
    public static bool IsAdministrator()
    {
      var identity = WindowsIdentity.GetCurrent();
      var principal = new WindowsPrincipal(identity);
      return principal.IsInRole(WindowsBuiltInRole.Administrator);
    }
  }
}
