namespace Priritix.Undelete.UI.ViewModels
{
    using System.ComponentModel.Composition;

    using Priritix.Undelete.UI.Contracts;
    using Priritix.Undelete.UI.Framework;

    public class ChangeSettingsChildViewModel : ChildScreen
    {
        public ChangeSettingsChildViewModel(IScreen parent) : base(parent)
        {
        }
    }

    /// <summary>
    /// The settings screen: the drives and the common recovery bin, each with a button to its own
    /// settings, and emptying all recovery bins, whose progress the child screen shows.
    /// </summary>
    [Export(typeof(IChangeSettings))]
    public class ChangeSettingsViewModel : CommonActionsViewModelBase, IChangeSettings
    {
        public ChangeSettingsViewModel()
        {
            ChildScreen = new ChangeSettingsChildViewModel(this);
        }

        public DriveCollectionViewModel Drives
        {
            get { return SettingsManager.Drives; }
        }

        public DriveViewModel CommonBinSettings
        {
            get { return SettingsManager.CommonBinSettings; }
        }

        public bool UseCommonRecoveryBin
        {
            get { return SettingsManager.GlobalSettings.UseCommonRecoveryBin; }
        }

        public override void Activate()
        {
            // The drives may have been reloaded since the screen was last shown.
            NotifyAllPropertiesChange();
        }

        public void ShowDriveSettings(DriveViewModel drive)
        {
            var driveSettings = (DriveSettingsViewModel)Container.Get<IDriveSettings>();
            driveSettings.DriveViewModel = drive;
            Shell.ActivateItem(driveSettings);
        }
    }
}
