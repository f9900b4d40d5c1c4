using Undelete.API;
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Priritix.Undelete.UI.DataInterface
{
    /// <summary>
    /// Reads the service's protection settings and exposes them through Output once a successful
    /// reply has been copied.
    /// </summary>
    public class RequestGetSettings : UndeleteRequestBase<object, object>
    {
        private UndeleteSettings _settings;

        public RequestGetSettings(UndeleteManager mgr)
            : base(mgr)
        {
          
        }

        public UndeleteSettings Output
        {
            get { return _settings; }
        }

        public void PerformRequest(string computerName = "")
        {
            PerformRequest(null, computerName);
        }

        public override uint PerformRequestAux(string computerName, object param, HandleCallBackData callback)
        {
            return Service.StartGetPropertyCallTypeRaw(computerName, callback);
        }

        public override void CopyResponseData(OutDataStruct data)
        {
            // A reply with an error code or no data leaves _settings unchanged, so Output keeps
            // the previous value, or null if no reply has succeeded yet.
            if (data.output != IntPtr.Zero && data.errorCode == 0)
            {
                PropertyInputData a = (PropertyInputData)Marshal.PtrToStructure(data.output, typeof(PropertyInputData));
                var output = new UndeleteSettings();
                output.AutoCommonBinRatio = a.AutoCommonBinRatio;
                output.AutoCommonBinVolumeSize = a.AutoCommonBinVolumeSize;
                // The service reports flags as unsigned integers; only exactly 1 maps to true, so
                // any other nonzero value reads as false.
                output.AutoPurge = (a.AutoPurge == 1);
                output.AutoSizeRecoveryBin = (a.AutoSizeRecoveryBin == 1);       
                output.BinFullWarning = (a.BinFullWarning == 1);
                output.CommonBinPath = a.CommonBinPath;
                output.CommonBinPurgeTimePeriod = a.CommonBinPurgeTimePeriod;
                output.CommonBinTimedPurge = (a.CommonBinTimedPurge == 1);
                output.CommonRecoverBin = (a.CommonRecoverBin == 1);
                output.ConfirmDeletetion = (a.ConfirmDeletetion == 1);
                output.DisableWhenFull = (a.DisableWhenFull == 1);
                output.DoNotSaveZeroLengthFiles = (a.DoNotSaveZeroLengthFiles == 1);
                output.EnableAllDrives = (a.EnableAllDrives == 1);
				output.EnableBinVirusProtection = (a.EnableBinVirusProtection == 1);
                output.EnableFileVersionLimit = (a.EnableFileVersionLimit == 1);
                output.FixedSizeCommonBinRatio = a.FixedSizeCommonBinRatio;
                output.FixedSizeCommonBinVolumeSize = a.FixedSizeCommonBinVolumeSize;
                output.NumOfAvailableVersions = a.NumOfAvailableVersions;
                output.NumOfDrives = a.NumOfDrives;
                output.NumOfFileVersion = a.NumOfFileVersion;
                output.NumOfSavedVersions = a.NumOfSavedVersions;
                output.SaveFileVersions = (a.SaveFileVersions == 1);
                output.SecureDeleteBin = (a.SecureDeleteBin == 1);
                output.SecureDeleteMachine = (a.SecureDeleteMachine == 1);
                // Extension lists arrive as one pipe-delimited string and are split back into
                // items, mirroring the join in RequestSaveSettings.
                output.AvailableFileVersionList = GetListOfExtensions(a.AvailableFileVersionList);
                output.DriveSettings = GetDriveSettings(a.IndividualDriveSettings);
                output.SavedFileVersionsList = GetListOfExtensions(a.SavedFileVersionsList);

                _settings = output;
            }

        }

        /// <summary>
        /// Delimit with | pipe character
        /// </summary>
        private List<string> GetListOfExtensions(string strAvailableFileVersionList)
        {
            List<string> outList = new List<string>();
            if (strAvailableFileVersionList != null)
            {
                string[] items = strAvailableFileVersionList.Split('|');
                foreach (var item in items)
                {
                    outList.Add(item);
                }
            }
            return outList;
        }

        /// <summary>
        /// Each drive's settings arrive as a separate angle-bracketed chunk, for example
        /// "&lt;C...&gt;&lt;D...&gt;" gives two entries; text outside brackets is ignored.
        /// </summary>
        private List<DriveSettings> GetDriveSettings(string strDriveSettings)
        {

            List<DriveSettings> results = new List<DriveSettings>();

            // A null input string makes Matches throw, unlike GetListOfExtensions, which tolerates
            // null.
            Regex rx = new Regex("(<[^<>]+>)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            var matches = rx.Matches(strDriveSettings);

            foreach (Match m in matches)
            {
                results.Add(new DriveSettings(m.Groups[1].Value.Trim()));

            }
            return results;
        }


    }
}
