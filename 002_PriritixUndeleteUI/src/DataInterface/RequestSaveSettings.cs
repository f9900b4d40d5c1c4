/*
 * Writes undelete settings back to a computer, the reverse of the settings read. PerformRequestAux
 * copies each UndeleteSettings value into a PropertyInputData. Booleans become 1 or 0, the
 * extension lists are joined with '|', and the drive settings are concatenated. It then starts the
 * set-property call with a fresh Guid, and the reply carries no data.
 */
using System;
using System.Collections.Generic;
using Undelete.API;


namespace Priritix.Undelete.UI.DataInterface
{
    public class RequestSaveSettings : UndeleteRequestBase<UndeleteSettings, object>
    {
        public RequestSaveSettings(UndeleteManager mgr)
            : base(mgr)
        {
            
        }
      
        public override uint PerformRequestAux(string computerName, UndeleteSettings settings, HandleCallBackData callback)
        {
            Guid guid = Guid.NewGuid();

            // An empty name, or one the remote-control manager reports as local, is replaced by
            // "LOCALHOST" before it goes into the structure.
            if (computerName == "" || _undeleteMgr.RemoteControlManager.IsLocalComputer(computerName))
                computerName = "LOCALHOST";

            PropertyInputData input = new PropertyInputData();
            input.AutoCommonBinRatio = settings.AutoCommonBinRatio;
            input.AutoCommonBinVolumeSize = settings.AutoCommonBinVolumeSize;
            // Each flag becomes 1u for true and 0u for false, which matches the read side, where
            // only 1 counts as true.
            input.AutoPurge = (settings.AutoPurge == true) ? 1u : 0u;
            input.AutoSizeRecoveryBin = (settings.AutoSizeRecoveryBin == true) ? 1u : 0u;
            input.AvailableFileVersionList = ConvertExtensionListToString(settings.AvailableFileVersionList);
            input.BinFullWarning = (settings.BinFullWarning == true) ? 1u : 0u;
            input.CommonBinPath = settings.CommonBinPath;
            input.CommonBinPurgeTimePeriod = settings.CommonBinPurgeTimePeriod;
            input.CommonBinTimedPurge = (settings.CommonBinTimedPurge == true) ? 1u : 0u;
            input.CommonRecoverBin = (settings.CommonRecoverBin == true) ? 1u : 0u;
            input.computerName = computerName;
            input.ConfirmDeletetion = (settings.ConfirmDeletetion == true) ? 1u : 0u;
            input.DisableWhenFull = (settings.DisableWhenFull == true) ? 1u : 0u;
            input.DoNotSaveZeroLengthFiles = (settings.DoNotSaveZeroLengthFiles == true) ? 1u : 0u;
            input.EnableAllDrives = (settings.EnableAllDrives == true) ? 1u : 0u;
            input.EnableBinVirusProtection = (settings.EnableBinVirusProtection == true) ? 1u : 0u;
            input.EnableFileVersionLimit = (settings.EnableFileVersionLimit == true) ? 1u : 0u;
            input.FixedSizeCommonBinRatio = settings.FixedSizeCommonBinRatio;
            input.FixedSizeCommonBinVolumeSize = settings.FixedSizeCommonBinVolumeSize;
            // When settings are read, drive entries are found as angle-bracketed runs, so the text
            // from each DriveSettings.ToString has to form such a run for the settings to read
            // back the same.
            input.IndividualDriveSettings = ConvertDriveSettingsToString(settings.DriveSettings);
            input.NumOfAvailableVersions = settings.NumOfAvailableVersions;
            input.NumOfDrives = settings.NumOfDrives;
            input.NumOfFileVersion = settings.NumOfFileVersion;
            input.NumOfSavedVersions = settings.NumOfSavedVersions;
            input.SavedFileVersionsList = ConvertExtensionListToString(settings.SavedFileVersionsList);
            input.SaveFileVersions = (settings.SaveFileVersions == true) ? 1u : 0u;
            input.SecureDeleteBin = (settings.SecureDeleteBin == true) ? 1u : 0u;
            input.SecureDeleteMachine = (settings.SecureDeleteMachine == true) ? 1u : 0u;
            
            return Service._StartSetPropertyCallType(guid, input, callback);
        }


        public override void CopyResponseData(OutDataStruct data)
        {
           
        }

        private string ConvertDriveSettingsToString(List<DriveSettings> drives)
        {
            string output = "";
            foreach (var drive in drives)
            {
                output += drive.ToString();
            }
            return output;
        }

        /// <summary>
        /// Joins with '|' and leaves no trailing separator: [] gives "", ["doc"] gives "doc", and
        /// ["doc","xls","ppt"] gives "doc|xls|ppt". This is the inverse of the split done when
        /// settings are read.
        /// </summary>
        private string ConvertExtensionListToString(List<string> list)
        {
            if (list.Count == 0)
                return "";

            if (list.Count == 1)
                return list[0];

            string strAvailableFileVersionList = "";
            for (int i = 0; i < list.Count - 1; i++)
            {
                strAvailableFileVersionList += list[i];
                strAvailableFileVersionList += "|";
            }
            strAvailableFileVersionList += list[list.Count - 1];

            return strAvailableFileVersionList;
        }
    }
}
