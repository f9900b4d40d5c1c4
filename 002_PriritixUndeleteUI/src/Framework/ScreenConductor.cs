using System;
using System.Linq.Expressions;
using System.Windows.Threading;
using Priritix.Logging;
using Priritix.Undelete.UI.ViewModels;

namespace Priritix.Undelete.UI.Framework
{
    /// <summary>
    /// Use for association between multiple RightScreen screens 
    /// </summary>
    public class ScreenConductor : ViewModelBase, IShell
    {
        private IScreen _activeItem;
        private readonly IChildScreen _nullChildScreen;
        private IChildScreen _childScreen;

        /// <summary>
        /// A DispatcherTimer ticks on the UI thread, so AfterActivate runs there.
        /// </summary>
        private readonly DispatcherTimer _timer = new DispatcherTimer();

        public ScreenConductor()
        {
            _nullChildScreen = new NullChildScreenViewModel(new NullDkScreenViewModel());
            // Polls every 250 ms.
            _timer.Interval = new TimeSpan(0, 0, 0, 0, 250);
            _timer.Tick += TimerOnTick;
            // Enabled from construction. Ticks do nothing until an active screen has a loaded
            // view.
            _timer.IsEnabled = true;
        }

        #region Screen Maintenance Timer
        /// <summary>
        /// Fired by .25 second timer. used to let the active screen become loaded.
        /// </summary>
        /// <param name="sender">Internal ActiveItem</param>
        /// <param name="eventArgs">Screen State</param>
        private void TimerOnTick(object sender, EventArgs eventArgs)
        {
            // Keeps polling until the view is loaded. Stopping the timer makes AfterActivate run
            // once per activation.
            if (_activeItem == null || !_activeItem.IsViewLoaded) return;
            
            _timer.Stop();
            _activeItem.AfterActivate();
        }
        #endregion

        #region Screen Handling

        /// <summary>
        /// Always contains current active screen.
        /// </summary>
        public IScreen ActiveItem
        {
            get { return _activeItem; }
            set { ActivateItem(value); }
        }

        /// <summary>
        /// Always contains current child screen.
        /// </summary>
        public IChildScreen ChildScreen
        {
            get { return _childScreen; }
            set
            {
                // Null is replaced by the placeholder, so bindings never see a null child screen.
                _childScreen = value ?? _nullChildScreen;
                NotifyOfPropertyChange(() => ChildScreen);
            }
        }

        /// <summary>
        /// Right screen handling
        /// </summary>
        /// <param name="screen">Right screen view model</param>
        public void ActivateItem(IScreen screen)
        {
            // if value is null, abort
            if (screen == null)
                return;

            // if screen already current value, call its ReActivate method 
            if (screen.Equals(_activeItem))
            {
                // This path skips the close check, deactivation and AfterActivate.
                screen.OnReactivation();
                return;
            }

            // If our active item can't close, abort
            if (_activeItem != null && !_activeItem.CanClose())
                return;

            // call Deactivate on the screen being pushed off
            if (_activeItem != null)
                _activeItem.IsActive = false;

            // attach child and existing child
            ChildScreen = screen.ChildScreen;

            LogHelper.Log(LogLevel.DEBUG_0, String.Format(">>> Activating Screen: {0}", screen.GetType()));

            // attach screen, activate
            screen.IsActive = true;
            // IsActive is set before Activate, and _activeItem changes only afterwards, so
            // ActiveItem still returns the old screen during Activate.
            screen.Activate();

            // set current and notify
            _activeItem = screen;
            NotifyOfPropertyChange(() => ActiveItem);

            // Restarted on every activation, so each newly activated screen gets AfterActivate
            // once its view loads.
            _timer.Start();
        }
        #endregion


        #region Busy Tracking

        public bool IsBusy { get; set; }
        
        #endregion
        
        public virtual bool CanClose()
        {
            // The conductor itself never blocks closing.
            return true;
        }
    }
}
