/*
 * Builds the wording for a confirmation dialog before files are restored or deleted, and is
 * exported through MEF as IRestoreOrDeleteConfirmation. The caller sets the flags and file count,
 * and each text property rebuilds its string from resources every time it is read.
 */
using Priritix.Undelete.UI.Contracts;
using Priritix.Undelete.UI.Framework;
using Priritix.Undelete.UI.Properties;
using System.ComponentModel.Composition;
using System.Windows;
using Microsoft.Win32;

namespace Priritix.Undelete.UI.ViewModels
{
    [Export(typeof(IRestoreOrDeleteConfirmation))]
    public class RestoreOrDeleteConfirmationViewModel : DkScreen, IRestoreOrDeleteConfirmation
    {
        public bool ShouldProceed { get; set; }
        public bool IsRestoring { get; set; }
        /// <summary>
        /// Fills the numeric placeholder of FilesSelectedMessage.
        /// </summary>
        public int NumFiles { get; set; }
        public bool IsFromRecoveryBin { get; set; }
        public RestoreOrDeleteConfirmationViewModel()
        {
        }

        public string ConfirmationTitle
        {
            get
            {
                return IsRestoring ? Strings.RestoreOrDeleteWarningView_RestoreTitle : Strings.RestoreOrDeleteWarningView_DeleteTitle;
            }
        }

        public string FilesSelectedMessage
        {
            get
            {
                // IsRestoring picks the restore or the delete format, so NumFiles 3 with
                // IsRestoring true gives the restore wording with 3 inserted.
                string filesSelectedMessageSrc = IsRestoring ? Strings.RestoreOrDeleteWarningView_FilesSelectedMessageRestore : Strings.RestoreOrDeleteWarningView_FilesSelectedMessageDelete;
                return string.Format(filesSelectedMessageSrc, NumFiles);
            }
        }

        public string WarningMessage
        {
            get
            {
                string warningMessageSrc = IsRestoring ? Strings.RestoreOrDeleteWarningView_RestoreWarning : Strings.RestoreOrDeleteWarningView_DeleteWarning;
                // The source location wording fills the warning's placeholder, so both flags
                // together choose one of four warnings.
                string fromSpot = IsFromRecoveryBin ? Strings.RestoreOrDeleteWarningView_RecoveryBin : Strings.RestoreOrDeleteWarningView_FreeSpace;
                return string.Format(warningMessageSrc, fromSpot);
            }
        }
    }
}
