/*
 * Starts recovery of a deleted file from free space, locating the file by its file-system type and
 * its entry and record numbers rather than by a bin path. The target directory is normalized and
 * given a trailing backslash before the native input is filled. The reply carries no data.
 */
using System;
using Undelete.API;
using Priritix.Undelete.UI.Utils;

namespace Priritix.Undelete.UI.DataInterface
{
    public class RequestRestoreFromFreeSpace : UndeleteRequestBase<RestoreFileParameters, object>
    {
        public RequestRestoreFromFreeSpace(UndeleteManager mgr)
            : base(mgr)
        {

        }

        private static string FormatTargetLocation(string inp)
        {
            // Normalization runs before the "---" check, so the marker counts only if
            // NormalizePathName returns exactly "---".
            inp = FileNameHelper.NormalizePathName(inp);

            string ret = (inp != null && inp == "---") ? "" : inp;
            if (!string.IsNullOrEmpty(ret) && !ret.EndsWith(@"\"))
                ret += @"\";
            return ret;
        }


        public override uint PerformRequestAux(string computerName, RestoreFileParameters param, HandleCallBackData callback)
        {
            var inp = new RestoreFileFromFreeSpaceInputData()
            {
                ComputerName = (computerName == "") ? _undeleteMgr.CurrentComputerName : computerName,
                FileName = param.DeletedFile.Name,
                FilePath = "",
                FileSystemType = param.DeletedFile.FileSystemType,
                TargetLocation = FormatTargetLocation(param.TargetDir),

				uFileEntryNumber = param.DeletedFile.FileEntryNumber,
                uFileRecordNumber = param.DeletedFile.FileRecordNumber,
            };

            return Service.StartUEUndeleteFilesCallType(inp, callback);
        }

        public override void CopyResponseData(OutDataStruct data)
        {
        }
    }



}
