/*
 * Looks up the configured database in sys.databases to choose between a new install and an
 * upgrade, recording the choice in the view model's IsUpgradeScenario. When the database exists,
 * it searches dbo.DatabaseHistory for a 'dbData.sql' entry. A match fails as a warning and marks
 * an upgrade, while a missing DatabaseHistory table fails as an error. A null view model or any
 * other exception passes. When no row matches, the rule passes and leaves IsUpgradeScenario as it
 * was.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using ConfigMgrPortalInstaller.Validation;
using ConfigMgrPortalInstaller.ViewModels;

namespace ConfigMgrPortalInstaller.Attributes
{
    public class PortalDatabaseExistsAttribute : SqlValidationRuleAttribute
    {
        public override bool IsValid(object value)
        {
            var parameters = this.ViewModel as ScriptParametersViewModel;

            if (parameters == null) return true;

            var query = "select database_id from sys.databases where name = @databaseName";

            // The connection's Initial Catalog is this same database, so a database that does not
            // exist usually surfaces as an exception from opening the connection rather than as an
            // empty result.
            try
            {
                var reader = GetReader(query, new SqlParameter("@databaseName", DatabaseName ?? String.Empty));
                

                while (reader.Read())
                {
                    var dbId = reader["database_id"].ToString();

                    // If this returns nothing, new database
                    if (String.IsNullOrEmpty(dbId))
                    {
                        parameters.IsUpgradeScenario = false;
                        return true;
                    }
                    else
                    {
                        // We're upgrading, need to validate the specific database is a Control Center database and not anything else

                        var reader2 = GetReader("select distinct Name from dbo.DatabaseHistory where Name = 'dbData.sql'");
                        while (reader2.Read())
                        {
                            var historyName = reader2["Name"].ToString();

                            if (historyName.Equals("dbData.sql"))
                            {
                                this.Severity = ValidationErrorModel.ErrorSeverity.Warning;
                                this.ErrorMessage = "A Control Center database has been detected.  Setup will continue with an upgrade scenario.";
                                parameters.IsUpgradeScenario = true;
                                return false;
                            }
                            else
                            {
                                this.Severity = ValidationErrorModel.ErrorSeverity.Error;
                                this.ErrorMessage = "An invalid or a different Control Center database instance has been detected.  Please check the name of the database before continuing.";                                
                                parameters.IsUpgradeScenario = false;
                                return false;
                            }
                        }
                    }

                }
            }
            catch (Exception e)
            {
                // SQL Server reports a missing table with this message, meaning the database
                // exists but lacks the history table; IsUpgradeScenario is left unchanged on this
                // path.
                if(e.Message.Contains("Invalid object name 'dbo.DatabaseHistory'."))
                {
                    this.Severity = ValidationErrorModel.ErrorSeverity.Error;
                    this.ErrorMessage = "An invalid or incomplete Control Center database has been detected.";
                    return false;
                }

                // Any other failure, including one raised while opening the connection, is treated
                // as a new install.
                parameters.IsUpgradeScenario = false;
                return true;
            }
            finally
            {
                this.Dispose();
            }

            return true;
        }
    }
}
