using System.ComponentModel.Composition;
using Priritix.Undelete.UI.Contracts;
using Priritix.Undelete.UI.Framework;
using Priritix.Undelete.UI.Utils;

namespace Priritix.Undelete.UI.ViewModels
{
    /// <summary>
    /// The main window: conducts the screens, holds the status line that screens write, and offers
    /// the main menu. Menu items are methods that ShellView's named menu items call by convention,
    /// each enabled by its Can property.
    /// </summary>
    [Export(typeof(IShell))]
    public class ShellViewModel : ScreenConductor
    {
        private ProductData _productData;
        private SettingsManager _settingsManager;
        private string _statusLineText;
        private string _statusLineDetails;

        public void Load(ProductData productData, SettingsManager settingsManager)
        {
            _productData = productData;
            _settingsManager = settingsManager;
            // Settings can arrive after the window opened, and access can change with the computer.
            _settingsManager.Loaded += RefreshMainMenu;
            _settingsManager.MainMenuStateChanged += RefreshMainMenu;
        }

        public string StatusLineText
        {
            get { return _statusLineText; }
        }

        public string StatusLineDetails
        {
            get { return _statusLineDetails; }
        }

        public void SetStatusLine(string text, string details)
        {
            _statusLineText = text;
            _statusLineDetails = details;
            NotifyOfPropertyChange(() => StatusLineText);
            NotifyOfPropertyChange(() => StatusLineDetails);
        }

        /// <summary>
        /// Shows the recovery bin; the second argument asks the home screen to open the
        /// connect-to-share dialog once it is shown.
        /// </summary>
        public void ShowHomePage(bool isHomeEdition, bool showConnectToNetworkShare)
        {
            var home = (RecoverFilesViewModel)Container.Get<IHome>();
            home.ShowConnectToNetworkShareOnActivate = showConnectToNetworkShare;
            home.PrepareToBeShown();
            ActivateItem(home);
        }

        public void ShowRecoverFiles()
        {
            ShowHomePage(false, false);
        }

        public void ShowDigDeeper()
        {
            ActivateItem((IScreen)Container.Get<IDigDeeperResults>());
        }

        public void ShowChangeSettings()
        {
            ActivateItem((IScreen)Container.Get<IChangeSettings>());
        }

        /// <summary>
        /// Shows the change-settings screen and, when asked, starts emptying every recovery bin.
        /// </summary>
        public void ShowChangeSettings2(bool emptyRecoveryBins)
        {
            ShowChangeSettings();
            if (emptyRecoveryBins)
            {
                ((ChangeSettingsViewModel)Container.Get<IChangeSettings>()).EmptyAllRecoveryBins();
            }
        }

        public void ShowGlobalSettings()
        {
            ShowGlobalSettings(GlobalSettingCategory.CommonVsIndividualRecoveryBins);
        }

        public void ShowGlobalSettings(GlobalSettingCategory category)
        {
            var globalSettings = (GlobalSettingsViewModel)Container.Get<IGlobalSettings>();
            globalSettings.SelectedCategory = category;
            ActivateItem(globalSettings);
        }

        public void EmptyAllRecoveryBins()
        {
            Container.Get<IWindowManager>().ShowDialog(Container.Get<IEmptyRecoveryBin>());
        }

        public void ShowAbout()
        {
            Container.Get<IWindowManager>().ShowDialog(Container.Get<IAboutUndelete>());
        }

        public void ShowHelp()
        {
            AppHelper.ShowHelp();
        }

        /// <summary>
        /// Screens can be switched while the active screen is idle, that is not searching or
        /// restoring.
        /// </summary>
        public bool CanNavigate
        {
            get
            {
                var active = ActiveItem as IRestoreFileScreen;
                var recoverFiles = ActiveItem as RecoverFilesViewModel;
                var digDeeper = ActiveItem as DigDeeperResultsViewModel;
                return active == null || (recoverFiles != null && recoverFiles.IsIdle) || (digDeeper != null && digDeeper.IsIdle);
            }
        }

        public bool CanShowRecoverFiles
        {
            get { return CanNavigate; }
        }

        public bool CanShowDigDeeper
        {
            get { return CanNavigate; }
        }

        /// <summary>
        /// The settings screens need settings that were loaded and may be changed.
        /// </summary>
        public bool CanShowChangeSettings
        {
            get { return CanNavigate && _settingsManager != null && !_settingsManager.IsSettingAccessDenied && _settingsManager.IsLoaded; }
        }

        public bool CanShowGlobalSettings
        {
            get { return CanShowChangeSettings; }
        }

        public bool CanEmptyAllRecoveryBins
        {
            get { return CanNavigate && _settingsManager != null && !_settingsManager.IsSettingAccessDenied; }
        }

        public void RefreshMainMenu()
        {
            NotifyOfPropertyChange(() => CanNavigate);
            NotifyOfPropertyChange(() => CanShowRecoverFiles);
            NotifyOfPropertyChange(() => CanShowDigDeeper);
            NotifyOfPropertyChange(() => CanShowChangeSettings);
            NotifyOfPropertyChange(() => CanShowGlobalSettings);
            NotifyOfPropertyChange(() => CanEmptyAllRecoveryBins);
        }
    }
}
