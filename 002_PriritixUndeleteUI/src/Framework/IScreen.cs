namespace Priritix.Undelete.UI.Framework
{
    public interface IScreen
    {
        /// <summary>
        /// Activates the logical instance of the view represented by this interface
        /// </summary>
        void Activate();

        /// <summary>
        /// Runs as a separate step after Activate.
        /// </summary>
        void AfterActivate();

        /// <summary>
        /// Kept separate from Activate for a screen that is being shown again.
        /// </summary>
        void OnReactivation();

        bool CanClose();
        void TryClose();

        bool IsActive {
            get; set; }
        bool IsViewLoaded {
            get; set; }

        /// <summary>
        /// Get-only; the screen exposes this child but callers cannot replace it.
        /// </summary>
        IChildScreen ChildScreen {
            get; }
    }
}
