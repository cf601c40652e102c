/*
 * Tests the MDT database connection by querying dbo.ComputerIdentity inside
 * CheckDependentProperty. The rule passes without any query when the view model's
 * DependsOnBoolProperty value (inverted if InverseDependentBoolValue) is false. Missing property
 * names for the server or database fail, and any connection or query error fails with the
 * exception text.
 */
using System;
using System.Data.SqlClient;

namespace ConfigMgrPortalInstaller.Attributes
{
    public class MdtDatabaseValidationAttribute : SqlValidationRuleAttribute
    {
        public override bool IsValid(object value)
        {
            return this.CheckDependentProperty(() => 
            {

                if (String.IsNullOrEmpty(this.DatabaseNamePropertyName) ||
                    String.IsNullOrEmpty(this.SqlServerPropertyName))
                    return false;

                // Test MDT Connection
                try
                {
                    // The result is ignored; the call only proves the connection opens and the
                    // table can be queried, and a missing table throws into the catch.
                    this.ExecuteNonQuery("SELECT COUNT(*) FROM dbo.ComputerIdentity");
                    return true;
                }
                catch (Exception e)
                {
                    this.ErrorMessage = String.Format("Unable to connect to database. Exception: {0}", e.Message);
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
