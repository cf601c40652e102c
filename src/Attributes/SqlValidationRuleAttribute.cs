/*
 * Base for rules that query SQL Server. Subclasses name the view model properties that hold the
 * server, database, Windows-auth flag, user and password, and this class reads them by reflection
 * to build a connection string on demand. Each query helper opens a fresh connection and command,
 * disposing any earlier pair, and the subclass calls Dispose when it is done. ViewModel must be
 * set and each property name must name an existing property before any query runs.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace ConfigMgrPortalInstaller.Attributes
{
    public abstract class SqlValidationRuleAttribute : AsyncValidationAttribute, IDisposable
    {
        public string UseWindowsAuthPropertyName { get; set; }

        public string UserNamePropertyName { get; set; }

        public string PasswordPropertyName { get; set; }

        public string SqlServerPropertyName { get; set; }

        public string DatabaseNamePropertyName { get; set; }

        /// <summary>
        /// These fields hold the values last read by ConnectionString and are refreshed on every
        /// read of that property.
        /// </summary>
        private Boolean _windowsAuthValue;
        private String _sqlServer;
        private String _userName;
        private String _password;

        public string ConnectionString
        {
            get
            {
                // The Windows-auth property must hold a bool and the other properties strings, or
                // these casts throw.
                _windowsAuthValue = (bool)this.ViewModel.GetType().GetProperty(this.UseWindowsAuthPropertyName).GetValue(this.ViewModel);
                _sqlServer = (string)this.ViewModel.GetType().GetProperty(this.SqlServerPropertyName).GetValue(this.ViewModel);
                _userName = (string)this.ViewModel.GetType().GetProperty(this.UserNamePropertyName).GetValue(this.ViewModel);
                _password = (string)this.ViewModel.GetType().GetProperty(this.PasswordPropertyName).GetValue(this.ViewModel);

                // The builder quotes each value, so a ";" in a password stays part of the password.
                // A null value leaves its keyword out.
                var builder = new SqlConnectionStringBuilder { ["Data Source"] = _sqlServer, ["Initial Catalog"] = this.DatabaseName };
                // Windows auth sets Integrated Security and leaves out user and password;
                // otherwise the SQL login from the view model is used.
                if (_windowsAuthValue)
                    builder["Integrated Security"] = "SSPI";
                else
                {
                    builder["User ID"] = _userName;
                    builder["Password"] = _password;
                }
                return builder.ConnectionString;

            }
        }

        public string DatabaseName
        {
            get
            {
                // Read afresh on each access, so it reflects the view model's current value.
                return (string)this.ViewModel.GetType().GetProperty(this.DatabaseNamePropertyName).GetValue(this.ViewModel);
            }
        }
        
        public int ExecuteNonQuery(string query)
        {
            this.SetupQuery(query);

            // The connection stays open after this returns, until the next query helper or
            // Dispose.
            return _sqlCommand.ExecuteNonQuery();
        }

        public SqlDataReader GetReader(string query)
        {
            this.SetupQuery(query);

            // The reader depends on the open connection, so it must be consumed before another
            // query helper runs, because that helper disposes the connection.
            return _sqlCommand.ExecuteReader();
        }

        public SqlDataReader GetReader(string query, params SqlParameter[] parameters)
        {
            this.SetupQuery(query);
            // Parameters are added to the command SetupQuery just created, so they apply to this
            // query only.
            _sqlCommand.Parameters.AddRange(parameters);

            return _sqlCommand.ExecuteReader();
        }

        public object ExecuteScalar(string query)
        {
            this.SetupQuery(query);

            return _sqlCommand.ExecuteScalar();
        }

        public object ExecuteScalar(string query, params SqlParameter[] parameters)
        {
            this.SetupQuery(query);
            _sqlCommand.Parameters.AddRange(parameters);

            return _sqlCommand.ExecuteScalar();
        }

        /// <summary>
        /// Each call disposes the previous connection and command before replacing them.
        /// </summary>
        private void SetupQuery(string query)
        {
            // The command is disposed before the connection it uses.
            _sqlCommand?.Dispose();
            _connection?.Dispose();
            _connection = new SqlConnection(this.ConnectionString);
            _sqlCommand = new SqlCommand(query, _connection);
            // If Open throws, the exception reaches the caller with _connection already set, so
            // Dispose can still release it.
            _connection.Open();
        }

        private SqlConnection _connection;
        private SqlCommand _sqlCommand;

        /// <summary>
        /// Once set, further Dispose calls do nothing.
        /// </summary>
        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (_sqlCommand != null) _sqlCommand.Dispose();
                    if (_connection != null) _connection.Dispose();
                }

                disposedValue = true;
            }
        }
        
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
    }
}
