using System;
using System.Threading;
using System.Windows.Threading;
using Priritix.Undelete.UI.DataInterface;
using Priritix.Undelete.UI.Framework;

namespace Priritix.Undelete.UI.ViewModels
{
    /// <summary>
    /// The ViewModel responsible for examining the status of wipe free space on a drive, starting it and
    /// canceling it.
    /// </summary>
    public class WipeFreeSpaceViewModel
    {
        private readonly RequestWipeFreeSpace _requestStartWipe;
        private readonly RequestWipeFreeSpaceProgress _requestWipeProgress;
        private readonly RequestCancelWipeFreeSpace _requestCancelWipe;
        private WipeStatus _currentWipeStatus;
        private readonly DispatcherTimer _progressTimer;
        private DriveViewModel _currentDrive;
        private string _currentComputer;
        private UInt64 _JobId;

        public WipeFreeSpaceViewModel()
        {
            var undeleteManager = UndeleteManager.GetInstance(); 
            _progressTimer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 1) };
            _progressTimer.Tick += OnProgressTimerTick;

            _requestStartWipe = undeleteManager.RequestWipeFreeSpaceManager;
            _requestWipeProgress = undeleteManager.RequestWipeFreeSpaceProgressManager;
            _requestCancelWipe = undeleteManager.RequestCancelWipeFreeSpaceManager;

