/*
 * Base screen view model that starts, cancels and tracks emptying every recovery bin through the
 * request manager returned by UndeleteManager.GetInstance(), and exposes busy state and progress
 * for binding. Inheritors reach the settings and the manager through protected accessors. The
 * constructor subscribes to the manager's update event. Each update is moved onto the UI thread.
 * There, the last call raises EmptyingRecoveryBinsCompleted, sets progress to full and shows a
 * completion status. Earlier calls read the manager's Output under its lock and turn the
 * percentage into a 0–1 fraction.
 */
using System;
using Priritix.Logging;
using Priritix.Undelete.UI.Contracts;
using Priritix.Undelete.UI.DataInterface;
using Priritix.Undelete.UI.Framework;
using Priritix.Undelete.UI.Properties;

namespace Priritix.Undelete.UI.ViewModels
{
    // Implement the algorithms to perform these actions in the inheritor.
    public class CommonActionsViewModelBase : DkScreen
    {
        public event Action EmptyingRecoveryBinsCompleted;

        private readonly SettingsManager _settingsManager;
        private readonly RequestEmptyAllRecoveryBins _emptyAllRecoveryBinsManager;
        private bool _isEmptyingRecoveryBins;
        private double _emptyRecoveryBinsPercentComplete;


        public CommonActionsViewModelBase()
        {
            // The container result is cast to the concrete SettingsManager, so any other
            // ISettingsManager implementation throws InvalidCastException here.
            _settingsManager = (SettingsManager)Container.Get<ISettingsManager>();
            _emptyAllRecoveryBinsManager = UndeleteManager.GetInstance().RequestEmptyAllRecoveryBinsManager;
            // The subscription is made once per instance, so this instance receives the manager's
            // updates from construction onward.
            _emptyAllRecoveryBinsManager.OnUpdatedData += EmptyAllRecoveryBinsManagerOnOnUpdatedData;
        }

        protected SettingsManager SettingsManager {get { return _settingsManager; }}
        protected RequestEmptyAllRecoveryBins EmptyAllRecoveryBinsManager{get { return _emptyAllRecoveryBinsManager; }}


        public virtual bool IsEmptyingRecoveryBins
        {
            get { return _isEmptyingRecoveryBins; }
            protected set
            {
                if (value == _isEmptyingRecoveryBins)
                    return;
                _isEmptyingRecoveryBins = value;
                NotifyOfPropertyChange(() => IsEmptyingRecoveryBins);
            }
        }

        public virtual void EmptyAllRecoveryBins()
        {

            // The request targets the computer named in the settings. The busy flag is raised only
            // after the request has been issued.
            _emptyAllRecoveryBinsManager.PerformRequest(_settingsManager.ComputerName);
            IsEmptyingRecoveryBins = true;
            NotifyOfPropertyChange(() => IsEmptyingRecoveryBins);
        }

        public void CancelRecoveryBinsDeletion()
        {
            // The request is cancelled only while a run is active, but the status line is cleared
            // in either case.
            if (IsEmptyingRecoveryBins)
            {
                _emptyAllRecoveryBinsManager.CancelRequest(false);
                IsEmptyingRecoveryBins = false;
            }
            SetStatusLine(string.Empty, null);
        }

        public double EmptyRecoveryBinsPercentComplete
        {
            get { return _emptyRecoveryBinsPercentComplete; }
            // Unlike IsEmptyingRecoveryBins, this setter notifies even when the value is
            // unchanged.
            set
            {
                _emptyRecoveryBinsPercentComplete = value;
                NotifyOfPropertyChange(() => EmptyRecoveryBinsPercentComplete);
            }
        }


        private void EmptyAllRecoveryBinsManagerOnOnUpdatedData(object sender, UndeleteRequestResponseArgs args)
        {
            // Update handling is placed on the UI thread because it changes bound properties and
            // the status line.
            Execute.OnUIThread(() =>
                {
                    if (args.LastCall)
                    {
                        LogHelper.Log(LogLevel.Trace, "--> Empty Bins: Last Call");

                        // The null check skips raising the event when there are no subscribers.
                        if (EmptyingRecoveryBinsCompleted != null)
                            EmptyingRecoveryBinsCompleted();

                        EmptyRecoveryBinsPercentComplete = 1.0;
                        IsEmptyingRecoveryBins = false;
                        SetStatusLine(Strings.ChangeSettingsViewModel_EmptiedAllRecoveryBins, null);

                    }
                    else
                    {
                        bool inProgress;
                        EmptyAllRecoveryBinsProgressInfo info;
                        // The manager's Lock guards Output, so the snapshot and the decisions made
                        // on it stay consistent with the manager's writes.
                        lock (_emptyAllRecoveryBinsManager.Lock)
                        {
                            inProgress = false;
                            info = _emptyAllRecoveryBinsManager.Output;
                            if (info != null)
                                LogHelper.Log(LogLevel.Trace, string.Format("--> Empty Bins: {0} {1}", info.PercentComplete, info.Volume));
                            // A PercentComplete of 40 sets progress to 0.4 and shows the volume
                            // with 40. A null Output or exactly 100 falls through to the block
                            // below, which ends the busy state and clears the status without
                            // changing progress.
                            if (info != null && info.PercentComplete != 100)
                            {
                                EmptyRecoveryBinsPercentComplete = info.PercentComplete/100.0;
                                inProgress = true;
                                SetStatusLine(string.Format(Strings.EmptyAllRecoveryBins_ProgressStatus, info.Volume, info.PercentComplete), null);
                            }

                            if (!inProgress)
                            {
                                IsEmptyingRecoveryBins = false;
                                SetStatusLine(string.Empty, null);
                            }
                        }
                    }
                    
                });
        }
    }
}
