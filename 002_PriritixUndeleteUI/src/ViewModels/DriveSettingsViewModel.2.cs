using Priritix.Undelete.UI.ViewModels.UndeleteService;
using Priritix.Undelete.UI.Framework;
using Priritix.Undelete.UI.Utilities;

namespace Priritix.Undelete.UI.ViewModels
{
    public enum DriveSettingCategory
    {
        /// <summary>
        /// Numbering starts at 0 and runs without gaps, so each value can serve as a sequential
        /// index.
        /// </summary>
        RecoveryBin = 0,
        FreeSpacePercentage = 1,
        TotalDiskSpacePercentage = 2,
        AutoPurgeOlderFiles = 3,
        FilesDeletedOnMacShares = 4,
        WipeFreeSpace = 5,
        SecureDelete = 6,
    }

    internal enum WipeStatus
    {
        /// <summary>
        /// Unknown is 0, so a status that was never assigned reads as Unknown rather than as
        /// NotWiping.
        /// </summary>
        Unknown = 0,
        InProgress = 1,
        InProgressOnAnotherDrive = 2,
        NotWiping = 3,
    }
}