            _requestWipeProgress.OnUpdatedData += HandleWipeProgress;
        }

        /// <summary>
        /// Registers that the user has selected the given drive from the drive selection UI in the settings.
        /// </summary>
        /// <param name="drive">The drive.</param>
        /// <exception cref="System.Exception">Only one drive may be registered with WipeFreeSpaceViewModel at a time</exception>
        public void RegisterDrive(DriveViewModel drive)
        {
            // Only one drive is tracked at a time; DeregisterDrive is the only place that clears
            // it, so it must be called before registering another drive.
            if(_currentDrive != null)
            { throw new Exception("Only one drive may be registered with WipeFreeSpaceViewModel at a time"); }

            _currentDrive = drive;
            _currentComputer = drive.ComputerDisplayName;
            // Unknown makes both CanStartWiping and IsWipeInProgress false until the first
            // progress reply sets a real status.
            _currentWipeStatus = WipeStatus.Unknown;
            _canceled = false;
            _starting = false;

            // A single progress query finds out whether a wipe is already running; the timer is
            // not started here, and HandleWipeProgress starts it if a wipe is reported.
            _requestWipeProgress.PerformRequest(string.Empty);
        }

        /// <summary>
        /// Starts wiping free space of the selected drive.
        /// </summary>
        public void StartWipe()
        {
            // Only a missing drive or a wipe already on this drive blocks a start; Unknown and
            // InProgressOnAnotherDrive do not.
            if(_currentDrive == null || _currentWipeStatus == WipeStatus.InProgress) { return; }

            _requestStartWipe.PerformRequest(_currentDrive.DisplayName, string.Empty);
            // _starting reports a wipe in progress until the next progress reply clears it,
            // whatever that reply says.
            _starting = true;
            _progressTimer.Start();
            _currentDrive.NotifyOfWipeStateChange();
        }

        /// <summary>
        /// Cancels wipe free space for the currently selected drive.
        /// </summary>
        public void CancelWipe()
        {
            // The job id sent here is the one taken from the latest progress entry for this drive,
            // so a cancel is only possible after a reply has arrived.
            if(_currentWipeStatus != WipeStatus.InProgress) { return; }

            _canceled = true;
            _requestCancelWipe.PerformRequest(_JobId, string.Empty);
        }

        /// <summary>
        /// Fires every second while enabled; each answer comes back through HandleWipeProgress.
        /// </summary>
        private void OnProgressTimerTick(object sender, EventArgs args)
        { _requestWipeProgress.PerformRequest(string.Empty); }

        /// <summary>
        /// Tells this object that the view is no longer interested in the selected drive.
        /// </summary>
        public void DeregisterDrive()
        {
            _currentDrive = null;
            if (_progressTimer.IsEnabled)
            { _progressTimer.Stop(); }
            _currentWipeStatus = WipeStatus.Unknown;
        }

        /// <summary>
        /// Gets a value indicating whether a wipe is in progress.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is wipe in progress; otherwise, <c>false</c>.
        /// </value>
        public bool IsWipeInProgress
        { 
            get
            {
                return _currentWipeStatus == WipeStatus.InProgress || _starting;
            }            
        }

        /// <summary>
        /// Gets a value indicating whether this instance can start wiping.
        /// </summary>
        public bool CanStartWiping
        { get { return _currentWipeStatus == WipeStatus.NotWiping && !_starting; } }

        private string _driveWithWipeInProgress;

        /// <summary>
        /// Gets the drive with wipe in progress.
        /// </summary>
        /// <value>
        /// The drive with wipe in progress.
        /// </value>
        public string DriveWithWipeInProgress
        {
            get { return _driveWithWipeInProgress; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is currently wiping another drive.
        /// </summary>
        public bool IsCurrentlyWipingAnotherDrive
        { get { return _currentWipeStatus == WipeStatus.InProgressOnAnotherDrive; } }


        private bool _canceled;
        private bool _starting;
        private void HandleWipeProgress(object sender, UndeleteRequestResponseArgs args)
        {
            // The reply is handled on the UI thread because it changes the timer and the drive
            // view model.
            Execute.OnUIThread(() =>
                {
                    // A reply that arrives after the drive was deregistered has no drive to update.
                    if (_currentDrive == null) { return; }

                    _starting = false;

                    WipeProgressInfo progressInfo = null;
                    var isAnotherDriveWiping = false;
                    _driveWithWipeInProgress = string.Empty;

                    // Output is shared with the request object, so it is only read under its lock.
                    lock (_requestWipeProgress.Lock)
                    {
                        foreach (var info in _requestWipeProgress.Output)
                        {
                            // Entries with no volume and automatic entries never count. The loop
                            // stops at this drive's entry, so entries after it are not checked:
                            // with current C and output [D, C], both flags are set and the status
                            // is InProgress.
                            if (!string.IsNullOrEmpty(info.Volume) && info.Volume != _currentDrive.DisplayName && !info.IsAutomatic)
                            {
                                _driveWithWipeInProgress = info.Volume;
                                isAnotherDriveWiping = true;
                            }
                            if (info.Volume == _currentDrive.DisplayName && !info.IsAutomatic)
                            {
                                progressInfo = info;
                                break;
                            }
                        }
                    }

                    var oldWipeStatus = _currentWipeStatus;

                    if (isAnotherDriveWiping)
                    { _currentWipeStatus = progressInfo != null ? WipeStatus.InProgress : WipeStatus.InProgressOnAnotherDrive; }
                    else
                    { _currentWipeStatus = progressInfo != null ? WipeStatus.InProgress : WipeStatus.NotWiping; }

                    // Update the view if the state has changed...
                    if (_currentWipeStatus != oldWipeStatus)
                    { _currentDrive.NotifyOfWipeStateChange(); }

                    // Inform the Drive object about its new state.
                    if (progressInfo != null)
                    {
                        _JobId = progressInfo.WipeJobId;
                        _currentDrive.OnWipeProgress(progressInfo);
                    }

                    // Turn on/off timer so we go into progress mode...
                    if ((oldWipeStatus != WipeStatus.InProgress && _currentWipeStatus == WipeStatus.InProgress)
                        || isAnotherDriveWiping)
                    {
                        if (!_progressTimer.IsEnabled)
                        { _progressTimer.Start(); }
                    }

                    // This drive's wipe has ended. Shutdown the timer, which causes the progress to
                    // go away, unless another drive is still being wiped...
                    if (oldWipeStatus == WipeStatus.InProgress && _currentWipeStatus != WipeStatus.InProgress)
                    {
                        if (_progressTimer.IsEnabled && _currentWipeStatus == WipeStatus.NotWiping)
                        { _progressTimer.Stop(); }

                        _currentDrive.OnWipeComplete(_canceled);

                        _JobId = 0;
                        _canceled = false;
                    }
                });
        }
    }

    /// <summary>
    /// Unknown is the state after register or deregister and before the first progress reply.
    /// </summary>
    public enum WipeStatus
    {
        Unknown,
        InProgress,
        InProgressOnAnotherDrive,
        NotWiping
    }
}
