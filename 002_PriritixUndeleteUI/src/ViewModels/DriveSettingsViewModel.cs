/*
 * Shows settings for one drive by wrapping a DriveViewModel, which is marked active while this
 * screen holds it. Assigning DriveViewModel refreshes every bound property. Activate calls
 * SetLastSaved on that model, so DriveViewModel must be assigned before activation or Activate
 * throws on null. CanClose saves all settings, deactivates the drive model and never blocks
 * closing. The two wipe-free-space callbacks report progress and the final outcome on the status
 * line.
 */
namespace Priritix.Undelete.UI.ViewModels
{
    using System.ComponentModel.Composition;

    using Priritix.Undelete.UI.Contracts;
    using Priritix.Undelete.UI.Framework;
    using Priritix.Undelete.UI.Properties;

    public class DriveSettingsChildViewModel : ChildScreen
    {
        //Ctor
        public DriveSettingsChildViewModel(IScreen parent) : base(parent)
        {
        }
    }

    [Export(typeof(IDriveSettings))]
    public sealed class DriveSettingsViewModel : DkScreen, IDriveSettings
    {
        #region Member Variables

        readonly SettingsManager _settingsManager;

        DriveViewModel _driveViewModel;

        public DriveSettingsViewModel()
        {
            _settingsManager = (SettingsManager)Container.Get<ISettingsManager>();
            
            ChildScreen = new DriveSettingsChildViewModel(this);
        }

        public DriveViewModel DriveViewModel
        {
            get { return _driveViewModel; }
            set
            {
                _driveViewModel = value;
                _driveViewModel.IsActive = true;

                NotifyAllPropertiesChange();
            }
        }

        public override bool CanClose()
        {
            // Because CanClose always returns true, saving runs on every close attempt.
            _settingsManager.SaveAll();
            _driveViewModel.IsActive = false;
            return true;
        }

        public override void Activate()
        {
            this.DriveViewModel.SetLastSaved();
        }

        public void DriveViewModelOnWipeFreeSpaceStopped(bool wasCanceled)
        {
            if (!wasCanceled)
            {
                SetStatusLine(Strings.DriveSettings_Wipe_Free_Space_completed, null);
            }
            else
            {
                SetStatusLine(Strings.DriveSettings_Wipe_Free_Space_canceled, null);
            }

            NotifyAllPropertiesChange();
        }

        public void DriveViewModelOnWipeFreeSpaceProgress(int i)
        {
            // The {0:0} format prints the integer with no decimals, so 42 is shown as "42%".
            SetStatusLine(string.Format("{0:0}%", i), null);
        }

        #endregion //Public APIs
    }
}
