using System.Collections.Generic;

namespace Priritix.Undelete.UI.DataInterface
{
    /// <summary>
    /// The service's protection settings: the machine-wide ones and one DriveSettings per drive.
    /// RequestGetSettings fills it and RequestSaveSettings sends it back.
    /// </summary>
    public class UndeleteSettings
    {
        public bool CommonRecoverBin;
        public bool EnableAllDrives;
        public bool AutoSizeRecoveryBin;
        public bool AutoPurge;
        public bool DisableWhenFull;
        public bool BinFullWarning;
        public bool DoNotSaveZeroLengthFiles;
        public bool EnableBinVirusProtection;
        public bool SecureDeleteBin;
        public bool SecureDeleteMachine;
        public bool ConfirmDeletetion;
        public ulong FixedSizeCommonBinVolumeSize;
        public uint FixedSizeCommonBinRatio;
        public ulong AutoCommonBinVolumeSize;
        public uint AutoCommonBinRatio;
        public bool CommonBinTimedPurge;
        public uint CommonBinPurgeTimePeriod;
        public bool SaveFileVersions;
        public bool EnableFileVersionLimit;
        public uint NumOfFileVersion;
        public string CommonBinPath;
        public uint NumOfSavedVersions;
        public List<string> SavedFileVersionsList = new List<string>();
        public uint NumOfAvailableVersions;
        public List<string> AvailableFileVersionList = new List<string>();
        public uint NumOfDrives;
        public List<DriveSettings> DriveSettings = new List<DriveSettings>();

        /// <summary>
        /// Every machine-wide setting in one line, drives left out, so that two snapshots compare
        /// equal exactly when none of those settings differ.
        /// </summary>
        public string SerializeGlobalSettings()
        {
            return string.Join(";", new object[]
            {
                CommonRecoverBin, EnableAllDrives, AutoSizeRecoveryBin, AutoPurge, DisableWhenFull, BinFullWarning,
                DoNotSaveZeroLengthFiles, EnableBinVirusProtection, SecureDeleteBin, SecureDeleteMachine,
                ConfirmDeletetion, FixedSizeCommonBinVolumeSize, FixedSizeCommonBinRatio, AutoCommonBinVolumeSize,
                AutoCommonBinRatio, CommonBinTimedPurge, CommonBinPurgeTimePeriod, SaveFileVersions,
                EnableFileVersionLimit, NumOfFileVersion, CommonBinPath, NumOfSavedVersions,
                string.Join("|", SavedFileVersionsList), NumOfAvailableVersions, string.Join("|", AvailableFileVersionList)
            });
        }
    }
}
