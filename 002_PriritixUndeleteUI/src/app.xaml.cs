/*
 * Starts the WPF application: OnStartup reads command-line switches, exits if another instance
 * runs (unless only file versions are to be viewed), wires the container, dispatcher and exception
 * handlers, then starts loading product data and settings. A 100 ms dispatcher timer polls until
 * product data is loaded or 15 seconds pass. It then either shows a one-shot dialog (file versions
 * or empty recovery bin) and shuts down, or builds and shows the shell window, starts a
 * service-status poll and optionally connects to a remote host. _isStarted and _isShuttingDown are
 * read by the deactivation save, the exception handlers and the service poll to decide whether to
 * act. On exit, settings are saved, pending saves get a short wait, request caches are cleared and
 * the single-instance lock is released.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using Priritix.Logging;
using Priritix.Undelete.UI.Contracts;
using Priritix.Undelete.UI.DataInterface;
using Priritix.Undelete.UI.Framework;
using Priritix.Undelete.UI.Properties;
using Priritix.Undelete.UI.Utils;
using Priritix.Undelete.UI.ViewModels;
using Priritix.Undelete.UI.Views;
using Undelete.API;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using ProductData = Priritix.Undelete.UI.ViewModels.ProductData;

namespace Priritix.Undelete.UI
{
	public partial class App : Application
	{
		private const int SPLASH_DISPLAY_TIME = 2000;
		private const int SPLASH_FADE_TIME = 300;
		private const string SERVICE_NAME = "Undelete";
		/// <summary>
		/// Measured from _startTime in CheckForRequiredData; at one tick per 100 ms this allows
		/// about 150 polls before the connection error is shown.
		/// </summary>
		private const int WAIT_FOR_PRODUCT_DATA_IN_SECONDS = 15;
		/// <summary>
		/// Upper bound for WaitForSaveSettings; with 250 ms sleeps that is about 12 checks of
		/// IsSaving.
		/// </summary>
		private const int WAIT_FOR_SAVE_SETTINGS_SECONDS = 3;
		private const int SHORT_SLEEP_MILLISECONDS = 250;

		/// <summary>
		/// Set only at the end of PreloadShellView, once the shell window exists; until then
		/// dispatcher exceptions end the process and deactivation does not save.
		/// </summary>
		private bool _isStarted;
		/// <summary>
		/// Set by CustomShutdown and when the main window starts closing; once true, deactivation
		/// saves, exception dialogs and service checks stop.
		/// </summary>
		private bool _isShuttingDown;
		private DateTime _startTime;
		private string _hostName;
		private string _viewVersionsFilePath;

		/// <summary>
		/// Static so the static exit path can reach them; null until RequestData runs, which is why
		/// PerformShutdownLogic tests _settingsManager for null.
		/// </summary>
		private static SettingsManager _settingsManager;
		private static UndeleteManager _undeleteMgr;

		private ProductData _productData;

		/// <summary>
		/// Chosen by ParseArgs, at most one per run; ViewVersions and EmptyRecoveryBin run a single
		/// dialog, the others pick the shell's first page.
		/// </summary>
		public enum CommandAction
		{
			None = 0,
			EmptyRecoveryBin = 1,
			Settings = 2,
			FileExclusion = 3,
			ViewVersions = 4
		}

		/// <summary>
		/// Used as the process exit code; startup-stage failures use the small values, exception
		/// paths use 101 and up.
		/// </summary>
		private enum ExitCode
		{
			None = 0,
			AppAlreadyRunning = 1,
			CheckForRequiredData = 2,
			StartUndeleteCommunication = 3,
			ShowTrialWindow = 4,
			ShowWhatsNewWindow = 5,
			CannotStartService = 6,
			AdminRequiredUserNotAdmin = 7,
			DispatcherStartupException = 101,
			BackgroundStartupException = 102,
			OnStartupException = 103,
			UnhandledBackgroundException = 104,
			FailedToProcessException = 105
		}

		private CommandAction _commandAction;

		private readonly DispatcherTimer _requiredDataTimer = new DispatcherTimer();
		/// <summary>
		/// Elapsed fires on a thread-pool thread every 2000 ms, so CheckServiceIsRunning marshals
		/// its dialog with Dispatcher.Invoke.
		/// </summary>
		private readonly System.Timers.Timer _checkServiceTimer = new System.Timers.Timer(2000);
		/// <summary>
		/// True while the user should be told the next time the service is found stopped; reset
		/// only when it is seen running, so each outage shows one dialog.
		/// </summary>
		private bool _notifyUserServiceNotRunning = true;

		/// <summary>
		/// Returns true when the install-path registry value is missing or empty, or when the
		/// service executable is absent there; false only when that file exists.
		/// </summary>
		private bool CheckForClientEdition()
		{
			string installPath = RegistryHelper.GetStringValue(AppConstants.REGISTRY_KEY_NAME, AppConstants.REGISTRY_PATH_VALUE_NAME, null);
			if (string.IsNullOrEmpty(installPath))
			{
				return true;
			}

			// Without the service executable only the client part is installed.
			string serviceExePath = Path.Combine(installPath, AppConstants.UNDELETE_SERVICE_EXE_NAME);
			return !File.Exists(serviceExePath);
		}

		protected override void OnStartup(StartupEventArgs e)
		{
			try
			{
				bool isClientEdition = CheckForClientEdition();

				InitLogFile();

				base.OnStartup(e);

				SetTheme();

				// Must precede the single-instance check, which depends on _commandAction; it may
				// also lower or raise the log level set by InitLogFile.
				ParseArgs(e.Args);

				SetCultureSettings();

				// A view-versions launch may run beside an existing instance; any other second
				// launch exits with AppAlreadyRunning.
				if (_commandAction != CommandAction.ViewVersions && SingleAppHelper.AppAlreadyRunning())
				{
					CustomShutdown(ExitCode.AppAlreadyRunning);
					return;
				}

				Container.InitializeWithMef();
				Execute.InitializeWithDispatcher();
				AccessibilityHelper.SubscribeSystemEvents();

				// Registered only after the single-instance check, so a second instance that exits
				// above does not run PerformShutdownLogic or call SingleAppHelper.Release.
				Exit += OnExit;
				AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
				DispatcherUnhandledException += OnDispatcherUnhandledException;

				UpdateAppSettings();

				// CheckConnectionState returns true unconditionally, so startup always goes on to
				// RequestData.
				if (!CheckConnectionState())
				{
					return;
				}

				// Loading only begins here; the timer started next waits for _productData.IsLoaded
				// before any window is built.
				RequestData(isClientEdition, UserAdminHelper.IsAdmin());
				StartCheckForRequiredDataTimer();

				Deactivated += OnDeactivated;
			}
			catch (Exception ex)
			{
				// Any exception from the steps above is shown and the process exits with
				// OnStartupException (103).
				ErrorHandler.ShowException(ex);

				CustomShutdown(ExitCode.OnStartupException);
			}
		}

		/// <summary>
		/// Saves all settings each time the application loses focus, but only after the shell is up
		/// and not during shutdown.
		/// </summary>
		private void OnDeactivated(object sender, EventArgs eventArgs)
		{
			if (!_isStarted || _isShuttingDown)
			{
				return;
			}

			_settingsManager.SaveAll();
		}

		/// <summary>
		/// CreateLogFolder is conditional on DEBUG, so in release builds only LogHelper.InitLogFile
		/// and LogSystemInfo run here.
		/// </summary>
		private void InitLogFile()
		{
			// Create the Logs folder under Product Data if does not exist.
			CreateLogFolder();

			// Init the log file.
			LogHelper.InitLogFile(AppConstants.LOG_FILE_PATH, LogLevel.Info,
				AppConstants.EVENT_LOG_SOURCE, AppConstants.EVENT_LOG_EVENT_ID);
			LogHelper.LogSystemInfo();
		}

		/// <summary>
		/// Calls to this method are compiled only when DEBUG is defined; any file-system error is
		/// swallowed so log initialisation still proceeds.
		/// </summary>
		[Conditional("DEBUG")]
		private void CreateLogFolder()
		{
			try
			{
				// An existing log file is taken to mean the folders already exist.
				if (File.Exists(AppConstants.LOG_FILE_PATH))
				{
					return;
				}

				string commonAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
				string companyDataPath = Path.Combine(commonAppDataPath, AppConstants.COMPANY_DATA_FOLDER);
				if (!Directory.Exists(companyDataPath))
				{
					Directory.CreateDirectory(companyDataPath);
				}

				// Create the product data folder if it does not already exist.
				string productDataPath = Path.Combine(commonAppDataPath, AppConstants.PRODUCT_DATA_FOLDER);
				if (!Directory.Exists(productDataPath))
				{
					Directory.CreateDirectory(productDataPath);
				}
			}
			catch (Exception)
			{ }
		}

		private bool CheckConnectionState()
		{
			return true;
		}

		/// <summary>
		/// Pairs each switch starting with - or ? with the next argument when that one is not
		/// itself a switch; keys compare case-insensitively. Example: "-Host PC1 -LogLevel debug"
		/// gives {-Host: PC1, -LogLevel: debug}.
		/// </summary>
		private void ParseArgs(string[] args)
		{
			LogHelper.Log(LogLevel.Info, "Command Line Arguments: " + string.Join(" ", args));

			var cmdLineParameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

			for (int argsIndex = 0; argsIndex < args.Length; argsIndex++)
			{
				if (args[argsIndex].StartsWith("-") || args[argsIndex].StartsWith("?"))
				{
					string key = args[argsIndex];
					// A switch with no following value maps to its own text, so "?EmptyBinOnly"
					// maps to "?EmptyBinOnly".
					string value = args[argsIndex];
					if ((args.Length > argsIndex + 1) && (!args[argsIndex + 1].StartsWith("-") && !args[argsIndex + 1].StartsWith("?")))
					{
						argsIndex++;
						value = args[argsIndex];
					}
					// A repeated switch overwrites the earlier value.
					cmdLineParameters[key] = value;
				}
			}

			// View Versions: undelete.exe ?c:\data\excel.xls
			if (args.Length == 1 && args[0].StartsWith("?") && args[0].Contains(@"\"))
			{
				// Requires exactly one argument starting with ? and containing a backslash, and
				// takes priority over every other action; "?c:\data\excel.xls" yields the path
				// "c:\data\excel.xls".
				_commandAction = CommandAction.ViewVersions;
				_viewVersionsFilePath = args[0].Substring(1);
			}
			// Empty Bin: ?EmptyBinOnly
			else if (cmdLineParameters.ContainsKey("?EmptyBinOnly"))
			{
				_commandAction = CommandAction.EmptyRecoveryBin;
			}
			// Pages -> Settings: ?PropertiesOnly
			else if (cmdLineParameters.ContainsKey("?PropertiesOnly"))
			{
				_commandAction = CommandAction.Settings;
			}
			// Pages -> Global Settings - File Exclusions: -exclude
			else if (cmdLineParameters.ContainsKey("-exclude"))
			{
				_commandAction = CommandAction.FileExclusion;
			}

			// Remote Control
			_hostName = cmdLineParameters.TryGetValue("-Host", out string hostValue) ? hostValue : AppConstants.LocalHost;

			// Enum.TryParse ignores case; an unknown name leaves the level passed to InitLogFile
			// in place.
			if (cmdLineParameters.TryGetValue("-LogLevel", out string levelValue) &&
				 Enum.TryParse(levelValue, true, out LogLevel level))
			{
				LogHelper.LogLevel = level;
			}

			LogHelper.Log(LogLevel.Debug, "Host: " + _hostName);
			LogHelper.Log(LogLevel.Debug, "LogLevel: " + LogHelper.LogLevel);
		}

		/// <summary>
		/// UpgradeRequired is cleared in memory only after Upgrade succeeds; it is written back
		/// when SaveLocalSettings runs on exit. Failures are logged and startup continues.
		/// </summary>
		private void UpdateAppSettings()
		{
			try
			{
				// If user settings were created in a previous version of the application,
				// upgrading will copy the user settings from the previous version.
				if (Settings.Default.UpgradeRequired)
				{
					Settings.Default.Upgrade();
					Settings.Default.UpgradeRequired = false;
				}
			}
			catch (Exception ex)
			{
				LogHelper.Log(ex, "Failed to upgrade settings");
			}
		}

		/// <summary>
		/// Builds a DeletedFileInfo from the command-line path, split into file name and parent
		/// directory, for the computer the remote-control manager currently names, then shows the
		/// versions dialog modally.
		/// </summary>
		private void HandleViewFileVersions()
		{
			var wm = Container.Get<IWindowManager>();
			var view = Container.Get<IFileVersions>();
			var viewModel = (FileVersionsViewModel) view;
			var file = new DeletedFileInfo
			{
				ComputerName = UndeleteManager.GetInstance().RemoteControlManager.CurrentComputerName,
				Name = Path.GetFileName(_viewVersionsFilePath),
				FileState = 2u,
				FullParentDirectory = Path.GetDirectoryName(_viewVersionsFilePath)
			};
			viewModel.DeletedFile = new DeletedFileViewModel(file);
			viewModel.IsFromCommandLine = true;
			viewModel.PrepareToBeShown();
			wm.ShowDialog(view);
			// Reached only after the modal dialog closes; exits with code 0.
			Shutdown();
		}

		private void HandleEmptyRecoveryBin()
		{
			var wm = Container.Get<IWindowManager>();
			var view = Container.Get<IEmptyRecoveryBin>();
			var viewModel = (EmptyRecoveryBinViewModel) view;
			viewModel.IsFromCommandLine = true;
			ShutdownMode = ShutdownMode.OnLastWindowClose;
			wm.ShowDialog(view);
			Shutdown();
		}

		private void SetTheme()
		{
			// PrevHighContrast is set right after so the system-event handler switches theme only
			// when the setting later differs.
			if (AccessibilityHelper.HighContrast)
			{
				AccessibilityHelper.SetHighContrastTheme();
			}
			else
			{
				AccessibilityHelper.SetDefaultTheme();
			}
			// The system-event handler switches only when the setting differs from this one.
			AccessibilityHelper.PrevHighContrast = AccessibilityHelper.HighContrast;
		}

		/// <summary>
		/// Settings are loaded only when access is granted; on denial only non-client editions show
		/// a warning. The filter view model is prepared in both cases.
		/// </summary>
		private void RequestData(bool isClientEdition, bool hasAdminPrivileges)
		{
			_productData = (ProductData)Container.Get<IProductData>();
			_productData.Load(isClientEdition);

			_undeleteMgr = UndeleteManager.GetInstance();

			_settingsManager = (SettingsManager)Container.Get<ISettingsManager>();
			_settingsManager.InitSettingAccess(isClientEdition, hasAdminPrivileges);
			if (!_settingsManager.IsSettingAccessDenied)
			{
				_settingsManager.Load();
			}
			else
			{
				if (!isClientEdition)
				{
					MessageDialog.ShowDialog(Strings.Common_Warning, Strings.MessageDialog_Access_to_settings_denied, null,
						MessageDialogImage.Warning, MessageDialogButtons.Ok, null, null, true);
				}
			}

			var filterViewModel = (FilterViewModel)Container.Get<IFilter>();
			filterViewModel.PrepareToBeShown(isClientEdition);
		}

		private void StartCheckForRequiredDataTimer()
		{
			_requiredDataTimer.Interval = TimeSpan.FromMilliseconds(100);
			// Subscribed once; the lambda keeps this instance alive while the timer runs.
			_requiredDataTimer.Tick += (sender, args) => { CheckForRequiredData(); };
			_startTime = DateTime.Now;
			_requiredDataTimer.Start();
		}

		private void StartCheckServiceIsRunningTimer()
		{
			_checkServiceTimer.Elapsed += (sender, args) => { CheckServiceIsRunning(); };
			// Enabled for every edition except ClientViewer; the Elapsed handler is added once
			// because ShowUI runs once.
			_checkServiceTimer.Enabled = _productData.UndeleteEdition != UndeleteEdition.ClientViewer;
		}

		/// <summary>
		/// The timeout is checked before IsLoaded, so data arriving after 15 s still ends with the
		/// connection error and exit code 2.
		/// </summary>
		private void CheckForRequiredData()
		{
			if ((DateTime.Now - _startTime) > TimeSpan.FromSeconds(WAIT_FOR_PRODUCT_DATA_IN_SECONDS))
			{
				_requiredDataTimer.Stop();
				ShowErrorWithShutdown(ExitCode.CheckForRequiredData, string.Format(Strings.Error_FailedToConnectToService, GetComputerName()));
				return;
			}

			if (!_productData.IsLoaded)
			{
				return;
			}

			// Stopped before the modal dialogs, which pump messages and would otherwise let
			// further ticks re-enter this method.
			_requiredDataTimer.Stop();

			if (_commandAction == CommandAction.ViewVersions)
			{
				HandleViewFileVersions();
				return;
			}
			if (_commandAction == CommandAction.EmptyRecoveryBin)
			{
				HandleEmptyRecoveryBin();
				return;
			}

			// Ticks already run on the UI thread, so InitUI executes synchronously here.
			Dispatcher.Invoke(new Action(InitUI));
		}

		/// <summary>
		/// With ExitCode.None only the error is shown and the application keeps running.
		/// </summary>
		private void ShowErrorWithShutdown(ExitCode exitCode, string message, string details = null)
		{
			ErrorHandler.ShowError(message, details);

			if (exitCode != ExitCode.None)
			{
				CustomShutdown(exitCode);
			}
		}

		private string GetComputerName()
		{
			return _hostName;
		}

		private void ShowUI(object sender, EventArgs eventArgs)
		{
			((DispatcherTimer)sender).Stop();
			StartCheckServiceIsRunningTimer();
			// The shell window becomes visible only after the service poll is armed, and the
			// remote connection starts after that.
			ShowHomeScreen();
			ConnectToHost();
		}

		/// <summary>
		/// With -Host naming another computer, the UI switches to it once the licence check of
		/// that computer allows it; the settings then follow the new computer.
		/// </summary>
		private void ConnectToHost()
		{
			// -Host absent or equal to the local host name (any case) keeps the UI on this
			// computer.
			if (string.Equals(_hostName, AppConstants.LocalHost, StringComparison.OrdinalIgnoreCase))
			{
				return;
			}

			// On failure the error is shown with the result name as details and the UI stays on
			// the current computer.
			_undeleteMgr.RemoteControlManager.OnInitialConnection += (sender, args) =>
			{
				if (args.Result == ConnectionResult.Success)
				{
					_settingsManager.ConnectToComputer(args.NewComputer);
				}
				else
				{
					ErrorHandler.ShowError(string.Format(Strings.Error_FailedToConnectToService, args.NewComputer), args.Result.ToString());
				}
			};
			_undeleteMgr.RemoteControlManager.ConnectToComputer(string.Empty, _hostName);
		}

		private void ShowHomeScreen()
		{
			// Closing the shell ends the process; the Closing handler marks shutdown first so late
			// exceptions and service checks are suppressed.
			ShutdownMode = ShutdownMode.OnMainWindowClose;
			MainWindow.Closing += (sender, args) => { MainWindowClosing(); };
			MainWindow.Visibility = Visibility.Visible;
		}

		private void InitUI()
		{
			PreloadShellView();
			// PreloadShellView stops short, with no main window, when loading settings failed.
			if (_isStarted)
			{
				ShowUI(_requiredDataTimer, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Returns before a MainWindow exists when settings startup failed; _isStarted then stays
		/// false and InitUI shows nothing.
		/// </summary>
		private void PreloadShellView()
		{
			var windowManager = Container.Get<IWindowManager>();
			if (_settingsManager.StartUpFailed)
			{
				return;
			}

			var shellView = Container.Get<IShell>();
			var viewModel = (ShellViewModel)shellView;
			viewModel.Load(_productData, _settingsManager);
			// The window is created here but made visible later by ShowHomeScreen.
			MainWindow = windowManager.ShowWindow(shellView, false);

			// Home, ClientViewer and TrialWithMonitoring all count as the home layout.
			var isHomeEdition = _productData.UndeleteEdition == UndeleteEdition.Home ||
									  _productData.UndeleteEdition == UndeleteEdition.ClientViewer ||
									  _productData.UndeleteEdition == UndeleteEdition.TrialWithMonitoring;
			if (_commandAction == CommandAction.None)
			{
				viewModel.ShowHomePage(isHomeEdition, false);
			}
			else if (_commandAction == CommandAction.EmptyRecoveryBin)
			{
				viewModel.ShowChangeSettings(true);
			}
			else if (_commandAction == CommandAction.Settings)
			{
				viewModel.ShowChangeSettings();
			}
			else if (_commandAction == CommandAction.FileExclusion)
			{
				viewModel.ShowGlobalSettings(GlobalSettingCategory.FileExclusionList);
			}

			_isStarted = true;
		}

		private void CustomShutdown(ExitCode exitCode)
		{
			// Set before Shutdown so the Exit handler and any exceptions raised while closing see
			// the shutdown state.
			_isShuttingDown = true;
			Shutdown((int)exitCode);
		}

		private void MainWindowClosing()
		{
			_isShuttingDown = true;
		}

		private static void OnExit(object sender, ExitEventArgs e)
		{
			PerformShutdownLogic();
		}

		/// <summary>
		/// Polls IsSaving every 250 ms and returns after 3 s even if saving has not finished.
		/// </summary>
		private static void WaitForSaveSettings()
		{
			var now = DateTime.Now;
			while (_settingsManager.IsSaving)
			{
				TimeSpan timeTaken = DateTime.Now - now;
				if (timeTaken > (TimeSpan.FromSeconds(WAIT_FOR_SAVE_SETTINGS_SECONDS)))
				{
					return;
				}
				Thread.Sleep(SHORT_SLEEP_MILLISECONDS);
			}			
		}

		/// <summary>
		/// Runs from the Exit event and from the background-exception handler; the lock release
		/// sits in finally so it happens even when saving or clearing throws.
		/// </summary>
		private static void PerformShutdownLogic()
		{
			try
			{
				// Skipped when settings never loaded, so defaults are not written over stored
				// settings.
				if (_settingsManager != null && _settingsManager.IsLoaded)
				{
					SaveLocalSettings();
					_settingsManager.SaveAll();
				}

				AccessibilityHelper.UnsubscribeSystemEvents();
				LogHelper.Close();

				WaitForSaveSettings();

				// Clear the static caches for CreateRequest Source Data Retrieval tasks
				_undeleteMgr.RequestDeletedFilesConcurrentlyManager.Clear();
				_undeleteMgr.RequestDeletedFilesFromFreeSpaceConcurrentlyManager.Clear();
			}
			catch (Exception ex)
			{
				LogHelper.Log(ex, "Failed to perform shutdown sequence.");
			}
			finally
			{
				// remove lock file that was created during startup and provides single instance functionality
				SingleAppHelper.Release();
			}
		}

		private static void SaveLocalSettings()
		{
			LogHelper.Log(LogLevel.Inner, "Saving Undelete UI settings...");
			try
			{
				// Persists Settings.Default, including the cleared UpgradeRequired flag.
				Settings.Default.Save();
			}
			catch (Exception ex)
			{
				LogHelper.Log(ex, "Failed to save local user settings.");
			}
		}

		/// <summary>
		/// Every exception is marked handled so the UI keeps running, except that one raised before
		/// the shell is up ends the process with code 101.
		/// </summary>
		protected void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			// During shutdown, exceptions are neither shown nor logged, but they are still marked
			// handled.
			if (_isShuttingDown)
			{
				e.Handled = true;
				return;
			}

			try
			{
				ErrorHandler.LogException(e.Exception, "UI thread exception.");
				ErrorHandler.ShowException(e.Exception);

				// Dispatcher exceptions during startup should kill the application.
				if (!_isStarted)
				{
					CustomShutdown(ExitCode.DispatcherStartupException);
				}
			}
			catch (Exception ex)
			{
				// An exception while reporting ends the process with FailedToProcessException
				// (105).
				LogHelper.Log(LogLevel.Error, "OnDispatcherUnhandledException: Failed to process exception: " + ex);
				CustomShutdown(ExitCode.FailedToProcessException);
			}

			e.Handled = true;
		}

		/// <summary>
		/// The exception is always logged; the dialog is skipped during shutdown, but the finally
		/// block still runs PerformShutdownLogic and exits with code 104 on every path.
		/// </summary>
		private void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			try
			{
				var ex = (Exception)e.ExceptionObject;

				ErrorHandler.LogException(ex, "Background thread exception.");

				if (_isShuttingDown)
				{
					return;
				}

				ErrorHandler.ShowExceptionOnUIThread(ex, string.Format(Strings.Error_BackgroundException, Strings.ProductName));
			}
			catch (Exception ex)
			{
				LogHelper.Log(LogLevel.Error, "CurrentDomainOnUnhandledException: Failed to process exception: " + ex);
			}
			finally
			{
				PerformShutdownLogic();
				Environment.Exit((int)ExitCode.UnhandledBackgroundException);
			}
		}

		/// <summary>
		/// Picks the minimum width by UI culture prefix: "de-AT" uses MinWidth_de, while "pt-BR" or
		/// any other language falls back to MinWidth_en.
		/// </summary>
		private void SetCultureSettings()
		{
			// Adjust the minimal width of the windows.
			string uiculture = Thread.CurrentThread.CurrentUICulture.Name;
			AppConstants.WINDOW_MIN_WIDTH =
				uiculture.StartsWith("de") ? Settings.Default.MinWidth_de :
				uiculture.StartsWith("es") ? Settings.Default.MinWidth_es :
				uiculture.StartsWith("fr") ? Settings.Default.MinWidth_fr :
				uiculture.StartsWith("it") ? Settings.Default.MinWidth_it : Settings.Default.MinWidth_en;
		}


		/// <summary>
		/// Runs on the timer thread. A stopped service, other than StartPending, pauses the timer
		/// and shows the dialog synchronously; the dialog re-arms the timer after it is dismissed.
		/// </summary>
		private void CheckServiceIsRunning()
		{
			if (_isShuttingDown)
			{
				_checkServiceTimer.Enabled = false;
				return;
			}

			try
			{
				using var serviceController = new ServiceController();
				// Always checks the local machine, whatever -Host named.
				serviceController.MachineName = "localhost";
				serviceController.ServiceName = SERVICE_NAME;

				if (serviceController.Status == ServiceControllerStatus.Running)
				{
					_notifyUserServiceNotRunning = true;
				}
				else
				{
					if (_notifyUserServiceNotRunning &&
						 serviceController.Status != ServiceControllerStatus.StartPending)
					{
						_checkServiceTimer.Enabled = false;
						_notifyUserServiceNotRunning = false;
						Dispatcher.Invoke(new Action(ShowServiceIsNotRunningDialog));
					}
				}
			}
			catch (InvalidOperationException)
			{
				// Logged once: the flag stays false until the service is seen running.
				if (_notifyUserServiceNotRunning)
				{
					LogHelper.Log(LogLevel.Error, "Undelete Service is not installed or insufficient permissions to check status.");
				}
				_notifyUserServiceNotRunning = false;
			}
			catch (Exception ex)
			{
				LogHelper.Log(ex, "Checking service state failed.");
			}
		}

		private void ShowServiceIsNotRunningDialog()
		{
			MessageDialog.ShowDialog(MessageDialog.DefaultTitle, Strings.Error_UndeleteServiceIsNotRunning, null,
				MessageDialogImage.Error, MessageDialogButtons.Ok);
			// Re-armed only after the user dismisses the dialog, so dialogs never stack.
			_checkServiceTimer.Enabled = true;
		}

		[Conditional("DEBUG")]
		private void DebugSetCulture()
		{
			// Env var COMPLUS_ForceEnglishUsingMUI=1 is also needed.
			string cultureName = System.Globalization.CultureInfo.CurrentUICulture.Name;
			System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo(cultureName);
			System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.GetCultureInfo(cultureName);
		}
	}
}
