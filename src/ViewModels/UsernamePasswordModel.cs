using Newtonsoft.Json;
using System;
using System.Linq;

namespace ConfigMgrPortalInstaller.ViewModels
{
  /// <summary>
  /// This object provides an abstraction around the username and password values
  /// It consolidates the domain with the username (if it exists)
  /// </summary>
  public class UsernamePasswordModel
  {
    // The (potentially domain-specific) username
    public string UserName { get; set; }

    // The password. It is never serialized.
    [JsonIgnore]
    public string Password { get; set; }


    // Get the domain of this username combination
    public string Domain
    {
      get
      {
        // Yields an empty string when there is no backslash, e.g. "CONTOSO\jsmith" gives "CONTOSO"
        // but "jsmith" gives "".
        return !(String.IsNullOrEmpty(UserName)) ?
          // Domain exists within username name - extract it
          (UserName.Contains(@"\") ?
            UserName.Split(new[] { '\\' }).FirstOrDefault() :
            string.Empty) :
          "";
      }
    }
    /// <summary>
    /// The account name after the first backslash, e.g. "CONTOSO\jsmith" gives "jsmith"; a name
    /// with no backslash is returned unchanged.
    /// </summary>
    public string UserWithoutDomain
    {
      get
      {
        // Null or whitespace-only names give an empty string, so callers never see null from this
        // branch.
        if (string.IsNullOrWhiteSpace(this.UserName))
        {
          return "";
        }

        // Return the username without the domain
        return this.UserName.Contains(@"\")
            ? this.UserName.Split(new[] { '\\' }).ElementAtOrDefault(1)
            : this.UserName;


      }
    }
  }
}
