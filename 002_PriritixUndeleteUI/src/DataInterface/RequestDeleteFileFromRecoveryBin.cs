/*
 * Deletes recovery-bin files through the service, either one file or a list in a single call, and
 * reports each deleted file back to listeners. Both request paths map a DeletedFileInfo to the
 * same input fields, and the list path gives every entry the same computer name. Callback reads
 * one result record per notification, converts it into a DeleteFromRecoveryBinOutput and passes it
 * to DataChanged with first and last flags.
 */
using System;
using System.Collections.Generic;
using Undelete.API;

namespace Priritix.Undelete.UI.DataInterface
{
    public class RequestDeleteFileFromRecoveryBin : UndeleteRequestBase<DeletedFileInfo, DeleteFromRecoveryBinOutput>
    {
        #region Constructors
        public RequestDeleteFileFromRecoveryBin(UndeleteManager mgr) : base(mgr)
        {
        }
        #endregion
        #region Task [Request] Methods
        /// <summary>
        /// uDeleteDate is cast to long as the deleted time, and IsFromVersionWindow is sent as 1 or
        /// 0.
        /// </summary>
        public override uint PerformRequestAux(string computerName, DeletedFileInfo param, HandleCallBackData callback)
        {
            return Service.StartDeleteFileCallType(new DeleteRecoveryBinFileInputData()
            {
                ComputerName = computerName,
                FileName = param.Name,
                FileDeletedTime = (long)param.uDeleteDate,
                FileState = param.FileState,
                IsFromVersionWindow = (uint)(param.IsFromVersionWindow ? 1 : 0),
                RecoveryBinDirectory = param.RecoveryBinDirectory
            }, callback);
        }
        /// <summary>
        /// Builds one input record per DeletedFileInfo, in list order, then starts a single
        /// StartDeleteFileList call; an empty list sends an empty list.
        /// </summary>
        public override uint PerformRequestListAux(string computerName, List<DeletedFileInfo> listParams, HandleCallBackData callback)
        {
            var param = new List<DeleteRecoveryBinFileInputData>();
            foreach (var p in listParams)
            {
                DeleteRecoveryBinFileInputData d = default(DeleteRecoveryBinFileInputData);
                d.ComputerName = computerName;
                d.FileName = p.Name;
                d.FileDeletedTime = (long)p.uDeleteDate;
                d.FileState = p.FileState;
                d.IsFromVersionWindow = (uint)(p.IsFromVersionWindow ? 1 : 0);
                d.RecoveryBinDirectory = p.RecoveryBinDirectory;
                param.Add(d);
            }
            return Service.StartDeleteFileList(param, callback);
        }
        #endregion
        #region Task [Request] Method
        public override void Callback(OutDataStruct data)
        {
            // A notification with no record is dropped without calling DataChanged.
            if (data.uiCntStruct == 0) return;
            // Only the record at data.output is read, even when the count is above one.
            var output = (DeleteRecoveryBinFileOutputData)System.Runtime.InteropServices.Marshal.PtrToStructure(data.output, typeof(DeleteRecoveryBinFileOutputData));
            DeleteFromRecoveryBinOutput d = new DeleteFromRecoveryBinOutput();
            d.FileName = output.FileName;
            d.FileState = output.FileState;
            d.RecoveryBinPath = output.RecoveryBinPath;
            d.IsFromVersionWindow = output.IsFromVersionWindow == 1;
            // The time is a FILETIME. A zero time becomes DateTime.MinValue, and a time out of
            // DateTime's range is caught and turned into MinValue too.
            try { d.FileDeletedTime = output.FileDeletedTime == 0 ? new DateTime() : DateTime.FromFileTime(output.FileDeletedTime); }
            catch { d.FileDeletedTime = new DateTime(); }
            // Only the first result is flagged as first, and the one with the completion flag set
            // as the last.
            bool firstCall = _isFirstCallback;
            // Cleared before DataChanged so that every later notification reports not-first.
            _isFirstCallback = false;
            DataChanged(data.uiOperationHandle, firstCall, data.bComplete == 1, data.errorCode, data.ErrorMessage, d);
        }
        #endregion
        #region Task [Request] Methods
        public override void CopyResponseData(OutDataStruct data)
        {
        }
        #endregion
    }
}
