/*
 * Lists global setting categories, numbered explicitly 0 to 8, covering recovery bin layout and
 * sizing, zero-length files, deletion confirmation, file versions, exclusions and application
 * filtering.
 */
using System.Windows;
using Priritix.Undelete.UI.DataInterface;
using Priritix.Undelete.UI.Framework; 

namespace Priritix.Undelete.UI.ViewModels
{
    #region Enums
    public enum GlobalSettingCategory
    {
        CommonVsIndividualRecoveryBins = 0,
        FixedOrAutoSizedRecoveryBins = 1,
        OptionsForFixedSizedBins = 2,
        ZeroLengthFiles = 3,
        SourceDeleteEntireMachine = 4,
        ConfirmDeletions = 5,
        FileVersions = 6,
        FileExclusionList = 7,
        ApplicationFilter = 8
    }
    #endregion
}
