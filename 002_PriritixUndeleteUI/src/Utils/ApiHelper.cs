/*
 * Runs an action on a background task and watches it from a second task for up to 30 seconds.
 * PerformRequest returns without waiting. If the action is still running at the timeout, the
 * watcher logs a warning; if the action faulted, the watcher tags each exception with the request
 * description, logs it and shows a generic error on the UI thread. A timed-out action keeps
 * running, since nothing cancels it.
 */
using Priritix.Logging;
using Priritix.Undelete.UI.Properties;
using System;
using System.Threading.Tasks;

namespace Priritix.Undelete.UI.Utils
{
    public class ApiHelper
    {
        /// <summary>
        /// Timeout period in sec for a API request
        /// </summary>
        private const int TIMEOUT_SECONDS = 30;
        private const int TIMEOUT_MILLISECONDS = TIMEOUT_SECONDS * 1000;
        /// <summary>
        /// Use for calling async API functions
        /// </summary>

        private static void PerformRequest(Action action, string msg)
        {
            // The action runs on a thread-pool thread, so any UI work inside it has to be
            // marshalled to the dispatcher.
            Task task = Task.Factory.StartNew(() =>
            {
                LogHelper.Log(LogLevel.DEBUG, string.Format("==> API Request: {0}", msg));
                action.Invoke();
            });

            CheckForTaskTimeout(task, msg);
        }

        private static void DebugTestBackgroundException(string msg)
        {
        }

        /// <summary>
        /// Check if Task timeout
        /// </summary>
        private static void CheckForTaskTimeout(Task task, string msg)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // Wait returns false after 30000 ms without throwing; a fault that happens
                    // after that is not seen by this watcher.
                    if (!task.Wait(TIMEOUT_MILLISECONDS))
                    {
                        LogHelper.Log(LogLevel.WARN, string.Format("*** API request timed out ({0} seconds): {1}", TIMEOUT_SECONDS, msg));
                    }
                }
                catch (AggregateException ae)
                {
                    // A predicate that returns true marks every inner exception as handled, so the
                    // watcher rethrows nothing.
                    ae.Handle(ex =>
                    {
                        // add msg to data
                        ex.Data["Service Request"] = msg;

                        // generic exception
                        ErrorHandler.LogException(ex, "Exception occurred while making request to API: " + msg);
                        ErrorHandler.ShowExceptionOnUIThread(ex, Undelete.UI.Properties.Strings.Error_UnableToPerformRequestToService);

                        return true;
                    });
                }
                catch (Exception ex)
                {
                    // add msg to data
                    ex.Data["Service Request"] = msg;

                    // generic exception
                    ErrorHandler.LogException(ex, "Exception occurred while making request to API: " + msg);
                    ErrorHandler.ShowExceptionOnUIThread(ex, Undelete.UI.Properties.Strings.Error_UnableToPerformRequestToService);
                }
            });
        }

    }
}
