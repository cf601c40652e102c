/*
 * Validates the ConfigMgr database settings by counting rows in the Sites table whose SiteServer
 * equals the view model's ConfigMgrSiteServer. The connection comes from
 * SqlValidationRuleAttribute, built from the view model's properties. An empty
 * ConfigMgrDatabaseName passes without any query, while a count of zero or a connection failure
 * fails.
 */
using System;
using System.Data.SqlClient;
using ConfigMgrPortalInstaller.ViewModels;

namespace ConfigMgrPortalInstaller.Attributes
{
    public class ConfigMgrDatabaseRuleAttribute : SqlValidationRuleAttribute
    {
        public override bool IsValid(object value)
        {
            var parameters = this.ViewModel as ScriptParametersViewModel;

            if (!String.IsNullOrEmpty(parameters.ConfigMgrDatabaseName))
            {
                try
                {
                    var query = "SELECT COUNT(*) FROM Sites WHERE SiteServer = @siteServer";

                    var result = (int)ExecuteScalar(query, new SqlParameter("@siteServer", parameters.ConfigMgrSiteServer ?? String.Empty));

                    if (result > 0)
                        return true;
                }
                catch (Exception e)
                {
                    // The exception text replaces ErrorMessage, so the error shown names the
                    // actual failure.
                    this.ErrorMessage = String.Format("Unable to connect to database. Exception: {0}", e.Message);
                    return false;
                }
                finally
                {
                    this.Dispose();
                }
            }
            else
            {
                return true;
            }

            return false;
        }
    }
}
