using System.ComponentModel.Composition;
using Priritix.Undelete.UI.Contracts;
using Priritix.Undelete.UI.Framework;
using Priritix.Undelete.UI.Properties;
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
            NotifyOfPropertyChange(() => Title);
        }

        public string Title
        {
            get
            {
                string edition = _productData == null ? string.Empty : _productData.UndeleteEditionText;
                return string.IsNullOrEmpty(edition) ? Strings.ProductName : Strings.ProductName + AppConstants.SpaceDashSpace + edition;
            }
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
            Show(home);
        }

        public void ShowRecoverFiles()
        {
            ShowHomePage(false, false);
        }

        public void ShowDigDeeper()
        {
            Show((IScreen)Container.Get<IDigDeeperResults>());
        }

        public void ShowChangeSettings()
        {
            Show((IScreen)Container.Get<IChangeSettings>());
        }

        /// <summary>
        /// Shows the change-settings screen and, when asked, starts emptying every recovery bin.
        /// </summary>
        public void ShowChangeSettings(bool emptyRecoveryBins)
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
            Show(globalSettings);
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
        /// Screens can be switched unless Dig Deeper is restoring files; it refreshes the menu when
        /// a restore starts and ends.
        /// </summary>
        public bool CanNavigate
        {
            get
            {
                var digDeeper = ActiveItem as DigDeeperResultsViewModel;
                return digDeeper == null || digDeeper.IsNotRestoring;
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

        private void Show(IScreen screen)
        {
            ActivateItem(screen);
            RefreshMainMenu();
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
