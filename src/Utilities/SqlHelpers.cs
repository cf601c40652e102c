/*
 * Checks whether a SQL Server instance is version 12.0 or later by reading the remote machine's
 * registry. Each value under Instance Names\SQL supplies the name used to locate that instance's
 * MSSQLServer\CurrentVersion value, which is parsed as a Version. A failure while opening or
 * reading the registry yields version 0.0, which counts as too old.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ConfigMgrPortalInstaller.Utilities
{
  public static class SqlHelpers
  {
    /// <summary>
    /// Detect if the specified sql instance is greater than or equal to sql 2014
    /// </summary>
    public static bool IsSql2014OrGreater(string fullName)
    {
      // A null or empty name returns false without touching any registry.
      if (string.IsNullOrEmpty(fullName)) return false;
      // Accepts "server", "server\instance" or "server,port"; for "srv\inst,1433" the instance is
      // "inst", since a port after a comma is never the instance.
      var server = fullName.Split(new[] { '\\', ',' }).FirstOrDefault();
      var instanceName = fullName.Split(',')[0].Split('\\').ElementAtOrDefault(1);

      Version version;

      // With no instance, the highest version on the server decides; for example, instances at
      // 11.0 and 13.0 give 13.0 and so true.
      if (string.IsNullOrEmpty(instanceName))
        version = GetMaxSqlInstanceVersion(server);
      else
        version = GetMaxSqlInstanceVersion(server, instanceName);

      // Versions compare field by field, so 12.0.2000.8 passes while 11.0.7001.0 and the failure
      // value 0.0 do not.
      return version >= new Version("12.0.0.0");
    }


    public static Version GetMaxSqlInstanceVersion(string serverName)
    {
      try
      {
        // GetSqlVersions is lazy, so all of its registry access runs inside Max and is covered by
        // this catch. A key with no values gives an empty sequence; Max then returns null, which
        // the >= check treats as below 12.0.
        return GetSqlVersions(serverName).Max();
      }
      catch
      {
        return new Version(0, 0);
      }
    }

    public static Version GetMaxSqlInstanceVersion(string serverName, string instanceName)
    {
      try
      {
        return GetSqlVersions(serverName, instanceName).Max();
      }
      catch
      {
        return new Version(0, 0);
      }
    }

    static IEnumerable<Version> GetSqlVersions(string serverName, string instance = "")
    {
      using RegistryKey remoteInstancesKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, serverName, RegistryView.Default);
      using RegistryKey instanceSubKey = remoteInstancesKey.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL\");
      // If the Instance Names key is absent, instanceSubKey is null and this throws. The caller's
      // catch turns that into 0.0.
      String[] keyNames = instanceSubKey.GetValueNames();

      if (String.IsNullOrEmpty(instance))
      {
        foreach (var keyName in keyNames)
        {
          var instanceName = instanceSubKey.GetValue(keyName);
          yield return GetVersionFromValue(instanceName.ToString(), serverName);
        }
      }
      else
      {
        // Find the version for just the specified instance
        var instanceName = instanceSubKey.GetValue(instance);
        // An instance not listed makes GetValue return null, so ToString throws and the result
        // becomes 0.0.
        yield return GetVersionFromValue(instanceName.ToString(), serverName);
      }
    }

    static Version GetVersionFromValue(string instanceName, string serverName)
    {
      string versionKey = $@"SOFTWARE\Microsoft\Microsoft SQL Server\{instanceName}\MSSQLServer\CurrentVersion\";
      using RegistryKey remoteVersionKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, serverName, RegistryView.Default);
      using RegistryKey versionSubKey = remoteVersionKey.OpenSubKey(versionKey);
      string version = versionSubKey.GetValue("CurrentVersion").ToString();
      // The Version constructor needs at least major.minor; any other text throws and is caught by
      // the callers.
      return new Version(version);
    }

  }
}
