using System.Collections.Generic;
using System.Linq;
using ConfigMgrPortalInstaller.Utilities;
using Microsoft.Win32;
using Xunit;

namespace ConfigMgrPortalInstaller.Tests
{
    public class RebootCheckHelperTests
    {
        // Written as the helper writes them: Mono's registry caches each key under the name it was opened by.
        private const string AutoUpdate = @"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\";
        private const string SessionManager = @"SYSTEM\CurrentControlSet\Control\Session Manager\";
        private const string Servicing = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\";

        [Fact]
        public void CheckRebootStatus_IsTrueOnlyWhileAMarkerIsPresent()
        {
            // A key that isn't there (as here, before the test adds them) holds no marker.
            Assert.False(RebootCheckHelper.CheckRebootStatus());

            // The top of each branch this test adds, so that it can remove them again.
            var created = new List<string>();
            foreach (var path in new[] { AutoUpdate, SessionManager, Servicing })
            {
                var parts = path.TrimEnd('\\').Split('\\');
                var missing = Enumerable.Range(1, parts.Length).Select(n => string.Join(@"\", parts.Take(n)))
                    .FirstOrDefault(p => Registry.LocalMachine.OpenSubKey(p) == null);
                if (missing != null)
                {
                    created.Add(missing);
                    Registry.LocalMachine.CreateSubKey(path).Close();
                }
            }

            try
            {
                Assert.False(RebootCheckHelper.CheckRebootStatus());

                using (var key = Registry.LocalMachine.OpenSubKey(SessionManager, true))
                {
                    key.SetValue("PendingFileRenameOperations", new[] { @"\??\C:\old.dll" });
                }
                Assert.True(RebootCheckHelper.CheckRebootStatus());
            }
            finally
            {
                Registry.LocalMachine.OpenSubKey(SessionManager, true)?.DeleteValue("PendingFileRenameOperations", false);
                created.Reverse();
                created.ForEach(p => Registry.LocalMachine.DeleteSubKeyTree(p, false));
            }
        }
    }
}
