/*
 * Drives a multi-step WPF setup wizard for a web portal. It holds the setup parameters, decides
 * which screen is shown, saves and reloads those parameters as JSON in the user's roaming
 * application data folder, and runs PowerShell scripts for the prerequisites, the portal and an
 * offline package. Navigation works by setting ViewStateName, which picks one CompositeVisualState
 * from a fixed table; GotoNextStep and GotoPreviousStep skip screens according to the install
 * options and save the parameters on every move. Script runs are created by
 * GetPowerShellServiceInstance, whose event handlers feed progress, messages and warnings back
 * into bound properties and a timestamped log file, with known passwords masked. An optional
 * import path reads an existing Configuration.xml and copies its database and licence settings
 * into the parameters.
 */
using ConfigMgrPortalInstaller.Attributes;
using ConfigMgrPortalInstaller.Localizations;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using ConfigMgrPortalInstaller.Utilities;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Windows;
using System.Reflection;
using System.Diagnostics;
using System.Management;
using System.Security.Cryptography.X509Certificates;
using System.Collections.ObjectModel;
using System.Threading;
using System.Net;
using ConfigMgrPortalInstaller.Validation;

namespace ConfigMgrPortalInstaller.ViewModels
{
    /// <summary>
    /// Every piece of wizard state is a bindable property raised through SetProperty, so the views
    /// update by binding rather than by being called.
    /// </summary>
    public class MainWindowViewModel : BindableBase
    {
        /// <summary>
        /// Roaming application data folder; both the log and the saved parameters live in its
        /// AppName subfolder. It is declared before LogFileName because static initializers run in
        /// textual order and LogFileName reads it.
        /// </summary>
        private static readonly string AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        /// <summary>
        /// Computed once, when the type is first used, so all instances in a process append to the
        /// same file. The name starts with the launch time in year-month-day-hour-minute-second
        /// form, so each run of the installer gets its own log.
        /// </summary>
        private static readonly string LogFileName = Path.Combine(AppDataPath, AppName, $"{DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss")}-setuplog.txt");

        /// <summary>
        /// Logging works this early because instance field initializers, including the log
        /// semaphore, run before this body. ScriptParams gets a fresh instance before
        /// LoadParameters so that the load's fallback branch has an object to change.
        /// LoadParameters is async void, so the constructor returns and shows the splash screen
        /// before any saved parameters are read.
        /// </summary>
        public MainWindowViewModel()
        {
            // ScriptParams is still null at this point, so ObscurePasswords throws internally and
            // its catch returns the message unchanged.
            WriteToLogFile($"---## Initializing Prirolio Control Center Setup Version: {PublishVersion} ##---");

            var ver = Environment.OSVersion;
            WriteToLogFile($"System Info: {ver.VersionString} ({GetWindowsVersionName()})");

            ScriptParams = new ScriptParametersViewModel();
            LoadParameters();        
            InitSettings();
            ViewStateName = "Splash";
        }

