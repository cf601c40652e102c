/*
 * Uses IIS's ServerManager to find a site, other than the named one, that is not stopped and has a
 * binding on the same port and host. It returns that site's name, or an empty string when none is
 * found or the lookup fails.
 */
using Microsoft.Web.Administration;
using System.Linq;

namespace ConfigMgrPortalInstaller.Utilities
{
  public static class WebsiteAdminHelpers
  {


    public static string GetConflictingSiteName(string websiteName, string hostName, int? port)
    {
      try
      {
        using var serverManager = new ServerManager();

        // Find another iis website bound to the same port and host
        var otherSite = serverManager.Sites
          .Where(s => !string.Equals(s.Name, websiteName, System.StringComparison.InvariantCultureIgnoreCase))
          .Where(s => s.Bindings.Any(b => b.BindingInformation.Contains($":{port}:") && b.Host.Equals(hostName, System.StringComparison.InvariantCultureIgnoreCase)))
          .FirstOrDefault(s => s.State != ObjectState.Stopped);

        return otherSite == null ?
          "" :
          otherSite.Name;
      }
      catch
      {
        // Any error gives the same empty result as having no conflicting site.
        return "";
      }
    }

  }
}
