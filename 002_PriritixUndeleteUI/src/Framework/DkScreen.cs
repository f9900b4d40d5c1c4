using System.Linq;
using System.Windows;
using Priritix.Undelete.UI.ViewModels;

namespace Priritix.Undelete.UI.Framework
{
    /// <summary>
    /// Base of every screen the shell conducts or the window manager shows. The hooks do nothing
    /// here; screens override the ones they need.
    /// </summary>
    public class DkScreen : ViewModelBase, IScreen
    {
        private bool _isActive;

        public virtual void Activate()
        {
        }

        public virtual void AfterActivate()
        {
        }

        public virtual void OnReactivation()
        {
        }

        public virtual bool CanClose()
        {
            return true;
        }

        /// <summary>
        /// Closes the windows that show this screen, when it may close.
        /// </summary>
        public void TryClose()
        {
            if (!CanClose())
                return;

            foreach (Window window in Application.Current.Windows.OfType<Window>().ToList())
            {
                if (window.DataContext == this)
                    window.Close();
            }
        }

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                _isActive = value;
                NotifyOfPropertyChange(() => IsActive);
            }
        }

        public bool IsViewLoaded { get; set; }

        public IChildScreen ChildScreen { get; protected set; }

        /// <summary>
        /// The main window's shell, which shows the status line and the main menu.
        /// </summary>
        public ShellViewModel Shell
        {
            get { return Container.Get<IShell>() as ShellViewModel; }
        }

        public virtual void SetStatusLine(string text, string details = null)
        {
            Shell.SetStatusLine(text, details);
        }

        public virtual void Refresh()
        {
        }
    }
}