        /// <summary>
        /// Fire-and-forget: being async void, callers continue at once and never see a failure, and
        /// every I/O error is swallowed so logging cannot stop the wizard. The semaphore admits one
        /// writer at a time, which matters because the script event handlers call this from pool
        /// threads.
        /// </summary>
        public async void WriteToLogFile(string message)
        {
            // Don't try to write to the log simulatanously
            await _logFileSemaphore.WaitAsync();

            try
            {
                // Creating the folder on demand lets the first message of a run succeed on a
                // machine where the folder does not exist yet.
                if (!Directory.Exists(Path.GetDirectoryName(LogFileName)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFileName));
                }

                // Masking happens here, so callers may pass raw script text; each entry is
                // prefixed with the current time and ends in CRLF.
                File.AppendAllText(LogFileName, $"{DateTime.Now} {ObscurePasswords(message)}\r\n");
            }
            catch (Exception ex)
            {
                var error = ex.Message; /* Don't care */
            }
            finally
            {
                _logFileSemaphore.Release();
            }
        }


        #region WinOS Version Name
        /// <summary>
        /// Queries WMI for the Caption of Win32_OperatingSystem and takes the first row, giving a
        /// readable OS name to log next to the bare version string. No row or a null caption gives
        /// "Unknown"; a query that throws gives the fallback text.
        /// </summary>
        private string GetWindowsVersionName()
        {
            try
            {
                var name = new ManagementObjectSearcher($"SELECT Caption FROM Win32_OperatingSystem").Get().OfType<ManagementObject>().Select(x => x.GetPropertyValue("Caption")).FirstOrDefault();
                return name != null ? name.ToString() : "Unknown";
            }
            catch
            {
                return "Unable to determine OS Version Name";
            }
        }
        #endregion

        /// <summary>
        /// Replaces each non-blank password held in ScriptParams with the same fixed mask, one
        /// after another. Blank and whitespace-only passwords are skipped, so an empty value never
        /// reaches Replace and a single-space password doesn't mask every space. Example: with
        /// AppPoolPassword "abc", "user=x;pwd=abc" becomes "user=x;pwd=************". On any
        /// exception, such as ScriptParams being null, the message is returned as far as it had
        /// been masked.
        /// </summary>
        private string ObscurePasswords(string message)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(ScriptParams.AppPoolPassword))
                {
                    message = message.Replace(ScriptParams.AppPoolPassword, "************");
                }

                if (!string.IsNullOrWhiteSpace(ScriptParams.CmpSqlPassword))
                {
                    message = message.Replace(ScriptParams.CmpSqlPassword, "************");
                }

                if (!string.IsNullOrWhiteSpace(ScriptParams.ConfigMgrSqlPassword))
                {
                    message = message.Replace(ScriptParams.ConfigMgrSqlPassword, "************");
                }

                if (!string.IsNullOrWhiteSpace(ScriptParams.MdtSqlPassword))
                {
                    message = message.Replace(ScriptParams.MdtSqlPassword, "************");
                }

                if (!string.IsNullOrWhiteSpace(ScriptParams.PlatformServicePassword))
                {
                    message = message.Replace(ScriptParams.PlatformServicePassword, "************");
                }

                if (!string.IsNullOrWhiteSpace(ScriptParams.PlatformConfigMgrServicePassword))
                {
                    message = message.Replace(ScriptParams.PlatformConfigMgrServicePassword, "************");
                }

                if (!string.IsNullOrWhiteSpace(ScriptParams.RemoteManageServicePassword))
                {
                    message = message.Replace(ScriptParams.RemoteManageServicePassword, "************");
                }

                return message;
            }
            catch
            {
                return message;
            }
        }

        /// <summary>
        /// An initial count of 1 makes this a lock that also works across await; WriteToLogFile
        /// releases it in its finally block after every successful wait.
        /// </summary>
        private readonly SemaphoreSlim _logFileSemaphore = new SemaphoreSlim(1);

        /// <summary>
        /// The script event handlers run on pool threads; this keeps their updates of Warnings and
        /// ScriptOutput from overwriting each other.
        /// </summary>
        private readonly object _outputLock = new object();

        #region Private Members

        private string _viewStateName;
        private ScriptParametersViewModel _scriptParams;
        private bool _canRunInstallers;
        private bool _hasInstallerWarnings;
        private string _lastMessage;
        private int _pctComplete;
        private string _scriptOutput;
        private string _warnings;
        /// <summary>
        /// Full path of the Configuration.xml picked in the import dialog; null or empty means
        /// there is nothing to import.
        /// </summary>
        private string _settingsFile;
        /// <summary>
        /// Backs CreatingOfflinePackage; true only while the offline package script is running.
        /// </summary>
        private bool _CreatingOfflinePackage;
        private string _fileText;
        /// <summary>
        /// Folder the import dialog opens in, filled by the search under c:\inetpub or by the last
        /// dialog choice; an empty value makes CheckedInstallerMethod search again.
        /// </summary>
        private string _directory;
        private string _settingsTooltip;
        private string _detailTooltip;
        private string _paragraphSettings;
        private bool _clearButton;
        private bool _installMethod;
        private bool _importSettings;
        private bool _checkboxSettings;
        private bool _anySelectedSettings;
      

        #endregion

        #region Paging

        /// <summary>
        /// Looks up the table entry whose Name equals ViewStateName; a name with no entry gives
        /// null.
        /// </summary>
        public CompositeVisualState ViewState =>
          VisualStates.FirstOrDefault(v => v.Name == ViewStateName);

        public string ViewStateName
        {
            get { return _viewStateName; }
            set
            {
                // ViewState is computed and has no setter, so its change has to be raised here for
                // bindings to read it again.
                SetProperty(ref _viewStateName, value);
                OnPropertyChanged("ViewState");
            }
        }

        #endregion

        #region Public Properties    
        /// <summary>
        /// Gets version of the currently running assembly
        /// </summary>
        public string PublishVersion
        {
            get
            {
                try
                {
                    var assm = GetType().Assembly;
                    var version = FileVersionInfo.GetVersionInfo(assm.Location);
                    return version.ProductVersion;
                }
                catch
                {
                    return "0.0.0.0";
                }
            }
        }

        /// <summary>
        /// Prerequisite level this installer expects. HasLatestPreReqInstalled needs an exact match
        /// with the level stored in the saved parameters, and InstallPreReqs writes this value back
        /// only after a clean run, so raising it makes earlier saved setups go through the
        /// prerequisite step again.
        /// </summary>
        private static readonly int PreReqVersion = 3;
        public ScriptParametersViewModel ScriptParams
        {
            get { return _scriptParams; }
            set
            {
                SetProperty(ref _scriptParams, value);
            }
        }

        public bool CanRunInstallers
        {
            // Both the internal flag and licence acceptance must hold; with the flag set but
            // AcceptEula false the getter returns false.
            get { return _canRunInstallers && ScriptParams.AcceptEula; }
            set { SetProperty(ref _canRunInstallers, value); }
        }

        public bool HasInstallerWarnings
        {
            get { return _hasInstallerWarnings; } set { SetProperty(ref _hasInstallerWarnings, value); }
        }


        public string LastMessage
        {
            get { return _lastMessage; } set { SetProperty(ref _lastMessage, value); }
        }

        public int PctComplete
        {
            get { return _pctComplete; } set { SetProperty(ref _pctComplete, value); }
        }

        public string ScriptOutput
        {
            get { return _scriptOutput; } set { SetProperty(ref _scriptOutput, value); }
        }

        public string Warnings
        {
            get { return _warnings; } set { SetProperty(ref _warnings, value); }
        }

        public List<string> LanguageCodes
        {
            get { return Localizations.LanguageCodes.Codes; }
        }

        public List<string> LanguageCodesDateTime
        {
            get { return Localizations.LanguageCodesDateTime.Codes; }
        }

        /// <summary>
        /// Live script messages, newest first; the message handler inserts at index 0 through
        /// InsertOnDispatcher.
        /// </summary>
        public ObservableCollection<string> MessageList
        {
            get { return _messageList; }
            set { SetProperty(ref _messageList, value); }
        }

        /// <summary>
        /// Script warnings and errors, newest first, inserted at index 0 by the warning and error
        /// handlers.
        /// </summary>
        public ObservableCollection<ValidationErrorModel> WarningList
        {
            get { return _warningList; }
            set { SetProperty(ref _warningList, value); }
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Fixed table of screens: Name is the value ViewStateName holds, NavState the navigation
        /// state and ContentState the panel to show. Several entries share a NavState, so the
        /// installing and result screens keep Step7 in the navigation while the splash, restart and
        /// prerequisite screens keep Step1.
        /// </summary>
        private IList<CompositeVisualState> VisualStates = new List<CompositeVisualState>()
        {
            new CompositeVisualState("Step1", "Step1", "InstallerMethod"),
            new CompositeVisualState("Step2", "Step2", "DBSettings"),
            new CompositeVisualState("Step3", "Step3", "OptionalDbSettings"),
            new CompositeVisualState("Step4", "Step4", "WebSettings"),
            new CompositeVisualState("Step5", "Step5", "ServicesSettings"),
            new CompositeVisualState("Step6", "Step6", "PlatformSettings"),
            new CompositeVisualState("Step7", "Step7", "LicenseAgreement"),
            new CompositeVisualState("Step8", "Step7", "Installing"),
            new CompositeVisualState("Success", "Step7", "Success"),
            new CompositeVisualState("SuccessWithWarnings", "Step7", "SuccessWithWarnings"),
            new CompositeVisualState("Splash", "Step1", "Splash"),
            new CompositeVisualState("Restart", "Step1", "Restart"),
            new CompositeVisualState("InstallerRestart", "Step1", "InstallerRestart"),
            new CompositeVisualState("InstallerRestartWithWarnings", "Step1", "InstallerRestartWithWarnings"),
            new CompositeVisualState("InstallerPreReq", "Step1", "InstallerPreReq")
        };

        #endregion

        /// <summary>
        /// Subfolder name under roaming application data for both log and saved parameters; being
        /// const, it is usable in the static LogFileName initializer.
        /// </summary>
        private const string AppName = "Control Center Installer";

        private ObservableCollection<string> _messageList = new ObservableCollection<string>();

        private ObservableCollection<ValidationErrorModel> _warningList = new ObservableCollection<ValidationErrorModel>();

        /// <summary>
        /// Go to the next step by changing selected tab.
        /// This currently follows a linear path and models behavior with WMP column
        /// grid that contains control panels.
        /// </summary>
        /// <remarks>
        /// This could be a more generic implementation
        /// </remarks>
        public async void GotoNextStep()
        {
            // Parameters are saved before every move, so the next start of the installer loads the
            // latest values. Because the method is async void, the screen change happens only
            // after the save finishes, and callers cannot await it.
            await SaveParameters("setup.config");
            switch (ViewStateName)
            {
                case "Splash":
                    {
                        // Leaving the splash screen always goes to the install method choice.
                        ViewStateName = "Step1";
                        break;
                    }

                case "Step1":
                    {
                        if (ScriptParams.InstallDatabase == false)
                        {
                            //Display question if they don't want to install DB
                            MessageBox.Show("You have deselected the option of installing the Database, doing so means you will not receive any updates that may be required for Control Center to function properly.  Unless specifically required, we recommend you leave this option enabled for upgrades.", "", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                        }

                        ViewStateName = "Step2";
                        ScriptParams.ValidateModel();
                        break;
                    }

                case "Step2":
                    {
                        // Without optional components, Step3 is skipped and the first enabled
                        // later page is chosen. Example: website off and services on gives Step5;
                        // both off gives Step6.
                        if (!ScriptParams.IsOptionalComponentsEnabled)
                        {
                            #region If Skipping 'Optional Components'
                            if (ScriptParams.InstallWebsite)
                            {
                                ViewStateName = "Step4";
                            }
                            else if (ScriptParams.InstallServices)
                            {
                                ViewStateName = "Step5";
                            }
                            else
                            {
                                ViewStateName = "Step6";
                            }
                            #endregion
                        }
                        else
                        {
                            ViewStateName = "Step3";
                        }
                        break;
                    }

                case "Step3":
                    {
                        #region If "include optional components" is true

                        // Same fall-through as the Step2 case, now starting after the optional
                        // database page.
                        if (ScriptParams.InstallWebsite)
                        {
                            ScriptParams.ValidateModel();
                            ViewStateName = "Step4";
                        }
                        else
                        {
                            ViewStateName = ScriptParams.InstallServices ? "Step5" : "Step6";
                        }
                        #endregion
                        break;
                    }

                case "Step4":
                    {
                        ViewStateName = ScriptParams.InstallServices ? "Step5" : "Step6";
                        break;
                    }

                case "Step5":
                    {
                        ViewStateName = "Step6";
                        break;
                    }

                case "Step6":
                    {
                        ViewStateName = "Step7";
                        break;
                    }

                case "Step7":
                    {
                        ViewStateName = "Step8";
                        break;
                    }

                case "Step8":
                    {
                        ViewStateName = "Step9";
                        break;
                    }

                case "Step9":
                    {
                        ViewStateName = "Success";
                        break;
                    }
            }
        }

        /// <summary>
        /// Go to the previous step by changing selected tab.  This should mirror that of GotoNextStep
        /// </summary>
        public async void GotoPreviousStep()
        {
            await SaveParameters("setup.config");
            // Each case reverses GotoNextStep by going back to the nearest page the forward path
            // could have come from. Example from Step6: services off and website on goes to Step4;
            // services, website and optional components all off goes to Step2. Step1 has no
            // earlier page and stays put.
            switch (ViewStateName)
            {
                case "Step1":
                    {
                        break;
                    }

                case "Step2":
                    {
                        ViewStateName = "Step1";
                        break;
                    }

                case "Step3":
                    {
                        ViewStateName = "Step2";
                        break;
                    }

                case "Step4":
                    {
                        ViewStateName = ScriptParams.IsOptionalComponentsEnabled ? "Step3" : "Step2";
                        break;
                    }

                case "Step5":
                    {
                        if (ScriptParams.InstallWebsite)
                        {
                            ViewStateName = "Step4";
                        }
                        else if (ScriptParams.IsOptionalComponentsEnabled)
                        {
                            ViewStateName = "Step3";
                        }
                        else
                        {
                            ViewStateName = "Step2";
                        }
                        break;
                    }

                case "Step6":
                    {
                        if (ScriptParams.InstallServices)
                        {
                            ViewStateName = "Step5";
                        }
                        else if (ScriptParams.InstallWebsite)
                        {
                            ViewStateName = "Step4";
                        }
                        else if (ScriptParams.IsOptionalComponentsEnabled)
                        {
                            ViewStateName = "Step3";
                        }
                        else
                        {
                            ViewStateName = "Step2";
                        }
                        break;
                    }

                case "Step7":
                    {
                        ViewStateName = "Step6";
                        break;
                    }

                case "Step8":
                    {
                        ViewStateName = "Step7";
                        break;
                    }

                case "Step9":
                    {
                        ViewStateName = "Step8";
                        break;
                    }
            }
        }

        /// <summary>
        /// Gets all the current parameters in the main and script one and saves them to the config file
        /// </summary>
        public async Task SaveParameters(string fileName = "setup.config")
        {
            // Writes the whole ScriptParams as JSON, replacing any earlier file of that name. The
            // work runs on a pool thread; an exception there comes back through the await and is
            // logged, not thrown, so navigation carries on even when saving fails.
            try
            {
                await Task.Run(() =>
                {
                    var saveLocation = Path.Combine(AppDataPath, AppName, fileName);
                    if (!Directory.Exists(Path.GetDirectoryName(saveLocation)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(saveLocation));
                    }

                    WriteToLogFile($"Saving setup parameters to {saveLocation}");
                    File.WriteAllText(saveLocation, JsonConvert.SerializeObject(ScriptParams));
                });
            }
            catch (Exception ex)
            {
                WriteToLogFile($"Unable to save Parameter File {ex.Message}");
            }
        }

        /// <summary>
        /// Loads all the currently saved parameters from file
        /// </summary>
        public async void LoadParameters()
        {
            // Looks first in this installer's folder and then in a second fixed folder under
            // roaming application data. A found file replaces ScriptParams with the deserialized
            // copy, which raises a change for all its bindings. With no file the default instance
            // is kept and only Hostname is seeded. Any failure is logged, not thrown.
            try
            {
                await Task.Delay(100);
                await Task.Run(() =>
                {
                    var loadLocation = Path.Combine(AppDataPath, AppName, "setup.config");
                    if (!File.Exists(loadLocation))
                        loadLocation = Path.Combine(AppDataPath, "True Control Center Installer", "setup.config");

                    if (File.Exists(loadLocation))
                    {
                        WriteToLogFile($"Loading existing setup parameters from {loadLocation}");
                        var data = File.ReadAllText(loadLocation);
                        ScriptParams = JsonConvert.DeserializeObject<ScriptParametersViewModel>(data);
                    }
                    else
                    {
                        // Default host name; LaunchPortal builds the portal address from it.
                        ScriptParams.Hostname = "controlcenter";
                    }
                });

                // Forced after every load, so a saved file cannot restore these two values, and
                // the first validation runs on the loaded data.
                ScriptParams.AdvancedInstallationType = false;
                ScriptParams.IsValidationEnabled = true;
                ScriptParams.ValidateModel();
            }
            catch (Exception ex)
            {
                WriteToLogFile($"Unable to load Parameter File {ex.Message}");
            }
        }

        public bool CreatingOfflinePackage
        {
            get { return _CreatingOfflinePackage; } set { SetProperty(ref _CreatingOfflinePackage, value); }
        }

        /// <summary>
        /// Starts the offline installer creation process using powershell.  As we have an internet connection, it's not necessary to set with environment values.
        /// </summary>
        public async void CreateOfflineInstall()
        {
            // CreatingOfflinePackage is raised for the duration so bindings on
            // HasInternetAccessAndOfflineInstallerNotRunning, which names it in DependsOn, are
            // refreshed; the finally block clears it even when the script fails. The script gets
            // the installer's working directory as installationFilesPath.
            try
            {
                WriteToLogFile($"Executing PowerShell script 'CreateOfflineInstaller.ps1'.");
                CreatingOfflinePackage = true;
                var installationFileDirectory = Directory.GetCurrentDirectory();
                var powerShellService = GetPowerShellServiceInstance();
                var results = await powerShellService.ExecutePS(Path.GetFullPath("CreateOfflineInstaller.ps1"),
                    new KeyValuePair<string, object>("installationFilesPath", installationFileDirectory));
            }
            catch (Exception ex)
            {
                WriteToLogFile($"There was an error executing the PowerShell script. {ex.Message}");
            }
            finally
            {
                CreatingOfflinePackage = false;
            }
        }

        /// <summary>
        /// True only when the prerequisite level stored in the parameters exactly equals
        /// PreReqVersion.
        /// </summary>
        [DependsOn("ScriptParams")]
        public bool HasLatestPreReqInstalled => ScriptParams.PreReqInstalledVersion == PreReqVersion;


        /// <summary>
        /// Each read makes a network request through HasInternetAccess.
        /// </summary>
        [DependsOn("CreatingOfflinePackage")]
        public bool HasInternetAccessAndOfflineInstallerNotRunning => HasInternetAccessAndOfflineInstallerNotActive();

        public static bool HasOfflineMediaWithNoInternetAccess()
        {
            // The folder check for OfflineCpex under the working directory runs only when the
            // network request fails, so offline media counts only without internet.
            return !HasInternetAccess() && Directory.Exists(Path.Combine(Directory.GetCurrentDirectory(), "OfflineCpex"));
        }

        /// <summary>
        /// Tries to open a stream from a fixed package feed address; any exception, such as no
        /// network or a host that doesn't resolve, counts as no access. The call blocks until the
        /// request completes or fails.
        /// </summary>
        public static bool HasInternetAccess()
        {
            try
            {
                using (var client = new WebClient())
                {
                    using (var stream = client.OpenRead(new Uri("https://prirolio.myget.org/F/public/api/v2", UriKind.Absolute)))
                    {
                        return stream != null;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Checks internet access and is offline installer active
        /// </summary>
        private bool HasInternetAccessAndOfflineInstallerNotActive()
        {
            // The catch turns any exception from the check into false.
            try
            {
                return HasInternetAccess() && !CreatingOfflinePackage;
            }
            catch { return false; }
        }

        // Runs the PreReq check powershell script
        private async Task CheckPreReqsAsync()
        {
            // Prepends the script's result to ScriptOutput so the newest output is at the top; an
            // exception is shown there too instead of reaching the caller.
            try
            {
                WriteToLogFile($"Executing PowerShell script 'PreReqCheck.ps1'.");
                PowershellService powershellService = GetPowerShellServiceInstance();
                var results = await powershellService.ExecutePS(Path.GetFullPath("PreReqCheck.ps1"));
                ScriptOutput = results + "\r\n" + ScriptOutput;
            }
            catch (Exception ex)
            {
                ScriptOutput = "Error checking Pre-requisites: " + ex.Message + "\r\n" + ScriptOutput;
            }
        }

        // Runs the PreReq install powershell script
        private async Task InstallPreReqsAsync()
        {
            // Same pattern as CheckPreReqsAsync: the result or the error text goes on top of
            // ScriptOutput and nothing is thrown to the caller.
            try
            {
                WriteToLogFile($"Executing PowerShell script 'InstallCMPPreReq.ps1'.");
                PowershellService powershellService = GetPowerShellServiceInstance();
                var results = await powershellService.ExecutePS(Path.GetFullPath("InstallCMPPreReq.ps1"));
                ScriptOutput = results + "\r\n" + ScriptOutput;
            }
            catch (Exception ex)
            {
                ScriptOutput = "Error installing Pre-requisite Components: " + ex.Message + "\r\n" + ScriptOutput;
            }
        }

        /// <summary>
        /// Installs the the PreReqs
        /// </summary>
        public async void InstallPreReqs()
        {
            // Installers stay disabled and the installing screen is shown while the script runs.
            CanRunInstallers = false;
            ViewStateName = "Step8";

            await InstallPreReqsAsync();

            //Check if we need to restart the server due to the pending prereqs
            if (RebootCheckHelper.CheckRebootStatus())
                ViewStateName = "Restart";
            else
            {
                // With no reboot pending, warnings raised by the script's handlers decide the
                // screen. Only a run with neither a reboot nor warnings records PreReqVersion and
                // saves it, so HasLatestPreReqInstalled is true on the next start; otherwise
                // StartInstall offers the prerequisite step again.
                if (HasInstallerWarnings)
                    ViewStateName = "InstallerRestartWithWarnings";
                else
                {
                    ViewStateName = "InstallerRestart";
                    ScriptParams.PreReqInstalledVersion = PreReqVersion;
                    await SaveParameters("setup.config");
                }
            }
            CanRunInstallers = true;
        }

        /// <summary>
        /// Installs the portal
        /// </summary>
        public async void InstallPortal()
        {
            CanRunInstallers = false;
            ViewStateName = "Step8";

            // An error outside the script is logged, and the installers are enabled again
            // whatever the outcome.
            try
            {
                WriteToLogFile($"Executing PowerShell script 'InstallCMPortal.ps1'.");
                PowershellService powershellService = GetPowerShellServiceInstance();
                // The script's arguments are built by ScriptParams.ResolvePowershellArgumentList
                // from the values gathered in the wizard.
                var results = await powershellService.ExecutePS(Path.GetFullPath("InstallCMPortal"), ScriptParams.ResolvePowershellArgumentList().ToArray());
                ScriptOutput = results + "\r\n" + ScriptOutput;

                // The result screen depends on HasInstallerWarnings, which the warning and error
                // handlers set during the run.
                if (!HasInstallerWarnings)
                {
                    ViewStateName = "Success";
                    WriteToLogFile($"Installation script returned 'Success'");
                }
                else
                {
                    ViewStateName = "SuccessWithWarnings";
                    WriteToLogFile($"Installation script returned 'SuccessWithWarnings'");
                }

                await SaveParameters("setup.config");
            }
            catch (Exception ex)
            {
                WriteToLogFile($"There was an error executing the PowerShell script. {ex.Message}");
            }
            finally
            {
                CanRunInstallers = true;
            }
        }

        /// <summary>
        /// Opens the logs file.
        /// </summary>
        public void ViewLogFile()
        {
            // Process.Start with a file path opens it in the program associated with its .txt
            // extension.
            if (File.Exists(LogFileName))
            {
                Process.Start(LogFileName);
            }
        }

        /// <summary>
        /// Launches the Portal Website
        /// </summary>
        public void LaunchPortal()
        {
            var launchLocation = string.IsNullOrEmpty(ScriptParams.Hostname)
                ? $"http://localhost:{ScriptParams.SitePort}"
                : $"http://{ScriptParams.Hostname}:{ScriptParams.SitePort}";
            WriteToLogFile($"Launching website '{launchLocation}'");
            Process.Start(launchLocation);
        }

        /// <summary>
        /// Check the environment and next decide where we start from
        /// </summary>
        public void StartInstall()
        {
            // Sends the user to the prerequisite screen unless the saved prerequisite level
            // matches PreReqVersion.
            CanRunInstallers = false;
            ViewStateName = HasLatestPreReqInstalled ? "Step1" : "InstallerPreReq";
        }

        public void BrowseInstallFolder()
        {
            // Opens the working directory, where the scripts are looked up by Path.GetFullPath, in
            // the shell.
            Process.Start(Directory.GetCurrentDirectory());
        }


        #region Installer Method
        public string FileText
        {
            get { return _fileText; }
            set { SetProperty(ref _fileText, value); }
        }

        public string ParagraphSettings
        {
            get { return _paragraphSettings; }
            set { SetProperty(ref _paragraphSettings, value); }
        }

        public bool ClearButton
        {
            get { return _clearButton; }
            set { SetProperty(ref _clearButton, value); }
        }

        /// <summary>
        /// InstallMethod and ImportSettings are switched as a pair by CheckedInstallerMethod and
        /// BackButtonClick, so one of the two panels is shown at a time.
        /// </summary>
        public bool InstallMethod
        {
            get { return _installMethod; }
            set { SetProperty(ref _installMethod, value); }
        }

        public bool ImportSettings
        {
            get { return _importSettings; }
            set { SetProperty(ref _importSettings, value); }
        }

        /// <summary>
        /// Whether the user chose to import settings; GoToImportSettings reads it to decide whether
        /// a file is required.
        /// </summary>
        public bool CheckboxSettings
        {
            get { return _checkboxSettings; }
            set { SetProperty(ref _checkboxSettings, value); }
        }

        public bool AnySelectedSettings
        {
            get { return _anySelectedSettings; }
            set { SetProperty(ref _anySelectedSettings, value); }
        }

        public string SettingsTooltip
        {
            get { return _settingsTooltip; }
            set { SetProperty(ref _settingsTooltip, value); }
        }

        public string DetailTooltip
        {
            get { return _detailTooltip; }
            set { SetProperty(ref _detailTooltip, value); }
        }


        /// <summary>
        /// Switches to the import panel and, on the first visit or after UncheckedInstallerMethod
        /// cleared the folder, searches c:\inetpub for the newest Configuration.xml to use as the
        /// dialog's start folder.
        /// </summary>
        public async void CheckedInstallerMethod()
        {
            InstallMethod = false;
            ImportSettings = true;
            if (string.IsNullOrEmpty(_directory))
            {
                await SearchConfigInDirectories();
            }
        }

        /// <summary>
        /// Forgets the chosen file and folder, so checking the option again triggers a fresh
        /// search.
        /// </summary>
        public void UncheckedInstallerMethod()
        {
            _settingsFile = string.Empty;

            FileText = string.Empty;
            _directory = string.Empty;
            SettingsTooltip = string.Empty;
            ClearButton = false;
            AnySelectedSettings = false;
        }

        /// <summary>
        /// Without the import checkbox the wizard moves on. With it, a selected file is required;
        /// otherwise the import panel is shown again instead of advancing.
        /// </summary>
        public void GoToImportSettings()
        {
            if (!CheckboxSettings)
                GotoNextStep();
            else
            {
                if (AnySelectedSettings && !string.IsNullOrEmpty(_settingsFile))
                    GotoNextStep();
                else
                    CheckedInstallerMethod();
            }
        }

        /// <summary>
        /// Returns to the method choice without clearing the chosen file or folder.
        /// </summary>
        public void BackButtonClick()
        {
            InstallMethod = true;
            ImportSettings = false;
        }

        /// <summary>
        /// Unlike UncheckedInstallerMethod this keeps _directory, so no new search runs and the
        /// dialog reopens in the same folder.
        /// </summary>
        public void RemoveConfigFile()
        {
            _settingsFile = string.Empty;
            FileText = string.Empty;
            ClearButton = false;
            AnySelectedSettings = false;
        }

        /// <summary>
        /// Only .xml files are offered. On OK the full path goes to _settingsFile, the bare file
        /// name to FileText and the folder to both the tooltip and _directory, and the file is read
        /// at once by LoadConfigurationSettings. Cancel leaves every value as it was.
        /// </summary>
        public void OpenConfigDialogFile()
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.InitialDirectory = _directory;
            openFileDialog.Multiselect = false;
            openFileDialog.Filter = "xml file (*.xml)|*.xml";
            if (openFileDialog.ShowDialog() == true)
            {
                _settingsFile = openFileDialog.FileName;
                FileText = openFileDialog.SafeFileName;
                var directory = new FileInfo(openFileDialog.FileName).DirectoryName;
                SettingsTooltip = directory;
                _directory = directory;
                ClearButton = true;
                AnySelectedSettings = true;
                LoadConfigurationSettings();
            };
        }

        /// <summary>
        /// The directory walk runs on a pool thread and the tooltip is set afterwards on the
        /// calling context; any exception is rethrown carrying only its message.
        /// </summary>
        private async Task SearchConfigInDirectories()
        {
            try
            {
                await Task.Delay(100);
                await Task.Run(() =>
                 {
                     _directory = LatestSettingsModifyDirectory("c:\\inetpub");
                 });

                SettingsTooltip = _directory;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Returns the folder of the most recently written Configuration.xml found below initDir.
        /// Example: files written at 10:00 and 11:00 give the folder of the 11:00 one, and equal
        /// times keep the first found. With no files the result is an empty string, so the next
        /// CheckedInstallerMethod searches again.
        /// </summary>
        private string LatestSettingsModifyDirectory(string initDir)
        {
            var list = DirectorySearchList(initDir);
            var dir = string.Empty;
            FileInfo latest = null;
            for (int i = 0; i < list.Count; i++)
            {
                FileInfo fi = new FileInfo(list[i]);
                if (latest == null || fi.LastWriteTime > latest.LastWriteTime)
                {
                    latest = fi;
                    dir = fi.DirectoryName;
                }
            }
            return dir;
        }

        /// <summary>
        /// Depth-first walk: for each subfolder it adds the Configuration.xml files found there,
        /// then recurses. Files lying directly in sDir itself are not matched. An exception at this
        /// level, such as a missing root or a folder whose files can't be listed, stops the rest of
        /// this level's loop, keeps what was collected and writes the message to the console.
        /// </summary>
        private List<string> DirectorySearchList(string sDir)
        {
            List<string> result = new List<string>();
            try
            {
                foreach (string d in Directory.GetDirectories(sDir))
                {
                    foreach (string f in Directory.GetFiles(d, "Configuration.xml"))
                    {
                        result.Add(f);
                    }
                    result.AddRange(DirectorySearchList(d));
                }
            }
            catch (Exception excpt)
            {
                Console.WriteLine(excpt.Message);
            }
            return result;
        }

        /// <summary>
        /// Fills the import panel's texts and starts on the method choice; _settingsFile is still
        /// unset when the constructor runs this, so AnySelectedSettings starts false.
        /// </summary>
        private void InitSettings()
        {
            var paragraph1 = "Browse to and select the Configuration.xml file from your current installation of Prirolio Control Center. In “C:\\Inetpub\\ControlCenter” usually this file located however could be located elsewhere.";
            var paragraph2 = "Importing your current settings will use the values from your existing Prirolio Control Center installation for this installation process. Your existing settings for computer names, database names, web site settings, service configuration, and others will be displayed in subsequent pages of the Installer." +
                "You can modify any imported settings as you desire for this installation process.";
            var paragraph3 = "If you are installing a brand new instance of Prirolio Control Center, you can change the appropriate settings as desired, or not import any settings and supply all values in the Installer.";
            ParagraphSettings = $"{paragraph1}\r\n\r\n{paragraph2}\r\n\r\n{paragraph3}";
            DetailTooltip = "Importing your existing settings will provide default\r\nvalues for use in the Installer. More details are available \r\non the next page after you enable importing. \r\nImporting existing settings is an optional process.";
            InstallMethod = true;
            AnySelectedSettings = !string.IsNullOrEmpty(_settingsFile);
        }
        #endregion


        /// <summary>
        /// Each read opens the local machine's personal certificate store and yields one display
        /// name per certificate: the friendly name, or the subject when that is blank. The sequence
        /// is lazy and is only enumerated when the binding reads it.
        /// </summary>
        public IEnumerable<string> ServerCertList
        {
            get
            {
                X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadOnly);
                X509Certificate2Collection certCollection = store.Certificates;
                return certCollection.Cast<X509Certificate2>()
                            .Select(cert => String.IsNullOrWhiteSpace(cert.FriendlyName) ? cert.Subject : cert.FriendlyName);
            }
        }

        /// <summary>
        /// Copies the connection settings of four databases and the licence key from the chosen
        /// file into ScriptParams; the shared settings XML is emptied before the new path is set.
        /// An authentication mode counts as Windows only for an exact, case-sensitive "Windows",
        /// and each paired Not flag is kept as its opposite. Any failure is rethrown carrying only
        /// its message.
        /// </summary>
        private void LoadConfigurationSettings()
        {
            if (!string.IsNullOrEmpty(_settingsFile))
            {
                try
                {
                    ConfigMgrPortal.Core.GlobalSettings.SettingsXml = string.Empty;
                    ConfigMgrPortal.Core.Settings.SetConfigPath(_settingsFile);
                    ScriptParams.ConfigMgrDatabaseName = ConfigMgrPortal.Core.Settings.ConfigMgr_DBName;
                    ScriptParams.ConfigMgrSqlServer = ConfigMgrPortal.Core.Settings.ConfigMgr_DBServer;
                    ScriptParams.ConfigMgrSiteServer = ConfigMgrPortal.Core.Settings.ConfigMgr_Server;
                    ScriptParams.ConfigMgrSqlLogin = ConfigMgrPortal.Core.Settings.ConfigMgr_DBUser;
                    ScriptParams.ConfigMgrSqlPassword = ConfigMgrPortal.Core.Settings.ConfigMgr_DBPassword;
                    ScriptParams.ConfigMgrDbUseWinAuth = ConfigMgrPortal.Core.Settings.ConfigMgr_DBAuthenticationMode.Equals("Windows");
                    ScriptParams.ConfigMgrDbNotUseWinAuth = !ScriptParams.ConfigMgrDbUseWinAuth;

                    ScriptParams.CmpDatabaseName = ConfigMgrPortal.Core.Settings.Portal_DBName;
                    ScriptParams.CmpSqlServer = ConfigMgrPortal.Core.Settings.Portal_DBServer;
                    ScriptParams.CmpSqlLogin = ConfigMgrPortal.Core.Settings.Portal_DBUser;
                    ScriptParams.CmpSqlPassword = ConfigMgrPortal.Core.Settings.Portal_DBPassword;
                    ScriptParams.CmpDbUseWinAuth = ConfigMgrPortal.Core.Settings.Portal_DBAuthenticationMode.Equals("Windows");
                    ScriptParams.CmpDbNotUseWinAuth = !ScriptParams.CmpDbUseWinAuth;

                    ScriptParams.MdtDatabaseName = ConfigMgrPortal.Core.Settings.MDT_DBName;
                    ScriptParams.MdtSqlServer = ConfigMgrPortal.Core.Settings.MDT_DBServer;
                    ScriptParams.MdtSqlLogin = ConfigMgrPortal.Core.Settings.MDT_DBUser;
                    ScriptParams.MdtSqlPassword = ConfigMgrPortal.Core.Settings.MDT_DBPassword;
                    ScriptParams.MdtDbUseWinAuth = ConfigMgrPortal.Core.Settings.MDT_DBAuthenticationMode.Equals("Windows");
                    ScriptParams.MdtDbNotUseWinAuth = !ScriptParams.MdtDbUseWinAuth;

                    ScriptParams.SsrsDatabaseName = ConfigMgrPortal.Core.Settings.Reporting_DBName;
                    ScriptParams.SsrsServerName = ConfigMgrPortal.Core.Settings.Reporting_DBServer;
                    ScriptParams.SsrsSqlLogin = ConfigMgrPortal.Core.Settings.Reporting_DBUser;
                    ScriptParams.SsrsSqlPassword = ConfigMgrPortal.Core.Settings.Reporting_DBPassword;
                    ScriptParams.SsrsDbUseWinAuth = ConfigMgrPortal.Core.Settings.Reporting_DBAuthenticationMode.Equals("Windows");
                    ScriptParams.SsrsDbNotUseWinAuth = !ScriptParams.SsrsDbUseWinAuth;

                    ScriptParams.LicenseKey = ConfigMgrPortal.Core.Settings.LicenseKey;
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
            }
        }

        /// <summary>
        /// A new service per script run, wired to the four handlers below so that every run reports
        /// into the same bound properties.
        /// </summary>
        private PowershellService GetPowerShellServiceInstance()
        {
            var powerShellService = new PowershellService();
            powerShellService.OnProgressChanged += _powershellService_OnProgressChanged;
            powerShellService.OnMessageReceived += _powershellService_OnMessageReceived;
            powerShellService.OnWarningReceived += _powershellService_OnWarningReceived;
            powerShellService.OnErrorReceived += _powershellService_OnErrorReceived;
            return powerShellService;
        }

        /// <summary>
        /// Errors take the same path as warnings but with Error severity: prepended to Warnings
        /// with a "\n\r" separator, logged with masking inside WriteToLogFile, inserted at the top
        /// of WarningList on the dispatcher, and HasInstallerWarnings set, which turns a finished
        /// install into SuccessWithWarnings.
        /// </summary>
        private async void _powershellService_OnErrorReceived(object sender, PowershellMessageEventArgs e)
        {
            await Task.Run(() =>
                 {
                     // Only the read-modify-write of Warnings is locked; other handler runs may
                     // interleave with the remaining steps.
                     lock (_outputLock) Warnings = ObscurePasswords(e.Message) + "\n\r" + Warnings;
                     WriteToLogFile(e.Message);
                     WarningList.InsertOnDispatcher(0, new ValidationErrorModel { Message = ObscurePasswords(e.Message), Severity = ValidationErrorModel.ErrorSeverity.Error });
                     HasInstallerWarnings = true;
                 });
        }

        /// <summary>
        /// LastMessage and the log get the masked text, and ScriptOutput is prepended under the
        /// lock. The MessageList insert runs after the await, back on the context the event was
        /// raised on.
        /// </summary>
        private async void _powershellService_OnMessageReceived(object sender, PowershellMessageEventArgs e)
        {
            await Task.Run(() =>
            {
                LastMessage = ObscurePasswords(e.Message);
                WriteToLogFile(ObscurePasswords(e.Message));
                lock (_outputLock) ScriptOutput = e.Message + ScriptOutput;
            });
            MessageList.InsertOnDispatcher(0, e.Message);
        }

        /// <summary>
        /// Runs synchronously on the raising thread; PctComplete mirrors the script's reported
        /// percentage.
        /// </summary>
        private void _powershellService_OnProgressChanged(object sender, PowershellProgressEventArgs e)
        {
            PctComplete = e.ProgressPct;
        }

        /// <summary>
        /// Same steps as the error handler, with Warning severity.
        /// </summary>
        private async void _powershellService_OnWarningReceived(object sender, PowershellMessageEventArgs e)
        {
            await Task.Run(() =>
                    {
                        lock (_outputLock) Warnings = ObscurePasswords(e.Message) + "\n\r" + Warnings;
                        WriteToLogFile(e.Message);
                        WarningList.InsertOnDispatcher(0, new ValidationErrorModel { Message = ObscurePasswords(e.Message), Severity = ValidationErrorModel.ErrorSeverity.Warning });
                        HasInstallerWarnings = true;
                    });
        }

        /// <summary>
        /// One wizard screen: Name identifies it to ViewStateName and is fixed after construction,
        /// while the navigation and content state names can be changed.
        /// </summary>
        public class CompositeVisualState
        {
            public string Name { get; }
            public string NavState { get; set; }
            public string ContentState { get; set; }

            public CompositeVisualState(string name, string navState, string contentState)
            {
                Name = name;
                NavState = navState;
                ContentState = contentState;
            }
        }
    }
}
