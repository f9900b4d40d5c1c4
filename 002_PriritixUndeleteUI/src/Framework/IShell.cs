/*
 * Declares what a shell must do: activate a screen, answer whether it may close, and hold a busy
 * flag.
 */
namespace Priritix.Undelete.UI.Framework
{
    public interface IShell
    {
        bool CanClose();
        void ActivateItem(IScreen screen);

        bool IsBusy {
            get;
            set;
        }

    }
}
