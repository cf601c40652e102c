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

            // "server\instance,port" splits into a computer and the instance after the backslash;
            // a port after a comma is never the instance, nor part of the computer name.
            if(sqlServerConnection.Contains("\\"))
            {
                computerName = sqlServerConnection.Split(new char[] { '\\',',' }).FirstOrDefault();
                sqlInstance = sqlServerConnection.Split(',')[0].Split('\\').ElementAtOrDefault(1);
            }
            else
            {
                computerName = sqlServerConnection.Split(',').FirstOrDefault();
            }

            // With no instance, the highest version installed on the computer is compared.
            if (String.IsNullOrEmpty(sqlInstance)) return  SqlHelpers.GetMaxSqlInstanceVersion(computerName) >= new Version(this.MinVersion);

            return SqlHelpers.GetMaxSqlInstanceVersion(computerName, sqlInstance) >= new Version(this.MinVersion);
        }
    }
}
