/*
 * Lists per-drive setting categories with explicit values 0 to 6, from the recovery bin to secure
 * delete.
 */
using Priritix.Undelete.UI.Framework;

namespace Priritix.Undelete.UI.ViewModels
{
    public enum DriveSettingCategory
    {
        RecoveryBin = 0,
        FreeSpacePercentage = 1,
        TotalDiskSpacePercentage = 2,
        AutoPurgeOlderFiles = 3,
        FilesDeletedOnMacShares = 4,
        WipeFreeSpace = 5,
        SecureDelete = 6,
    }
}
