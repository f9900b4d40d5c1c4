/*
 * Fetches the undelete settings of a computer and converts the native property structure into an
 * UndeleteSettings object. PerformRequestAux starts a raw property call. On a successful reply,
 * CopyResponseData unmarshals the structure and maps each flag to a bool. It also splits the
 * pipe-delimited extension lists and parses the drive-settings text into DriveSettings objects.
 * The result is then stored in _settings, which Output returns.
 */
using Undelete.API;
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Priritix.Undelete.UI.DataInterface
{
    public class RequestGetSettings : UndeleteRequestBase<object, object>
    {
        /// <summary>
        /// Stays null until a successful reply is copied; a failed reply leaves the previous value
        /// in place.
        /// </summary>
        private UndeleteSettings _settings;

        public RequestGetSettings(UndeleteManager mgr)
            : base(mgr)
        {
          
        }

        public UndeleteSettings Output
        {
            get { return _settings; }
        }

        /// <summary>
        /// Passes null as the request parameter because this request takes none; the default empty
        /// name is passed on unchanged.
        /// </summary>
        public void PerformRequest(string computerName = "")
        {
            PerformRequest(null, computerName);
        }

        public override uint PerformRequestAux(string computerName, object param, HandleCallBackData callback)
        {
            // The computer name goes to the service as given here, with no fallback to the current
            // computer.
            return Service.StartGetPropertyCallTypeRaw(computerName, callback);
        }

        public override void CopyResponseData(OutDataStruct data)
        {
            // A null pointer or a nonzero error code skips the copy entirely, so Output keeps
            // whatever it held before.
            if (data.output != IntPtr.Zero && data.errorCode == 0)
            {
                PropertyInputData properties = (PropertyInputData)Marshal.PtrToStructure(data.output, typeof(PropertyInputData));
                var output = new UndeleteSettings();
                output.AutoCommonBinRatio = properties.AutoCommonBinRatio;
                output.AutoCommonBinVolumeSize = properties.AutoCommonBinVolumeSize;
                // Flags arrive as numbers and only exactly 1 counts as true, so 0, 2 or any other
                // value becomes false.
                output.AutoPurge = (properties.AutoPurge == 1);
                output.AutoSizeRecoveryBin = (properties.AutoSizeRecoveryBin == 1);       
                output.BinFullWarning = (properties.BinFullWarning == 1);
                output.CommonBinPath = properties.CommonBinPath;
                output.CommonBinPurgeTimePeriod = properties.CommonBinPurgeTimePeriod;
                output.CommonBinTimedPurge = (properties.CommonBinTimedPurge == 1);
                output.CommonRecoverBin = (properties.CommonRecoverBin == 1);
                output.ConfirmDeletetion = (properties.ConfirmDeletetion == 1);
                output.DisableWhenFull = (properties.DisableWhenFull == 1);
                output.DoNotSaveZeroLengthFiles = (properties.DoNotSaveZeroLengthFiles == 1);
                output.EnableAllDrives = (properties.EnableAllDrives == 1);
				output.EnableBinVirusProtection = (properties.EnableBinVirusProtection == 1);
                output.EnableFileVersionLimit = (properties.EnableFileVersionLimit == 1);
                output.FixedSizeCommonBinRatio = properties.FixedSizeCommonBinRatio;
                output.FixedSizeCommonBinVolumeSize = properties.FixedSizeCommonBinVolumeSize;
                output.NumOfAvailableVersions = properties.NumOfAvailableVersions;
                output.NumOfDrives = properties.NumOfDrives;
                output.NumOfFileVersion = properties.NumOfFileVersion;
                output.NumOfSavedVersions = properties.NumOfSavedVersions;
                output.SaveFileVersions = (properties.SaveFileVersions == 1);
                output.SecureDeleteBin = (properties.SecureDeleteBin == 1);
                output.SecureDeleteMachine = (properties.SecureDeleteMachine == 1);
                // Both extension lists travel as a single pipe-delimited string and become lists
                // through GetListOfExtensions.
                output.AvailableFileVersionList = GetListOfExtensions(properties.AvailableFileVersionList);
                // The per-drive settings travel as one string of angle-bracketed entries, parsed
                // by GetDriveSettings.
                output.DriveSettings = GetDriveSettings(properties.IndividualDriveSettings);
                output.SavedFileVersionsList = GetListOfExtensions(properties.SavedFileVersionsList);

                _settings = output;
            }

        }

        /// <summary>
        /// Delimit with | pipe character
        /// </summary>
        private List<string> GetListOfExtensions(string strAvailableFileVersionList)
        {
            List<string> outList = new List<string>();
            // A null string gives an empty list rather than an error.
            if (strAvailableFileVersionList != null)
            {
                // Split keeps empty entries, so "doc||xls" yields three items with an empty middle
                // one, while "doc|xls" yields two.
                string[] items = strAvailableFileVersionList.Split('|');
                foreach (var item in items)
                {
                    outList.Add(item);
                }
            }
            return outList;
        }

        private List<DriveSettings> GetDriveSettings(string strDriveSettings)
        {

            List<DriveSettings> results = new List<DriveSettings>();

            // Each drive entry is one angle-bracketed run with no nested brackets, and the capture
            // includes the brackets: "<a><b>" yields "<a>" and "<b>", and any text outside
            // brackets is ignored.
            Regex rx = new Regex("(<[^<>]+>)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            var matches = rx.Matches(strDriveSettings);

            foreach (Match m in matches)
            {
                // Each match is trimmed and handed, brackets included, to the DriveSettings
                // constructor, keeping the order in which the entries appear.
                results.Add(new DriveSettings(m.Groups[1].Value.Trim()));

            }
            return results;
        }


    }
}
