/*
 * Decides whether Windows has a reboot pending by looking for three markers under HKLM. The
 * markers are a RebootRequired subkey under Windows Update's Auto Update key, a
 * PendingFileRenameOperations value under Session Manager, and a RebootPending subkey under
 * Component Based Servicing. Any one present makes the result true, and a missing key counts as no
 * marker.
 */
using Microsoft.Win32;
using System.Collections.Generic;
using System.Linq;

namespace ConfigMgrPortalInstaller.Utilities
{
  public static class RebootCheckHelper
  {
    // Described here:
    // http://stackoverflow.com/questions/397831/what-registry-key-defines-a-pending-reboot
    private static bool _rebootNeeded;

    /// <summary>
    /// Check to see whether the currently-running OS has a pending reboot
    /// </summary>
    public static bool CheckRebootStatus()
    {
      // The static field is overwritten on each call, so it reflects only the most recent check.
      _rebootNeeded = CheckWindowsUpdateStatus();
      // The non-short-circuit |= runs every check even after one has already returned true.
      _rebootNeeded |= CheckPendingFileOperations();
      _rebootNeeded |= CheckCbsStatus();

      return _rebootNeeded;
    }

    private static bool CheckWindowsUpdateStatus()
    {
      var keys = GetSubKeyNames(@"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\");
      return keys.Contains("RebootRequired");
    }

    private static bool CheckPendingFileOperations()
    {
      // This marker is a value on the key rather than a subkey, so value names are searched
      // instead of subkey names.
      var keys = GetSubKeyValues(@"SYSTEM\CurrentControlSet\Control\Session Manager\");
      return keys.Contains("PendingFileRenameOperations");
    }

    private static bool CheckCbsStatus()
    {
      var keys = GetSubKeyNames(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\");
      return keys.Contains("RebootPending");
    }

    /// <summary>
    /// A key that doesn't exist has no names, so it holds no marker.
    /// </summary>
    private static IEnumerable<string> GetSubKeyNames(string key)
    {
      // GetSubKeyNames returns an array, so the names stay usable after the key is disposed at the
      // end of this method.
      using var regKey = GetSubKey(key);
      return regKey?.GetSubKeyNames() ?? new string[0];
    }

    private static IEnumerable<string> GetSubKeyValues(string key)
    {
      using var regKey = GetSubKey(key);
      return regKey?.GetValueNames() ?? new string[0];
    }

    /// <summary>
    /// RegistryView.Default means that, in a 32-bit process on 64-bit Windows, SOFTWARE paths are
    /// read from the redirected 32-bit view. The returned subkey is its own handle, which the
    /// caller disposes.
    /// </summary>
    private static RegistryKey GetSubKey(string key)
    {
      using RegistryKey regKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
      return regKey.OpenSubKey(key);
    }
  }
}
