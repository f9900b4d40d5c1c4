using System;
using System.Collections.Generic;
using Undelete.API;

namespace Priritix.Undelete.UI.DataInterface
{
    /// <summary>
    /// Request that removes deleted files from the recovery bin, one at a time or as a list,
    /// reporting each result in its own callback.
    /// </summary>
    public class RequestDeleteFileFromRecoveryBin : UndeleteRequestBase<DeletedFileInfo, DeleteFromRecoveryBinOutput>
    {
        #region Constructors
        public RequestDeleteFileFromRecoveryBin(UndeleteManager mgr) : base(mgr)
        {
        }
        #endregion
        #region Task [Request] Methods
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
        /// Builds one input record per file and sends them all in a single call; each record holds
        /// the same fields as the single-file path.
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
        /// <summary>
        /// Each callback reports one deleted file; a callback with no records is ignored.
        /// </summary>
        public override void Callback(OutDataStruct data)
        {
            if (data.uiCntStruct == 0) return;
            var output = (DeleteRecoveryBinFileOutputData)System.Runtime.InteropServices.Marshal.PtrToStructure(data.output, typeof(DeleteRecoveryBinFileOutputData));
            DeleteFromRecoveryBinOutput d = new DeleteFromRecoveryBinOutput();
            d.FileName = output.FileName;
            d.FileState = output.FileState;
            d.RecoveryBinPath = output.RecoveryBinPath;
            d.IsFromVersionWindow = output.IsFromVersionWindow == 1;
            // A zero time becomes DateTime.MinValue, and a time that will not convert is caught
            // and turned into MinValue too.
            try { d.FileDeletedTime = output.FileDeletedTime == 0 ? new DateTime() : Convert.ToDateTime(output.FileDeletedTime); }
            catch { d.FileDeletedTime = new DateTime(); }
            // Every result is reported as a first, unfinished batch, whatever the completion flag
            // says.
            DataChanged(data.uiOperationHandle, true, false, data.errorCode, data.ErrorMessage, d);
        }
        #endregion
        #region Task [Request] Methods
        public override void CopyResponseData(OutDataStruct data)
        {
        }
        #endregion
    }
}
