using System;
using System.Linq;
using ConfigMgrPortalInstaller.Utilities;

namespace ConfigMgrPortalInstaller.Attributes
{
    public class SqlServerVersionRuleAttribute : AsyncValidationAttribute
    {
        public SqlServerVersionRuleAttribute() : base()
        {
            // SQL Server 10.0 is the lowest version accepted unless MinVersion is set.
            this.MinVersion = "10.0.0.0";
        }
        
        public string MinVersion { get; set; }

        public override bool IsValid(object value)
        {
            var sqlServerConnection = value as string;

            if (String.IsNullOrWhiteSpace(sqlServerConnection))
            {
                return true; // NotEmpty rule will take care of this.  
            }

            String computerName = String.Empty;
            String sqlInstance = String.Empty;

            // "server\instance,port" splits into a computer and a last segment; with a port, the
            // port is taken as the instance name.
            if(sqlServerConnection.Contains("\\"))
            {
                computerName = sqlServerConnection.Split(new char[] { '\\',',' }).FirstOrDefault();
                sqlInstance = sqlServerConnection.Split(new char[] { '\\', ',' }).LastOrDefault();
            }
            else
            {
                computerName = sqlServerConnection;
            }

            // With no instance, the highest version installed on the computer is compared.
            if (String.IsNullOrEmpty(sqlInstance)) return  SqlHelpers.GetMaxSqlInstanceVersion(computerName) >= new Version(this.MinVersion);

            return SqlHelpers.GetMaxSqlInstanceVersion(computerName, sqlInstance) >= new Version(this.MinVersion);
        }
    }
}
