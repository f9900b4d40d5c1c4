/*
 * Restores deleted files from the recovery bin, one at a time or as a list, and reports each
 * restored file as a RestoreFileOutput. Both request paths turn each RestoreFileParameters into a
 * RestoreFileInputData by the same rules. Callback is overridden, so CopyResponseData does
 * nothing. Each reply is unmarshaled into one output object and passed straight to DataChanged,
 * and _isFirstCallback is cleared so that later replies are not flagged as first.
 */
using System;
using System.Collections.Generic;
using Undelete.API;
using System.Runtime.InteropServices;
using Priritix.Undelete.UI.Utils;

namespace Priritix.Undelete.UI.DataInterface
{
    /// <summary>
    /// Pairs a deleted file with the directory it is to be restored to.
    /// </summary>
    public class RestoreFileParameters
    {
        public string TargetDir;
        public DeletedFileInfo DeletedFile;

        public RestoreFileParameters(string dest, DeletedFileInfo file)
        {
            TargetDir = dest;
            DeletedFile = file;
        }
    }

    /// <summary>
    /// One restored file as reported back by the service, with the deletion time already converted
    /// to a DateTime.
    /// </summary>
    public class RestoreFileOutput
    {
        public string FileName;
        public string RecoveryBinPath;

        public uint FileState;
        public DateTime FileDeletedTime;
    }

    public class RequestRestoreFiles : UndeleteRequestBase<RestoreFileParameters, RestoreFileOutput>
    {
        public RequestRestoreFiles(UndeleteManager mgr)
            : base(mgr)
        {

        }

        private static string FormatTargetLocation(string inp)
        {
            // "---" means no target and becomes empty, and other non-empty paths gain a trailing
            // backslash, so "C:\Restore" becomes "C:\Restore\".
            string ret = (inp != null && inp == "---") ? "" : inp;
            if (!string.IsNullOrEmpty(ret) && !ret.EndsWith(@"\"))
                ret += @"\";
            return ret;
        }


        public override uint PerformRequestAux(string computerName, RestoreFileParameters param, HandleCallBackData callback)
        {
            // The file is identified in the bin by its name, bin directory, state and raw deletion
            // time; an empty computer name falls back to the current computer.
            var inp = new RestoreFileInputData()
            {
                ComputerName = (computerName == "") ? _undeleteMgr.CurrentComputerName : computerName,
                FileName = param.DeletedFile.Name,
                IsFromVersionWindow = (uint)(param.DeletedFile.IsFromVersionWindow ? 1 : 0),
                RecoveryBinDirectory = param.DeletedFile.RecoveryBinDirectory,
                TargetLocation = FormatTargetLocation(param.TargetDir),
                FileState = param.DeletedFile.FileState,
                FileDeletedTime = param.DeletedFile.uDeleteDate,
            };

            return Service.StartRescueFileCallType(inp, callback);
        }

        /// <summary>
        /// Builds one input per parameter with the same mapping as PerformRequestAux and sends them
        /// all in a single call.
        /// </summary>
        public override uint PerformRequestListAux(string computerName, List<RestoreFileParameters> listParams, HandleCallBackData callback)
        {
            List<RestoreFileInputData> input = new List<RestoreFileInputData>();
            foreach (RestoreFileParameters param in listParams)
            {
                var inp = new RestoreFileInputData()
                {
                    ComputerName = (computerName == "") ? _undeleteMgr.CurrentComputerName : computerName,
                    FileName = param.DeletedFile.Name,
                    IsFromVersionWindow = (uint)(param.DeletedFile.IsFromVersionWindow ? 1 : 0),
                    RecoveryBinDirectory = param.DeletedFile.RecoveryBinDirectory,
                    TargetLocation = FormatTargetLocation(param.TargetDir),
                    FileState = param.DeletedFile.FileState,
                    FileDeletedTime = param.DeletedFile.uDeleteDate,
                };
                input.Add(inp);
            }

            return Service.StartRescueFileList(input, callback);
        }

        public override void Callback(OutDataStruct data)
        {
            // A reply with no structure carries no file, so DataChanged is not called and the
            // first-call flag stays set for the next reply.
            if (data.uiCntStruct == 0)
                return;

            // Reads the single RestoreFileOutputData at data.output; this override does not go
            // through CopyResponseData.
            RestoreFileOutputData output = (RestoreFileOutputData) Marshal.PtrToStructure(data.output, typeof(RestoreFileOutputData));

            RestoreFileOutput retval = new RestoreFileOutput();
            retval.FileName = output.FileName;
            retval.FileState = output.FileState;
            retval.RecoveryBinPath = output.RecoveryBinPath;
            try
            {
                // The deletion time is a FILETIME; a zero one, or one out of DateTime's range, falls
                // back to default(DateTime) instead of failing the whole callback.
                retval.FileDeletedTime = (output.FileDeletedTime == 0) ? new DateTime() : DateTime.FromFileTime(output.FileDeletedTime);
            }
            catch
            {
                retval.FileDeletedTime = new DateTime();
            }

            // Captured before clearing so that this reply is reported as the first and every later
            // one is not.
            bool firstCall = _isFirstCallback;
            _isFirstCallback = false;
            // A bComplete value of 1 marks the operation finished; the error code and message are
            // passed through unchanged.
            DataChanged(data.uiOperationHandle, firstCall, data.bComplete == 1, data.errorCode, data.ErrorMessage, retval);
        }

        public override void CopyResponseData(OutDataStruct data)
        {

        }
     
    }



}
