/*
 * Declares what an activation shell must do: show status or activation screens, gate closing,
 * quit, and continue afterwards.
 */
namespace Priritix.Undelete.UI.Contracts
{
    public interface IActivationShell
    {
        void ShowActivationStatus();
        void ShowActivation();
        bool CanCloseActivationWindow();
        void CloseApplication();
        void ShowScreenAfterActivation(bool isCalledFromLicenseProcess);
    }
}
