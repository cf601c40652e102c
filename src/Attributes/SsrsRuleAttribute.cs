/*
 * Checks that an SSRS report server database holds ConfigMgr reports by counting dbo.Catalog rows
 * whose Path contains the view model's site code. The check runs inside CheckDependentProperty. A
 * positive count passes, zero fails as a warning, and a connection or query error fails as an
 * error.
 */
using System;
using System.Data.SqlClient;
using ConfigMgrPortalInstaller.Validation;
using ConfigMgrPortalInstaller.ViewModels;

namespace ConfigMgrPortalInstaller.Attributes
{
    public class SsrsRuleAttribute : SqlValidationRuleAttribute
    {
        public override bool IsValid(object value)
        {
            return CheckDependentProperty(() =>
            {
                if (String.IsNullOrEmpty(this.DatabaseNamePropertyName) ||
                    String.IsNullOrEmpty(this.SqlServerPropertyName))
                    return false;

                var viewModel = (ScriptParametersViewModel)this.ViewModel;

                var siteCode = viewModel.ConfigMgrSiteCode;
                // The site code is passed as a parameter and wrapped in '%' wildcards, so code ABC
                // matches any path containing ABC, and an empty code gives '%%', which matches
                // every non-null path.
                string query = @"SELECT COUNT(*) FROM dbo.Catalog WHERE Path LIKE '%' + @siteCode + '%'";

                try
                {
                    var reader = GetReader(query, new SqlParameter("@siteCode", siteCode ?? String.Empty));

                    while (reader.Read())
                    {
                        // COUNT(*) returns a single row, so this loop body runs once.
                        var count = int.Parse(reader[0].ToString());
                        if (count > 0) return true;
                    }

                    this.ErrorMessage = "This SSRS instance does not appear to contain any valid ConfigMgr Reports.";
                    // Severity is set on both failure paths because it is a property of the
                    // attribute and keeps its value between calls.
                    this.Severity = ValidationErrorModel.ErrorSeverity.Warning;
                    return false;
                }
                catch (Exception e)
                {
                    this.ErrorMessage = String.Format("Unable to connect to database. Exception: {0}", e.Message);
                    this.Severity = ValidationErrorModel.ErrorSeverity.Error;
                    return false;
                }
                finally
                {
                    this.Dispose();
                }

            });
        }
    }
}
