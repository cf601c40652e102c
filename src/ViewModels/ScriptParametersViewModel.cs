/*
 * Holds every installer setting as a bindable property, with defaults from field initializers,
 * validation rules declared as attributes, and values for the setup script marked with
 * PsParameter. Settings are saved and loaded with Json.NET: each plain password is JsonIgnore and
 * travels instead as an encrypted companion property keyed by CustomerKey. Setters store values
 * through SetProperty, and some also call ValidateModelProperty on another property whose rule
 * reads the changed value, while DependsOn attributes declare further links. Composite
 * UsernamePasswordModel properties pair a user with a password so account rules can check both,
 * and the Validate* methods at the end return the install flag that governs a website or service
 * setting. ResolvePowershellArgumentList turns the current state into the script's argument list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ConfigMgrPortal.Core;
using ConfigMgrPortalInstaller.Attributes;
using ConfigMgrPortalInstaller.Utilities;
using ConfigMgrPortalInstaller.Validation;
using Newtonsoft.Json;
using System.DirectoryServices;

namespace ConfigMgrPortalInstaller.ViewModels
{
	public class ScriptParametersViewModel : BindableBase
	{
		/// <summary>
		/// Empty: every default comes from a field or auto-property initializer. A new instance
		/// already has the database name, site name, hostname, ports and root path filled in,
		/// Windows authentication selected for all four databases, and a freshly generated
		/// CustomerKey.
		/// </summary>
		public ScriptParametersViewModel()
		{
			
		}

		private bool _acceptEula;

		private bool _advancedInstallationType;

		private string _appPoolUser;

		private string _appPoolPassword;

		/// <summary>
		/// Default for the cache service port; the deployment service port also defaults to 8081,
		/// and both carry the same port conflict and numeric rules.
		/// </summary>
		private int _cacheServicePort = 8081;

		private string _cmpAdminGroup;

		private string _cmpDatabaseName = "ControlCenter";

		private bool _cmpDbNotUseWinAuth;

		/// <summary>
		/// Windows authentication is on by default for the portal database, while
		/// _cmpDbNotUseWinAuth starts false; nothing in this class keeps the two flags opposite, so
		/// they stay consistent only if both are set.
		/// </summary>
		private bool _cmpDbUseWinAuth = true;

		private string _cmpSqlLogin;

		private string _cmpSqlPassword;

		private string _cmpSqlServer;

		private string _configMgrDatabaseName;

		private bool _configMgrDbNotUseWinAuth;

		private bool _configMgrDbUseWinAuth = true;

		private string _configMgrSiteServer;

		private string _configMgrSqlLogin;

		private string _configMgrSqlPassword;

		private string _configMgrSqlServer;

		private int _deploymentServicePort = 8081;

		private bool _enableMdtIntegration;

		private bool _enableSsrsIntegration;

		private bool _installDatabase;

		private bool _installServices;

		private bool _installWebsite;

		private bool _isUpgradeScenario;

		private string _licenseKey;

		private string _mdtDatabaseName;

		private bool _mdtDbNotUseWinAuth;

		private bool _mdtDbUseWinAuth = true;

		private string _mdtSqlLogin;

		private string _mdtSqlPassword;

		private string _mdtSqlServer;

		private string _platformServicePassword;

		private string _platformServiceUser;

		private int _preReqInstalledVersion;

		/// <summary>
		/// The Searching* fields back JsonIgnore properties, so they never reach the saved
		/// settings. Their types differ: bool here, a string for the admin group and an object for
		/// the platform service user.
		/// </summary>
		private bool _searchingForAppPoolUser;

		private string _searchingForCmpAdminGroup;

		private object _searchingForPlatformServiceUser;

		private bool _searchingForServiceUser;

		private string _servicePassword;

		private string _serviceUser;

		private string _hostname = "controlcenter";

		private string _siteName = "ControlCenter";

		/// <summary>
		/// Nullable, so the port can be left empty; SitePort's required rule carries the message
		/// that port 80 will then be used.
		/// </summary>
		private int? _sitePort = 80;

		/// <summary>
		/// Already ends with a backslash, the same form the SiteRootPath setter enforces on later
		/// values, because an initializer bypasses that setter.
		/// </summary>
		private string _siteRootPath = @"C:\InetPub\";

		private string _ssrsDatabaseName;

		private bool _ssrsDbNotUseWinAuth;

		private bool _ssrsDbUseWinAuth = true;

		private string _ssrsServerName;

		private string _ssrsSqlLogin;

		private string _ssrsSqlPassword;

		private bool _useAppPoolAsPlatformServiceAccount;

		private bool _useLocalSystemAsServiceAccount;

		private bool _useWinAuthForRemoteManage;
		private bool _searchingForRemoteManageServiceUser;

		private string _remoteManageServiceUser;
		private string _remoteManageServicePassword;
		private bool _searchingForPlatformConfigMgrServiceUser;
		private string _platformConfigMgrServiceUser;
		private string _platformConfigMgrServicePassword;
		private bool _usePlatformServiceAccountForConfigMgr;
		private bool _usePlatformServiceAccountForAdSync;
		private bool _searchingForAdSyncServiceUser;
		private string _adSyncUser;
		private string _adSyncPassword;
		private string _ldap;
		private bool _addHostNameToDns;

		/// <summary>
		/// Unlike CmpDbUseWinAuth, this inverse flag carries no PsParameter, and setting it
		/// re-validates nothing; having no JsonIgnore, it is still serialized.
		/// </summary>
		public bool CmpDbNotUseWinAuth
		{
			get { return _cmpDbNotUseWinAuth; }
			set { SetProperty(ref _cmpDbNotUseWinAuth, value); }
		}

		public bool ConfigMgrDbNotUseWinAuth
		{
			get { return _configMgrDbNotUseWinAuth; }
			set { SetProperty(ref _configMgrDbNotUseWinAuth, value); }
		}

		public bool MdtDbNotUseWinAuth
		{
			get { return _mdtDbNotUseWinAuth; }
			set { SetProperty(ref _mdtDbNotUseWinAuth, value); }
		}

		/// <summary>
		/// Recomputed on every read and carries no DependsOn; true when either SSRS or MDT
		/// integration is on.
		/// </summary>
		public bool IsOptionalComponentsEnabled => EnableSsrsIntegration || EnableMdtIntegration;

		/// <summary>
		/// Required only while UseAppPoolAsPlatformServiceAccount is false
		/// (InverseDependentBoolValue). That flag's setter re-validates this property, so the
		/// required error appears or clears as soon as the choice changes.
		/// </summary>
		[PsParameter]
		[AdUserExistsRule(
			ErrorMessage = "Service account user {0} was not found in Active Directory.",
			Severity = ValidationErrorModel.ErrorSeverity.Warning)]
		[AdDomainUserFormatRule(ErrorMessage = "The username must be formatted DOMAIN\\USERNAME")]
		[RequiredValidationRule(
			ErrorMessage = "You must provide a user for the service.",
			DependsOnBoolProperty = nameof(UseAppPoolAsPlatformServiceAccount),
			InverseDependentBoolValue = true)]
		public string PlatformServiceUser
		{
			get { return _platformServiceUser; }
			set { SetProperty(ref _platformServiceUser, value); }
		}

		/// <summary>
		/// JsonIgnore keeps the plain text out of saved settings while PsParameter still marks it
		/// for the script; HashedPlatformServicePassword carries it in JSON.
		/// </summary>
		[PsParameter]
		[JsonIgnore]
		public string PlatformServicePassword
		{
			get { return _platformServicePassword; }
			set { SetProperty(ref _platformServicePassword, value); }
		}

		/// <summary>
		/// The plain PlatformServicePassword is JsonIgnore, so this encrypted form is what gets
		/// serialized. Decrypting needs the same CustomerKey that encrypted the value, which is
		/// why that key is loaded first. An empty password serializes as null, and a null value on
		/// load leaves the current password as it is.
		/// </summary>
		public string HashedPlatformServicePassword
		{
			get
			{
				return !string.IsNullOrEmpty(_platformServicePassword)
					? DPAPICrypt.Encrypt(_platformServicePassword, CustomerKey)
					: null;
			}
			set
			{
				if (value != null)
					PlatformServicePassword = DPAPICrypt.Decrypt(value, CustomerKey);
			}
		}

		[PsParameter]
		public bool EnableSsrsIntegration
		{
			get { return _enableSsrsIntegration; }
			set { SetProperty(ref _enableSsrsIntegration, value); }
		}

		/// <summary>
		/// Written straight to the field instead of through SetProperty, and JsonIgnore means it is
		/// never read from saved settings.
		/// </summary>
		[PsParameter]
		[JsonIgnore]
		public bool IsUpgradeScenario
		{
			get { return _isUpgradeScenario; }
			set { _isUpgradeScenario = value; }
		}

		/// <summary>
		/// After storing the flag, re-validates ServiceUser and ServiceUserValidationModel, whose
		/// required and account rules apply only while this flag is false. Choosing LocalSystem
		/// therefore clears their errors, and unchecking it brings them back.
		/// </summary>
		[PsParameter]
		public bool UseLocalSystemAsServiceAccount
		{
			get { return _useLocalSystemAsServiceAccount; }
			set
			{
				SetProperty(ref _useLocalSystemAsServiceAccount, value);
				ValidateModelProperty(ServiceUser, nameof(ServiceUser));
				ValidateModelProperty(ServiceUserValidationModel, nameof(ServiceUserValidationModel));
			}
		}

		/// <summary>
		/// Recomputed by SqlHelpers on every read from the current CmpSqlServer, with nothing
		/// cached; it has no setter but still carries PsParameter.
		/// </summary>
		[PsParameter]
		public bool IsSql2014OrGreater => SqlHelpers.IsSql2014OrGreater(CmpSqlServer);


		[PsParameter]
		[WebsitePortConflictRule(
			ErrorMessage = "The site '{0}' is already using port {1}. If you continue, '{0}' will be stopped.",
			Severity = ValidationErrorModel.ErrorSeverity.Warning)]
		[IsNumericRule(ErrorMessage = "Port must be an integer value.")]
		public int DeploymentServicePort
		{
			get { return _deploymentServicePort; }
			set { SetProperty(ref _deploymentServicePort, value); }
		}

		[PsParameter]
		[WebsitePortConflictRule(
			ErrorMessage = "The site '{0}' is already using port {1}. If you continue, '{0}' will be stopped.",
			Severity = ValidationErrorModel.ErrorSeverity.Warning)]
		[IsNumericRule(ErrorMessage = "Port must be an integer value.")]
		public int CacheServicePort
		{
			get { return _cacheServicePort; }
			set { SetProperty(ref _cacheServicePort, value); }
		}

		[PsParameter]
		[LicenseKeyValidator(
			Severity = ValidationErrorModel.ErrorSeverity.Error)]
		public string LicenseKey
		{
			get { return _licenseKey; }
			set { SetProperty(ref _licenseKey, value); }
		}

		/// <summary>
		/// Generated fresh for each new instance: the current tick count in decimal digits,
		/// followed by the 32 hex characters of a GUID with its dashes removed, for example
		/// "635..." plus "3f2a...9c". Every encrypted password here depends on it, and it is also
		/// passed to the script. It is saved and loaded first, before any hashed password.
		/// </summary>
		[PsParameter]
		[JsonProperty(Order = -2)]
		public string CustomerKey { get; set; } = DateTime.Now.Ticks + Guid.NewGuid().ToString().Replace("-", "");

		/// <summary>
		/// Built once per instance from the Temp environment variable, a fixed file-name prefix,
		/// the creation time to the second (yyyy-MM-dd-HH-mm-ss) and ".log". If Temp is unset, the
		/// null concatenates as empty, leaving a path that starts with a backslash. Without
		/// JsonIgnore, a loaded value replaces this default.
		/// </summary>
		public string LogFilePath { get; set; } = Environment.GetEnvironmentVariable("Temp") + @"\CiresonInstall" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".log";

		/// <summary>
		/// Builds a new UsernamePasswordModel on every read, holding only the group name and no
		/// password, so rules written for that model can check the group.
		/// </summary>
		[JsonIgnore]
		[DependsOn(nameof(CmpAdminGroup))]
		public UsernamePasswordModel CmpAdminGroupValidationModel
			=> new UsernamePasswordModel {UserName = CmpAdminGroup};

		[JsonIgnore]
		public string SearchingForCmpAdminGroup
		{
			get { return _searchingForCmpAdminGroup; }
			set { SetProperty(ref _searchingForCmpAdminGroup, value); }
		}

		/// <summary>
		/// Required with Error severity and no DependsOnBoolProperty, so its attributes make it
		/// required whatever components are chosen.
		/// </summary>
		[PsParameter]
		[RequiredValidationRule(
			ErrorMessage = "You must provide a user or group.",
			Severity = ValidationErrorModel.ErrorSeverity.Error)]
		public string CmpAdminGroup
		{
			get { return _cmpAdminGroup; }
			set { SetProperty(ref _cmpAdminGroup, value); }
		}

		/// <summary>
		/// Every input that MdtDatabaseName's database rule reads (server, auth mode, login,
		/// password) re-validates MdtDatabaseName in its setter. Changing any of them re-checks the
		/// database with the new connection details.
		/// </summary>
		[PsParameter]
		public bool MdtDbUseWinAuth
		{
			get { return _mdtDbUseWinAuth; }
			set
			{
				SetProperty(ref _mdtDbUseWinAuth, value);
				ValidateModelProperty(MdtDatabaseName, nameof(MdtDatabaseName));
			}
		}

		/// <summary>
		/// Required only while EnableMdtIntegration is true.
		/// </summary>
		[PsParameter]
		[RequiredValidationRule(ErrorMessage = "MDT SQL Server Name is required.",
			DependsOnBoolProperty = nameof(EnableMdtIntegration))]
		public string MdtSqlServer
		{
			get { return _mdtSqlServer; }
			set
			{
				SetProperty(ref _mdtSqlServer, value);
				ValidateModelProperty(MdtDatabaseName, nameof(MdtDatabaseName));
			}
		}

		/// <summary>
		/// The database rule receives the names of the four connection properties and reads their
		/// current values through those names. It is tied to EnableMdtIntegration through
		/// DependsOnBoolProperty, like the required rule.
		/// </summary>
		[PsParameter]
		[RequiredValidationRule(ErrorMessage = "MDT Database Name is required.",
			DependsOnBoolProperty = nameof(EnableMdtIntegration))]
		[MdtDatabaseValidation(
			DatabaseNamePropertyName = nameof(MdtDatabaseName),
			SqlServerPropertyName = nameof(MdtSqlServer),
			UseWindowsAuthPropertyName = nameof(MdtDbUseWinAuth),
			UserNamePropertyName = nameof(MdtSqlLogin),
			PasswordPropertyName = nameof(MdtSqlPassword),
			DependsOnBoolProperty = nameof(EnableMdtIntegration)
		)]
		public string MdtDatabaseName
		{
			get { return _mdtDatabaseName; }
			set { SetProperty(ref _mdtDatabaseName, value); }
		}


		[PsParameter]
		public string MdtSqlLogin
		{
			get { return _mdtSqlLogin; }
			set
			{
				SetProperty(ref _mdtSqlLogin, value);
				ValidateModelProperty(MdtDatabaseName, nameof(MdtDatabaseName));
			}
		}

		/// <summary>
		/// JsonIgnore without PsParameter: the plain password is neither saved nor marked for the
		/// script; MdtSqlPasswordHash carries it in both.
		/// </summary>
		[JsonIgnore]
		public string MdtSqlPassword
		{
			get { return _mdtSqlPassword; }
			set
			{
				SetProperty(ref _mdtSqlPassword, value);
				ValidateModelProperty(MdtDatabaseName, nameof(MdtDatabaseName));
			}
		}

		/// <summary>
		/// Unlike the Hashed* properties, an empty password reads as string.Empty rather than null,
		/// and the setter does not skip empty input. Null or empty is assigned straight to
		/// MdtSqlPassword, clearing it, while anything else is first decrypted with CustomerKey.
		/// For example, loading "" sets the password to "", whereas a null given to
		/// HashedAppPoolPassword changes nothing.
		/// </summary>
		[PsParameter]
		public string MdtSqlPasswordHash
		{
			get { return string.IsNullOrEmpty(MdtSqlPassword) ? string.Empty : DPAPICrypt.Encrypt(MdtSqlPassword, CustomerKey); }
			set { MdtSqlPassword = string.IsNullOrEmpty(value)  ? value : DPAPICrypt.Decrypt(value, CustomerKey); }
		}

		[PsParameter]
		public bool CmpDbUseWinAuth
		{
			get { return _cmpDbUseWinAuth; }
			set { SetProperty(ref _cmpDbUseWinAuth, value); }
		}

		[PsParameter]
		public string CmpSqlLogin
		{
			get { return _cmpSqlLogin; }
			set { SetProperty(ref _cmpSqlLogin, value); }
		}

		[JsonIgnore]
		public string CmpSqlPassword
		{
			get { return _cmpSqlPassword; }
			set { SetProperty(ref _cmpSqlPassword, value); }
		}

		/// <summary>
		/// Same empty-as-string.Empty and clear-on-empty contract as MdtSqlPasswordHash, applied to
		/// the portal database password.
		/// </summary>
		[PsParameter]
		public string CmpSqlPasswordHash
		{
			get { return string.IsNullOrEmpty(CmpSqlPassword) ? string.Empty : DPAPICrypt.Encrypt(CmpSqlPassword, CustomerKey); }
			set { CmpSqlPassword = string.IsNullOrEmpty(value) ? value : DPAPICrypt.Decrypt(value, CustomerKey); }
		}

		/// <summary>
		/// ConfigMgrDatabaseRule reads the server, auth mode, login and password through their
		/// names; each of those setters, and ConfigMgrSiteServer's, re-validates
		/// ConfigMgrDatabaseName so the check sees the new values.
		/// </summary>
		[PsParameter]
		public bool ConfigMgrDbUseWinAuth
		{
			get { return _configMgrDbUseWinAuth; }
			set
			{
				SetProperty(ref _configMgrDbUseWinAuth, value);
				ValidateModelProperty(ConfigMgrDatabaseName, nameof(ConfigMgrDatabaseName));
			}
		}

		[PsParameter]
		public string ConfigMgrSqlLogin
		{
			get { return _configMgrSqlLogin; }
			set
			{
				SetProperty(ref _configMgrSqlLogin, value);
				ValidateModelProperty(ConfigMgrDatabaseName, nameof(ConfigMgrDatabaseName));
			}
		}

		[JsonIgnore]
		public string ConfigMgrSqlPassword
		{
			get { return _configMgrSqlPassword; }
			set
			{
				SetProperty(ref _configMgrSqlPassword, value);
				ValidateModelProperty(ConfigMgrDatabaseName, nameof(ConfigMgrDatabaseName));
			}
		}

		/// <summary>
		/// Same contract as MdtSqlPasswordHash, applied to the Configuration Manager SQL password.
		/// </summary>
		[PsParameter]
		public string ConfigMgrSqlPasswordHash
		{
			get { return string.IsNullOrEmpty(ConfigMgrSqlPassword) ? string.Empty : DPAPICrypt.Encrypt(ConfigMgrSqlPassword, CustomerKey); }
			set { ConfigMgrSqlPassword = string.IsNullOrEmpty(value) ? value : DPAPICrypt.Decrypt(value, CustomerKey); }
		}

		[PsParameter]
		public bool EnableMdtIntegration
		{
			get { return _enableMdtIntegration; }
			set { SetProperty(ref _enableMdtIntegration, value); }
		}

		[PsParameter]
		public bool InstallWebsite
		{
			get { return _installWebsite; }
			set { SetProperty(ref _installWebsite, value); }
		}

		/// <summary>
		/// Required with no condition. Its setter re-validates ConfigMgrDatabaseName, whose rule
		/// message concerns whether this site server is found in that database.
		/// </summary>
		[PsParameter]
		[RequiredValidationRule(ErrorMessage = "Configuration Manager Site Server Name is required.")]
		public string ConfigMgrSiteServer
		{
			get { return _configMgrSiteServer; }
			set
			{
				SetProperty(ref _configMgrSiteServer, value);
				ValidateModelProperty(ConfigMgrDatabaseName, nameof(ConfigMgrDatabaseName));
			}
		}

		/// <summary>
		/// Changing the server re-validates CmpDatabaseName, whose existence rule names this
		/// property as its SQL server. The CmpDbUseWinAuth, CmpSqlLogin and CmpSqlPassword setters
		/// only store their values.
		/// </summary>
		[PsParameter(true)]
		[SqlServerVersionRule(MinVersion = "11.0.0.0",
			ErrorMessage = "Could not detect SQL 2012 or greater installed on the specified SQL Server.",
			Severity = ValidationErrorModel.ErrorSeverity.Warning
		)]
		[RequiredValidationRule(ErrorMessage = "CMP SQL Server Name is required.")]
		public string CmpSqlServer
		{
			get { return _cmpSqlServer; }
			set
			{
				SetProperty(ref _cmpSqlServer, value);
				ValidateModelProperty(CmpDatabaseName, nameof(CmpDatabaseName));
			}
		}

		[PsParameter(true)]
		[ExistingDirectoryRule(ErrorMessage = "The website root path does not exist, and will be created.",
			Severity = ValidationErrorModel.ErrorSeverity.Warning)]
		[RequiredValidationRule(ErrorMessage = "Website root directory path is required.",
			Severity = ValidationErrorModel.ErrorSeverity.Error)]
		[DependsOn(nameof(InstallWebsite))]
		public string SiteRootPath
		{
			get { return _siteRootPath; }
			set
			{
				// Guarantees a trailing backslash, so "C:\Sites" is stored as "C:\Sites\". Null and
				// empty are stored as they are and left for the required rule to report.
				if (!string.IsNullOrEmpty(value) && !value.EndsWith(@"\")) {
					 value = value + @"\";
				}
				SetProperty(ref _siteRootPath, value);
			}
		}

		/// <summary>
		/// An empty name raises only a warning. The "ControlCenter" default exists only on a new
		/// instance, because clearing the value stores the empty string through SetProperty.
		/// </summary>
		[PsParameter(true)]
		[RequiredValidationRule(
			ErrorMessage = "If you do not provide a valid name, the default name will be used.",
			Severity = ValidationErrorModel.ErrorSeverity.Warning)]
		[DependsOn(nameof(InstallWebsite))]
		public string SiteName
		{
			get { return _siteName; }
			set { SetProperty(ref _siteName, value); }
		}

		/// <summary>
		/// Checked for port and hostname clashes with existing websites, both at Error severity,
		/// and DependsOn links it to SiteName and Hostname, which feed the same checks.
		/// </summary>
		[PsParameter(true)]
		[RequiredValidationRule(ErrorMessage = "Port 80 will be used unless another port number is specified.",
			Severity = ValidationErrorModel.ErrorSeverity.Warning)]
		[WebsitePortConflictRule(
			ErrorMessage = "The site '{0}' is already using port {1}.",
			Severity = ValidationErrorModel.ErrorSeverity.Error)]
		[WebsiteHostNameConflictRule(
			ErrorMessage = "The site '{0}' is already using hostname {1}.",
			Severity = ValidationErrorModel.ErrorSeverity.Error)]
		[IsNumericRule(ErrorMessage = "Port must be an integer value.")]
		[DependsOn(nameof(SiteName))]
		[DependsOn(nameof(Hostname))]
		public int? SitePort
		{
			get { return _sitePort; }
			set { SetProperty(ref _sitePort, value); }
		}

		/// <summary>
		/// Looked up afresh through WebsiteAdminHelpers on every read from the current name,
		/// hostname and port, the same three properties its DependsOn attributes list.
		/// </summary>
		[PsParameter(true)]
		[DependsOn(nameof(SitePort))]
		[DependsOn(nameof(SiteName))]
		[DependsOn(nameof(Hostname))]
		public string ConflictingWebsiteToStop => WebsiteAdminHelpers.GetConflictingSiteName(this.SiteName, this.Hostname, this.SitePort);

		/// <summary>
		/// True when the lookup returns any non-empty site name; null or empty means no conflicting
		/// site.
		/// </summary>
		[DependsOn(nameof(ConflictingWebsiteToStop))]
		public bool HasConflictingWebsite => !string.IsNullOrEmpty(ConflictingWebsiteToStop);

		/// <summary>
		/// Shares SitePort's port and hostname conflict rules. The DNS rule only warns, so a name
		/// with a domain suffix is still accepted.
		/// </summary>
		[PsParameter(true)]
		[WebsitePortConflictRule(
			ErrorMessage = "The site '{0}' is already using port {1}.",
			Severity = ValidationErrorModel.ErrorSeverity.Error)]
		[WebsiteHostNameConflictRule(
			ErrorMessage = "The site '{0}' is already using hostname {1}.",
			Severity = ValidationErrorModel.ErrorSeverity.Error)]
		[DnsHostNameValidationRule(
			ErrorMessage = "Domain name is automatically appended by DNS and should not be supplied here.",
			Severity = ValidationErrorModel.ErrorSeverity.Warning)]
		[DependsOn(nameof(SiteName))]
		[DependsOn(nameof(SitePort))]
		public string Hostname
		{
			get { return _hostname; }
			set { SetProperty(ref _hostname, value); }
		}

		[PsParameter]
		[DependsOn(nameof(Hostname))]
		public bool AddHostNameToDns
		{
			get { return _addHostNameToDns; }
			set { SetProperty(ref _addHostNameToDns, value); }
		}

		/// <summary>
		/// Reads the field, not the property. Any non-empty string counts, including whitespace
		/// only, because IsNullOrEmpty does not trim.
		/// </summary>
		[JsonIgnore]
		[DependsOn(nameof(Hostname))]
		public bool HasHostName => !string.IsNullOrEmpty(_hostname);

		/// <summary>
		/// An empty name raises only a warning. The existence check receives the names of the four
		/// CmpSql connection properties and reads their current values through them.
		/// </summary>
		[PsParameter(true)]
		[PortalDatabaseExists(
			DatabaseNamePropertyName = nameof(CmpDatabaseName),
			SqlServerPropertyName = nameof(CmpSqlServer),
			UseWindowsAuthPropertyName = nameof(CmpDbUseWinAuth),
			UserNamePropertyName = nameof(CmpSqlLogin),
			PasswordPropertyName = nameof(CmpSqlPassword)
		)]
		[RequiredValidationRule(
			ErrorMessage = "If you do not provide a name, the default name will be used.",
			Severity = ValidationErrorModel.ErrorSeverity.Warning)]
		public string CmpDatabaseName
		{
			get { return _cmpDatabaseName; }
			set { SetProperty(ref _cmpDatabaseName, value); }
		}

		/// <summary>
		/// The required rule has no DependsOnBoolProperty; its link to InstallWebsite is the
		/// DependsOn attribute and ValidateAppPoolPassword, which returns that flag.
		/// </summary>
		[PsParameter]
		[JsonIgnore]
		[RequiredValidationRule(ErrorMessage = "The application pool user must have a password.")]
		[DependsOn(nameof(InstallWebsite))]
		public string AppPoolPassword
		{
			get { return _appPoolPassword; }
			set { SetProperty(ref _appPoolPassword, value); }
		}

		/// <summary>
		/// Same contract as HashedPlatformServicePassword: an empty password reads as null, and a
		/// null value leaves AppPoolPassword unchanged. This differs from the *Hash properties,
		/// which clear on empty.
		/// </summary>
		public string HashedAppPoolPassword
		{
			get
			{
				return !string.IsNullOrEmpty(_appPoolPassword)
					? DPAPICrypt.Encrypt(_appPoolPassword, CustomerKey)
					: null;
			}
			set
			{
				if (value != null)
					AppPoolPassword = DPAPICrypt.Decrypt(value, CustomerKey);
			}
		}

		[PsParameter]
		[JsonIgnore]
		[DependsOn(nameof(InstallServices))]
		public string ServicePassword
		{
			get { return _servicePassword; }
			set { SetProperty(ref _servicePassword, value); }
		}

		/// <summary>
		/// Same null-in, null-out contract as HashedAppPoolPassword, for the service account
		/// password.
		/// </summary>
		public string HashedServicePassword
		{
			get
			{
				return !string.IsNullOrEmpty(_servicePassword)
					? DPAPICrypt.Encrypt(_servicePassword, CustomerKey)
					: null;
			}
			set
			{
				if (value != null)
					ServicePassword = DPAPICrypt.Decrypt(value, CustomerKey);
			}
		}

		/// <summary>
		/// Required only while UseLocalSystemAsServiceAccount is false; ValidateServiceUser returns
		/// InstallServices, the same flag named in DependsOn.
		/// </summary>
		[PsParameter]
		[AdUserExistsRule(
			ErrorMessage = "Service account {0} was not found in Active Directory.",
			Severity = ValidationErrorModel.ErrorSeverity.Warning)]
		[AdDomainUserFormatRule(ErrorMessage = "The username must be formatted DOMAIN\\USERNAME")]
		[RequiredValidationRule(
			ErrorMessage = "You must provide a user for the service.",
			DependsOnBoolProperty = nameof(UseLocalSystemAsServiceAccount),
			InverseDependentBoolValue = true)]
		[DependsOn(nameof(InstallServices))]
		public string ServiceUser
		{
			get { return _serviceUser; }
			set { SetProperty(ref _serviceUser, value); }
		}

		/// <summary>
		/// Builds a new model on every read, pairing ServiceUser with ServicePassword so the lock,
		/// password-set and logon rules see both. DependsOn lists both inputs, and all three rules
		/// apply only while UseLocalSystemAsServiceAccount is false.
		/// </summary>
		[JsonIgnore]
		[DependsOn(nameof(ServiceUser))]
		[DependsOn(nameof(ServicePassword))]
		[UserAccountLockedRule(
			ErrorMessage = "The user account is locked.",
			Severity = ValidationErrorModel.ErrorSeverity.Warning,
			DependsOnBoolProperty = nameof(UseLocalSystemAsServiceAccount), InverseDependentBoolValue = true)]
		[PasswordNotSetValidationRule(
			ErrorMessage = "Password is not specified",
			Severity = ValidationErrorModel.ErrorSeverity.Warning,
			DependsOnBoolProperty = nameof(UseLocalSystemAsServiceAccount), InverseDependentBoolValue = true)]
		[UsernamePasswordRule(
			ErrorMessage = "The password appears to be incorrect.",
			Severity = ValidationErrorModel.ErrorSeverity.Warning,
			DependsOnBoolProperty = nameof(UseLocalSystemAsServiceAccount), InverseDependentBoolValue = true)]
		public UsernamePasswordModel ServiceUserValidationModel
			=> new UsernamePasswordModel {UserName = ServiceUser, Password = ServicePassword};

		/// <summary>
		/// The lock and logon rules apply only while UseAppPoolAsPlatformServiceAccount is false,
		/// the same flag that governs PlatformServiceUser's required rule; that flag's setter
		/// re-validates this model.
		/// </summary>
		[JsonIgnore]
		[DependsOn(nameof(PlatformServiceUser))]
		[DependsOn(nameof(PlatformServicePassword))]
		[UserAccountLockedRule(
			ErrorMessage = "The user account is locked.",
			Severity = ValidationErrorModel.ErrorSeverity.Warning,
			DependsOnBoolProperty = nameof(UseAppPoolAsPlatformServiceAccount), InverseDependentBoolValue = true)]
		[PasswordNotSetValidationRule(
			ErrorMessage = "Password is not specified",
			Severity = ValidationErrorModel.ErrorSeverity.Warning,
			DependsOnBoolProperty = nameof(UseLocalSystemAsServiceAccount), InverseDependentBoolValue = true)]
		[UsernamePasswordRule(
			ErrorMessage = "The password appears to be incorrect.",
			Severity = ValidationErrorModel.ErrorSeverity.Warning,
			DependsOnBoolProperty = nameof(UseAppPoolAsPlatformServiceAccount), InverseDependentBoolValue = true)]
		public UsernamePasswordModel PlatformServiceUserValidationModel
			=> new UsernamePasswordModel { UserName = PlatformServiceUser, Password = PlatformServicePassword };

		/// <summary>
		/// The lock and logon rules apply only while UseWinAuthForRemoteManage is false; that
		/// flag's setter re-validates both RemoteManageServiceUser and this model.
		/// </summary>
		[JsonIgnore]
		[DependsOn(nameof(RemoteManageServiceUser))]
		[DependsOn(nameof(RemoteManageServicePassword))]
		[UserAccountLockedRule(
			ErrorMessage = "The user account is locked.",
			Severity = ValidationErrorModel.ErrorSeverity.Warning,
			DependsOnBoolProperty = nameof(UseWinAuthForRemoteManage), InverseDependentBoolValue = true)]
		[PasswordNotSetValidationRule(
			ErrorMessage = "Password is not specified",
			Severity = ValidationErrorModel.ErrorSeverity.Warning,
			DependsOnBoolProperty = nameof(UseLocalSystemAsServiceAccount), InverseDependentBoolValue = true)]
		[UsernamePasswordRule(
			ErrorMessage = "The password appears to be incorrect.",
			Severity = ValidationErrorModel.ErrorSeverity.Warning,
			DependsOnBoolProperty = nameof(UseWinAuthForRemoteManage), InverseDependentBoolValue = true)]
		public UsernamePasswordModel RemoteManageServiceUserValidationModel
			=> new UsernamePasswordModel { UserName = RemoteManageServiceUser, Password = RemoteManageServicePassword };

		[PsParameter]
		public string Ldap
		{
			get
			{
				if (string.IsNullOrEmpty(_ldap))
				{
					try
					{
						using DirectoryEntry domainRoot = new DirectoryEntry("LDAP://RootDSE");
						// Any exception is swallowed by the empty catch, so _ldap stays empty, the
						// getter returns it, and the directory query runs again on the next read.
						_ldap = $"LDAP://{domainRoot.Properties["defaultNamingContext"].Value}";
					}
					catch
					{

					}
					
				}

				return _ldap;
			}
			set { SetProperty(ref _ldap, value); }
		}


		/// <summary>
		/// The lock and logon rules apply only while UsePlatformServiceAccountForAdSync is false;
		/// that flag's setter re-validates AdSyncUser and this model.
		/// </summary>
		[JsonIgnore]
		[DependsOn(nameof(AdSyncUser))]
		[DependsOn(nameof(AdSyncPassword))]
		[UserAccountLockedRule(
			ErrorMessage = "The user account is locked.",
			Severity = ValidationErrorModel.ErrorSeverity.Warning,
			DependsOnBoolProperty = nameof(UsePlatformServiceAccountForAdSync), InverseDependentBoolValue = true)]
		[PasswordNotSetValidationRule(
			ErrorMessage = "Password is not specified",
			Severity = ValidationErrorModel.ErrorSeverity.Warning,
			DependsOnBoolProperty = nameof(UseLocalSystemAsServiceAccount), InverseDependentBoolValue = true)]
		[UsernamePasswordRule(
			ErrorMessage = "The password appears to be incorrect.",
			Severity = ValidationErrorModel.ErrorSeverity.Warning,
			DependsOnBoolProperty = nameof(UsePlatformServiceAccountForAdSync), InverseDependentBoolValue = true)]
		public UsernamePasswordModel AdSyncUserValidationModel
			=> new UsernamePasswordModel { UserName = AdSyncUser, Password = AdSyncPassword };

		[JsonIgnore]
		public bool SearchingForServiceUser
		{
			get { return _searchingForServiceUser; }
			set { SetProperty(ref _searchingForServiceUser, value); }
		}

		/// <summary>
		/// The required rule has no condition of its own; InstallWebsite enters only through
		/// DependsOn and ValidateAppPoolUser.
		/// </summary>
		[PsParameter]
		[AdUserExistsRule(
			ErrorMessage = "App Pool User {0} was not found.",
			Severity = ValidationErrorModel.ErrorSeverity.Warning)]
		[AdDomainUserFormatRule(ErrorMessage = "The username must be formatted DOMAIN\\USERNAME")]
		[RequiredValidationRule(ErrorMessage = "You must provide a user for the website services.")]
		[DependsOn(nameof(InstallWebsite))]
		public string AppPoolUser
		{
			get { return _appPoolUser; }
			set { SetProperty(ref _appPoolUser, value); }
		}

		/// <summary>
		/// The lock and logon checks on the app pool account are not conditioned on any flag. They
		/// apply whenever the website is installed (ValidateAppPoolValidationModel).
		/// </summary>
		[JsonIgnore]
		[DependsOn(nameof(AppPoolPassword))]
		[DependsOn(nameof(AppPoolUser))]
		[UserAccountLockedRule(
			ErrorMessage = "The user account is locked.",
			Severity = ValidationErrorModel.ErrorSeverity.Warning)]
		[PasswordNotSetValidationRule(
			ErrorMessage = "Password is not specified",
			Severity = ValidationErrorModel.ErrorSeverity.Warning,
			DependsOnBoolProperty = nameof(UseLocalSystemAsServiceAccount), InverseDependentBoolValue = true)]
		[UsernamePasswordRule(
			ErrorMessage = "The password appears to be incorrect.",
			Severity = ValidationErrorModel.ErrorSeverity.Warning)]
		public UsernamePasswordModel AppPoolValidationModel
			=> new UsernamePasswordModel {UserName = AppPoolUser, Password = AppPoolPassword};

		[JsonIgnore]
		public bool SearchingForAppPoolUser
		{
			get { return _searchingForAppPoolUser; }
			set { SetProperty(ref _searchingForAppPoolUser, value); }
		}

		[PsParameter]
		public bool InstallDatabase
		{
			get { return _installDatabase; }
			set { SetProperty(ref _installDatabase, value); }
		}

		[PsParameter]
		public bool InstallServices
		{
			get { return _installServices; }
			set { SetProperty(ref _installServices, value); }
		}

		/// <summary>
		/// The flag is stored first. Switching to basic (false) then forces all three install
		/// options and both integrations on; switching to advanced (true) returns early and leaves
		/// those five flags as chosen. This property has no PsParameter of its own.
		/// </summary>
		public bool AdvancedInstallationType
		{
			get { return _advancedInstallationType; }
			set
			{
				SetProperty(ref _advancedInstallationType, value);
				if (value)
					return;

				InstallWebsite = true;
				InstallDatabase = true;
				InstallServices = true;
				EnableMdtIntegration = true;
				EnableSsrsIntegration = true;
			}
		}

		/// <summary>
		/// MDT and SSRS integration do not count here. It is false only when website, database and
		/// services are all unchecked.
		/// </summary>
		[DependsOn(nameof(InstallWebsite))]
		[DependsOn(nameof(InstallDatabase))]
		[DependsOn(nameof(InstallServices))]
		public bool AreAnyValidOptionsSelected => InstallWebsite || InstallDatabase || InstallServices;


		/// <summary>
		/// Required at Error severity; the database rule gets the connection property names and its
		/// message says it verifies the site server against this database.
		/// </summary>
		[PsParameter(true)]
		[RequiredValidationRule(ErrorMessage = "Please provide the name of the Configuration Manager database.",
			Severity = ValidationErrorModel.ErrorSeverity.Error)]
		[ConfigMgrDatabaseRule(
			ErrorMessage = "Cannot validate Configuration Manager database.  The site server was not found in this database.",
			Severity = ValidationErrorModel.ErrorSeverity.Error,
			SqlServerPropertyName = nameof(ConfigMgrSqlServer),
			DatabaseNamePropertyName = nameof(ConfigMgrDatabaseName),
			UseWindowsAuthPropertyName = nameof(ConfigMgrDbUseWinAuth),
			UserNamePropertyName = nameof(ConfigMgrSqlLogin),
			PasswordPropertyName = nameof(ConfigMgrSqlPassword)
		)]
		public string ConfigMgrDatabaseName
		{
			get { return _configMgrDatabaseName; }
			set { SetProperty(ref _configMgrDatabaseName, value); }
		}

		/// <summary>
		/// JsonIgnore, so acceptance is never restored from saved settings even though it is marked
		/// for the script.
		/// </summary>
		[PsParameter]
		[JsonIgnore]
		public bool AcceptEula
		{
			get { return _acceptEula; }
			set { SetProperty(ref _acceptEula, value); }
		}

		/// <summary>
		/// Has neither PsParameter nor JsonIgnore: it is saved and loaded with the settings but not
		/// marked for the script.
		/// </summary>
		public int PreReqInstalledVersion
		{
			get { return _preReqInstalledVersion; }
			set { SetProperty(ref _preReqInstalledVersion, value); }
		}

		[PsParameter]
		[SqlServerVersionRule(MinVersion = "11.0.0.0",
			ErrorMessage = "Could not detect SQL 2012 or greater installed on the specified SQL Server.",
			Severity = ValidationErrorModel.ErrorSeverity.Warning
		)]
		[RequiredValidationRule(ErrorMessage = "Configuration Manager SQL Server Name is required.")]
		public string ConfigMgrSqlServer
		{
			get { return _configMgrSqlServer; }
			set
			{
				SetProperty(ref _configMgrSqlServer, value);
				ValidateModelProperty(ConfigMgrDatabaseName, nameof(ConfigMgrDatabaseName));
			}
		}

		/// <summary>
		/// Both rules apply only while EnableSsrsIntegration is true. Changing the server
		/// re-validates SsrsDatabaseName, as the SSRS auth mode, login and password setters also
		/// do.
		/// </summary>
		[PsParameter]
		[SqlServerVersionRule(MinVersion = "11.0.0.0",
			ErrorMessage = "Could not detect SQL 2012 or greater installed on the specified SQL Server.",
			Severity = ValidationErrorModel.ErrorSeverity.Warning, DependsOnBoolProperty = nameof(EnableSsrsIntegration)
		)]
		[RequiredValidationRule(ErrorMessage = "SSRS Server Name is required.",
			Severity = ValidationErrorModel.ErrorSeverity.Error,
			DependsOnBoolProperty = nameof(EnableSsrsIntegration))]
		public string SsrsServerName
		{
			get { return _ssrsServerName; }
			set
			{
				SetProperty(ref _ssrsServerName, value);
				ValidateModelProperty(SsrsDatabaseName, nameof(SsrsDatabaseName));
			}
		}

		[PsParameter]
		public bool SsrsDbUseWinAuth
		{
			get { return _ssrsDbUseWinAuth; }
			set
			{
				SetProperty(ref _ssrsDbUseWinAuth, value);
				ValidateModelProperty(SsrsDatabaseName, nameof(SsrsDatabaseName));
			}
		}

		public bool SsrsDbNotUseWinAuth
		{
			get { return _ssrsDbNotUseWinAuth; }
			set { SetProperty(ref _ssrsDbNotUseWinAuth, value); }
		}

		[PsParameter]
		public string SsrsSqlLogin
		{
			get { return _ssrsSqlLogin; }
			set
			{
				SetProperty(ref _ssrsSqlLogin, value);
				ValidateModelProperty(SsrsDatabaseName, nameof(SsrsDatabaseName));
			}
		}

		/// <summary>
		/// The SSRS rule reads its connection values through the named properties and applies only
		/// while EnableSsrsIntegration is true; there is no required rule on the name.
		/// </summary>
		[PsParameter]
		[SsrsRule(
			ErrorMessage = "Cannot validate the SSRS database.  The database must belong to the listed Site Server.",
			Severity = ValidationErrorModel.ErrorSeverity.Error,
			SqlServerPropertyName = nameof(SsrsServerName),
			DatabaseNamePropertyName = nameof(SsrsDatabaseName),
			UseWindowsAuthPropertyName = nameof(SsrsDbUseWinAuth),
			UserNamePropertyName = nameof(SsrsSqlLogin),
			PasswordPropertyName = nameof(SsrsSqlPassword),DependsOnBoolProperty = nameof(EnableSsrsIntegration)
		)]
		public string SsrsDatabaseName
		{
			get { return _ssrsDatabaseName; }
			set { SetProperty(ref _ssrsDatabaseName, value); }
		}

		[JsonIgnore]
		public string SsrsSqlPassword
		{
			get { return _ssrsSqlPassword; }
			set
			{
				SetProperty(ref _ssrsSqlPassword, value);
				ValidateModelProperty(SsrsDatabaseName, nameof(SsrsDatabaseName));
			}
		}

		/// <summary>
		/// Same contract as MdtSqlPasswordHash, applied to the SSRS SQL password.
		/// </summary>
		[PsParameter]
		public string SsrsSqlPasswordHash
		{
			get { return string.IsNullOrEmpty(SsrsSqlPassword) ? string.Empty : DPAPICrypt.Encrypt(SsrsSqlPassword, CustomerKey); }
			set { SsrsSqlPassword = string.IsNullOrEmpty(value) ? value : DPAPICrypt.Decrypt(value, CustomerKey); }
		}

		/// <summary>
		/// Plain auto-property: it bypasses SetProperty, is never saved, and carries no
		/// PsParameter.
		/// </summary>
		[JsonIgnore]
		public string ConfigMgrSiteCode { get; set; }

		[JsonIgnore]
		public object SearchingForPlatformServiceUser
		{
			get { return _searchingForPlatformServiceUser; }
			set { SetProperty(ref _searchingForPlatformServiceUser, value); }
		}

		/// <summary>
		/// After storing the flag, re-validates PlatformServiceUser and its validation model, whose
		/// rules are conditioned on this flag being false.
		/// </summary>
		[PsParameter]
		public bool UseAppPoolAsPlatformServiceAccount
		{
			get { return _useAppPoolAsPlatformServiceAccount; }
			set
			{
				SetProperty(ref _useAppPoolAsPlatformServiceAccount, value);
				ValidateModelProperty(PlatformServiceUser, nameof(PlatformServiceUser));
				ValidateModelProperty(PlatformServiceUserValidationModel, nameof(PlatformServiceUserValidationModel));
			}
		}

		/// <summary>
		/// After storing the flag, re-validates RemoteManageServiceUser and its validation model,
		/// since both rules switch on this flag.
		/// </summary>
		[PsParameter]
		public bool UseWinAuthForRemoteManage
		{
			get { return _useWinAuthForRemoteManage; }
			set
			{
				SetProperty(ref _useWinAuthForRemoteManage, value);
				ValidateModelProperty(RemoteManageServiceUser, nameof(RemoteManageServiceUser));
				ValidateModelProperty(RemoteManageServiceUserValidationModel, nameof(RemoteManageServiceUserValidationModel));
			}
		}

		/// <summary>
		/// Required only while UseWinAuthForRemoteManage is false.
		/// </summary>
		[PsParameter]
		[AdUserExistsRule(
			ErrorMessage = "Service account user {0} was not found in Active Directory.",
			Severity = ValidationErrorModel.ErrorSeverity.Warning)]
		[AdDomainUserFormatRule(ErrorMessage = "The username must be formatted DOMAIN\\USERNAME")]
		[RequiredValidationRule(
			ErrorMessage = "You must provide a user for the service.",
			DependsOnBoolProperty = nameof(UseWinAuthForRemoteManage),
			InverseDependentBoolValue = true)]
		public string RemoteManageServiceUser
		{
			get { return _remoteManageServiceUser; }
			set { SetProperty(ref _remoteManageServiceUser, value); }
		}

		[PsParameter]
		[JsonIgnore]
		public string RemoteManageServicePassword
		{
			get { return _remoteManageServicePassword; }
			set { SetProperty(ref _remoteManageServicePassword, value); }
		}

		/// <summary>
		/// Same null-in, null-out contract as HashedAppPoolPassword, for the remote management
		/// password.
		/// </summary>
		public string HashedRemoteManageServicePassword
		{
			get
			{
				return !string.IsNullOrEmpty(_remoteManageServicePassword)
					? DPAPICrypt.Encrypt(_remoteManageServicePassword, CustomerKey)
					: null;
			}
			set
			{
				if (value != null)
					RemoteManageServicePassword = DPAPICrypt.Decrypt(value, CustomerKey);
			}
		}

		[JsonIgnore]
		public bool SearchingForAdSyncServiceUser
		{
			get { return _searchingForAdSyncServiceUser; }
			set { SetProperty(ref _searchingForAdSyncServiceUser, value); }
		}

		/// <summary>
		/// Required only while UsePlatformServiceAccountForAdSync is false.
		/// </summary>
		[PsParameter]
		[AdUserExistsRule(
			ErrorMessage = "AD Sync user {0} was not found in Active Directory.",
			Severity = ValidationErrorModel.ErrorSeverity.Warning)]
		[AdDomainUserFormatRule(ErrorMessage = "The username must be formatted DOMAIN\\USERNAME")]
		[RequiredValidationRule(
			ErrorMessage = "You must provide a user for the user.",
			DependsOnBoolProperty = nameof(UsePlatformServiceAccountForAdSync),
			InverseDependentBoolValue = true)]
		public string AdSyncUser
		{
			get { return _adSyncUser; }
			set { SetProperty(ref _adSyncUser, value); }
		}

		[PsParameter]
		[JsonIgnore]
		public string AdSyncPassword
		{
			get { return _adSyncPassword; }
			set { SetProperty(ref _adSyncPassword, value); }
		}

		/// <summary>
		/// Same null-in, null-out contract as HashedAppPoolPassword, for the AD sync password.
		/// </summary>
		public string HashedAdSyncPassword
		{
			get
			{
				return !string.IsNullOrEmpty(_adSyncPassword)
					? DPAPICrypt.Encrypt(_adSyncPassword, CustomerKey)
					: null;
			}
			set
			{
				if (value != null)
					AdSyncPassword = DPAPICrypt.Decrypt(value, CustomerKey);
			}
		}

		[JsonIgnore]
		public bool SearchingForRemoteManageServiceUser
		{
			get { return _searchingForRemoteManageServiceUser; }
			set { SetProperty(ref _searchingForRemoteManageServiceUser, value); }
		}

		/// <summary>
		/// Required only while UsePlatformServiceAccountForConfigMgr is false.
		/// </summary>
		[PsParameter]
		[AdUserExistsRule(
			ErrorMessage = "Service account user {0} was not found in Active Directory.",
			Severity = ValidationErrorModel.ErrorSeverity.Warning)]
		[AdDomainUserFormatRule(ErrorMessage = "The username must be formatted DOMAIN\\USERNAME")]
		[RequiredValidationRule(
			ErrorMessage = "You must provide a user for the service.",
			DependsOnBoolProperty = nameof(UsePlatformServiceAccountForConfigMgr),
			InverseDependentBoolValue = true)]
		public string PlatformConfigMgrServiceUser
		{
			get { return _platformConfigMgrServiceUser; }
			set { SetProperty(ref _platformConfigMgrServiceUser, value); }
		}

		[JsonIgnore]
		public bool SearchingForPlatformConfigMgrServiceUser
		{
			get { return _searchingForPlatformConfigMgrServiceUser; }
			set { SetProperty(ref _searchingForPlatformConfigMgrServiceUser, value); }
		}

		[PsParameter]
		[JsonIgnore]
		public string PlatformConfigMgrServicePassword
		{
			get { return _platformConfigMgrServicePassword; }
			set { SetProperty(ref _platformConfigMgrServicePassword, value); }
		}

		/// <summary>
		/// Same null-in, null-out contract as HashedAppPoolPassword, for the platform Configuration
		/// Manager password.
		/// </summary>
		public string HashedPlatformConfigMgrServicePassword
		{
			get
			{
				return !string.IsNullOrEmpty(_platformConfigMgrServicePassword)
					? DPAPICrypt.Encrypt(_platformConfigMgrServicePassword, CustomerKey)
					: null;
			}
			set
			{
				if (value != null)
					PlatformConfigMgrServicePassword = DPAPICrypt.Decrypt(value, CustomerKey);
			}
		}

		/// <summary>
		/// The lock and logon rules apply only while UsePlatformServiceAccountForConfigMgr is
		/// false; that flag's setter re-validates both the user and this model.
		/// </summary>
		[JsonIgnore]
		[DependsOn(nameof(PlatformConfigMgrServiceUser))]
		[DependsOn(nameof(PlatformConfigMgrServicePassword))]
		[UserAccountLockedRule(
			ErrorMessage = "The user account is locked.",
			Severity = ValidationErrorModel.ErrorSeverity.Warning,
			DependsOnBoolProperty = nameof(UsePlatformServiceAccountForConfigMgr), InverseDependentBoolValue = true)]
		[PasswordNotSetValidationRule(
			ErrorMessage = "Password is not specified",
			Severity = ValidationErrorModel.ErrorSeverity.Warning,
			DependsOnBoolProperty = nameof(UseLocalSystemAsServiceAccount), InverseDependentBoolValue = true)]
		[UsernamePasswordRule(
			ErrorMessage = "The password appears to be incorrect.",
			Severity = ValidationErrorModel.ErrorSeverity.Warning,
			DependsOnBoolProperty = nameof(UsePlatformServiceAccountForConfigMgr), InverseDependentBoolValue = true)]
		public UsernamePasswordModel PlatformConfigMgrServiceUserValidationModel
			=> new UsernamePasswordModel { UserName = PlatformConfigMgrServiceUser, Password = PlatformConfigMgrServicePassword };

		/// <summary>
		/// Carries no PsParameter. After storing the flag, re-validates
		/// PlatformConfigMgrServiceUser and its model, whose required and account rules depend on
		/// this flag being false.
		/// </summary>
		public bool UsePlatformServiceAccountForConfigMgr
		{
			get { return _usePlatformServiceAccountForConfigMgr; }
			set
			{
				SetProperty(ref _usePlatformServiceAccountForConfigMgr, value);
				ValidateModelProperty(PlatformConfigMgrServiceUser, nameof(PlatformConfigMgrServiceUser));
				ValidateModelProperty(PlatformConfigMgrServiceUserValidationModel, nameof(PlatformConfigMgrServiceUserValidationModel));
			}
		}

		/// <summary>
		/// Carries no PsParameter. After storing the flag, re-validates AdSyncUser and
		/// AdSyncUserValidationModel, whose rules depend on this flag being false.
		/// </summary>
		public bool UsePlatformServiceAccountForAdSync
		{
			get { return _usePlatformServiceAccountForAdSync; }
			set
			{
				SetProperty(ref _usePlatformServiceAccountForAdSync, value);
				ValidateModelProperty(AdSyncUser, nameof(AdSyncUser));
				ValidateModelProperty(AdSyncUserValidationModel, nameof(AdSyncUserValidationModel));
			}
		}

		/// <summary>
		/// An empty name raises only a warning, whose message says the platform then will not
		/// listen on the SSL port; the backing field is declared after this property.
		/// </summary>
		[PsParameter]
		[RequiredValidationRule(ErrorMessage = "If an SSL Certificate is not specified, the platform will not listen on the SSL port.",
			Severity = ValidationErrorModel.ErrorSeverity.Warning)]
		public string SSLCertificateName
		{
			get { return _SSLCertificateName; }
			set { SetProperty(ref _SSLCertificateName, value); }
		}

		/// <summary>
		/// Nullable with a default of 443 taken from _httpsListenerPort; DependsOn lists
		/// InstallWebsite and SiteName.
		/// </summary>
		[PsParameter]
		[RequiredValidationRule(ErrorMessage = "Port 443 will be used unless another port number is specified.",
			Severity = ValidationErrorModel.ErrorSeverity.Warning)]
		[IsNumericRule(ErrorMessage = "Port must be an integer value.")]
		[DependsOn(nameof(InstallWebsite))]

		[DependsOn(nameof(SiteName))]
		public int? HttpsListenerPort
		{
			get { return _httpsListenerPort; }
			set { SetProperty(ref _httpsListenerPort, value); }
		}
		private string _SSLCertificateName;
		private int? _httpsListenerPort = 443;

		/// <summary>
		/// Passes this instance to PsParameterAttribute.ResolveArgumentList and copies the result
		/// into a new list, so each call reflects the values at that moment. Any getters it reads
		/// run then; for the hash properties, that means a fresh encryption with the current
		/// CustomerKey.
		/// </summary>
		public IList<KeyValuePair<string, object>> ResolvePowershellArgumentList()
		{
			return PsParameterAttribute.ResolveArgumentList(this).ToList();
		}


		/// <summary>
		/// Returns InstallWebsite, so it is true only when the website is being installed. Its name
		/// pairs it with AppPoolPassword, and each Validate* method below follows the same
		/// name-to-flag pattern.
		/// </summary>
		public bool ValidateAppPoolPassword()
		{
			return InstallWebsite;
		}

		/// <summary>
		/// Returns InstallWebsite, the same flag named in AppPoolUser's DependsOn.
		/// </summary>
		public bool ValidateAppPoolUser()
		{
			return InstallWebsite;
		}

		/// <summary>
		/// Returns InstallWebsite, which the comment on AppPoolValidationModel cites as the
		/// condition for its account checks.
		/// </summary>
		public bool ValidateAppPoolValidationModel()
		{
			return InstallWebsite;
		}

		/// <summary>
		/// Returns InstallServices rather than InstallWebsite, matching the DependsOn on
		/// ServiceUser.
		/// </summary>
		public bool ValidateServiceUser()
		{
			return InstallServices;
		}

		/// <summary>
		/// Returns InstallWebsite, matching SiteName's DependsOn.
		/// </summary>
		public bool ValidateSiteName()
		{
			return InstallWebsite;
		}

		/// <summary>
		/// Returns InstallWebsite; SitePort's conflict rules are Error severity, and this flag is
		/// what ties them to the website.
		/// </summary>
		public bool ValidateSitePort()
		{
			return InstallWebsite;
		}

		/// <summary>
		/// Returns InstallWebsite, matching SiteRootPath's DependsOn on that flag.
		/// </summary>
		public bool ValidateSiteRootPath()
		{
			return InstallWebsite;
		}
	}
}
