/*
 * Checks ScriptParametersViewModel with two xUnit facts. One records the PropertyChanged names
 * raised by a Hostname assignment. The other compares the keys from ResolvePowershellArgumentList
 * with every property marked by PsParameterAttribute, less the ones left empty.
 */
using System.Collections.Generic;
using System.Linq;
using ConfigMgrPortalInstaller.ViewModels;
using Xunit;

namespace ConfigMgrPortalInstaller.Tests
{
    public class ScriptParametersViewModelTests
    {
        [Fact]
        public void Hostname_RefreshesThePortAndTheConflictingSite()
        {
            var viewModel = new ScriptParametersViewModel();
            var raised = new List<string>();
            // Every raised name is collected, so the assertions only require that dependent names
            // appear, not their order or count.
            viewModel.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            viewModel.Hostname = "portal02";

            Assert.Contains(nameof(viewModel.SitePort), raised);
            Assert.Contains(nameof(viewModel.ConflictingWebsiteToStop), raised);
            Assert.Contains(nameof(viewModel.HasHostName), raised);
        }

        [Fact]
        public void ResolvePowershellArgumentList_NamesEachParameter_AndLeavesOutEmptyOmittable()
        {
            var viewModel = new ScriptParametersViewModel { SiteName = "", CmpSqlServer = null, Hostname = "portal03", ConfigMgrDatabaseName = "CM_P01" };
            // The attribute is matched by type name, so the expected key set follows whichever
            // properties carry it.
            var parameterNames = typeof(ScriptParametersViewModel).GetProperties()
                .Where(p => p.GetCustomAttributes(false).Any(a => a.GetType().Name == "PsParameterAttribute"))
                .Select(p => p.Name);

            var arguments = viewModel.ResolvePowershellArgumentList().ToDictionary(a => a.Key, a => a.Value);

            // With no site to stop, ConflictingWebsiteToStop is empty and left out as well.
            var omitted = new[] { "SiteName", "CmpSqlServer", "ConflictingWebsiteToStop" };
            // Both sides are sorted so that only the set of names is compared, not dictionary
            // order.
            Assert.Equal(parameterNames.Except(omitted).OrderBy(n => n), arguments.Keys.OrderBy(n => n));
            Assert.Equal("portal03", arguments["Hostname"]);
            // With Hostname set to portal03 and no port given, SitePort is expected to resolve to
            // 80.
            Assert.Equal(80, arguments["SitePort"]);
        }
    }
}
