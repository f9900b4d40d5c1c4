namespace Priritix.Undelete.UI.ViewModels
{
    /// <summary>
    /// Receives the chosen destination as a string.
    /// </summary>
    public delegate void RestoreToAnotherLocationCallback(string destination);

    public interface IRestoreFileScreen
    {
        /// <summary>
        /// Perform events that should occur when the local or remote state has changed.
        /// This is used when switching between the networks, changing the Save, or the
        /// communication state with the remote computer has changed
        /// </summary>
        void RefreshRestoreControls();

        #region Properties
        /// <summary>
        /// Read-only here, so implementers choose where the value comes from.
        /// </summary>
        bool OpenAfterRestore { get; }
        #endregion



        /// <summary>
        /// This method is used to notify user interface components that all
        /// public properties have changed.  Useful when processing XML based
        /// content changes
        /// </summary>
        void NotifyAllPropertiesChange();

        /// <summary>
        /// Cleans up the list of deleted files
        /// </summary>
        /// <param name="file"></param>
        void RemoveItemFromDeletedFiles(DeletedFileViewModel file);

        /// <summary>
        /// source identifies the item whose restore just finished.
        /// </summary>
        void OnRestoreOperationComplete(string source);
    }
}
