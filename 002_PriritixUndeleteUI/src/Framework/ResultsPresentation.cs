using System;

namespace Priritix.Undelete.UI.Framework
{
    /// <summary>
    /// A couple of helper statics used when dealing with IResults.
    /// </summary>
    public static class Show
    {
        public static BusyResult Busy()
        {
            return new BusyResult(true);
        }

        public static BusyResult NotBusy()
        {
            return new BusyResult(false);
        }

        /// <summary>
        /// Show a screen as part of a result set.
        /// </summary>
        /// <typeparam name="T">The type of shell.</typeparam>
        /// <returns></returns>
        public static ShowScreenResult<T> Screen<T>() where T : IScreen
        {
            // A new result is returned on each call. The screen is resolved only when the result
            // executes.
            return new ShowScreenResult<T>();
        }
    }

    /// <summary>
    /// An IResult that displays a screen.
    /// </summary>
    /// <typeparam name="T">The type of screen.</typeparam>
    public class ShowScreenResult<T> : IResult where T : IScreen
    {
        public event EventHandler Completed = (sender, e) => { };
        private Action<T> _configruation;

        /// <summary>
        /// Configures the screen before displaying it.
        /// </summary>
        /// <param name="configuration">A means for configuring the screen to be displayed.</param>
        /// <returns></returns>
        public ShowScreenResult<T> Configured(Action<T> configuration)
        {
            _configruation = configuration;
            // Returns itself, so configuration can be chained after Show.Screen<T>().
            return this;
        }

        public void Execute()
        {
            // The shell and screen are resolved from Container at execution time, not when the
            // result is built.
            var shell = Container.Get<IShell>();
            var screen = Container.Get<T>();

            // Configuration runs before activation, so the screen already has its settings when
            // Activate is called.
            if (_configruation != null)
                _configruation(screen);

            shell.ActivateItem(screen);
            // Completed is raised right after ActivateItem, even when the current screen refused
            // to close and nothing switched.
            Completed(this, EventArgs.Empty);
        }
    }
}
