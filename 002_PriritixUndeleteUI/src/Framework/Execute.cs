using System;
using System.Windows.Threading;

namespace Priritix.Undelete.UI.Framework
{
    /// <summary>
    /// Runs work on the UI thread. Until InitializeWithDispatcher has run, an action runs on the
    /// calling thread. A null action is ignored.
    /// </summary>
    public static class Execute
    {
        private static Action<Action> _executor = action => action();

        /// <summary>
        /// Binds to the dispatcher of the calling (UI) thread. Calls from other threads wait until
        /// the UI thread has run the action.
        /// </summary>
        public static void InitializeWithDispatcher()
        {
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            _executor = action =>
            {
                if (dispatcher.CheckAccess())
                    action();
                else
                    dispatcher.Invoke(action);
            };
        }

        public static void OnUIThread(Action action)
        {
            if (action != null)
            {
                _executor(action);
            }
        }
    }
}
