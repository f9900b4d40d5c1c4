/*
 * Searches the recovery bin for deleted files matching a FilterInfo and streams the matches to
 * listeners as the service returns them. PerformRequestAux records the computer name and parent
 * directory used, because every DeletedFileInfo built later carries them. Callback, not
 * CopyResponseData, turns each batch of records into a list and passes it to DataChanged; the
 * first batch is flagged first, and a completed batch zeroes _opId so later notifications are
 * ignored. An error or missing output clears the data and reports the error with a null list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Undelete.API;
using Priritix.Logging;

namespace Priritix.Undelete.UI.DataInterface
{
    public class RequestDeletedFiles : UndeleteRequestBase<FilterInfo, DeletedFileInfo>
    {
        #region Fields
        /// <summary>
        /// Set on each request and stamped on every file built from the reply.
        /// </summary>
        private string _computerName;
        private string _fullParentDirectory;
        #endregion
        #region Constructors
        public RequestDeletedFiles(UndeleteManager mgr, string key = "") : base(mgr, key)
        {
        }
        #endregion
        #region Task [Request] Method
        public override bool ShouldCancelOldRequest()
        {
            // don't cancel it because we need data as it
            // becomes available
            return false; 
        }
        public override uint PerformRequestAux(string computerName, FilterInfo info, HandleCallBackData callback)
        {
            GetDeletedFileListInputData input = default(GetDeletedFileListInputData);
            // An empty computer name in the filter falls back to the name passed to the request.
            input.ComputerName = info.ComputerName == "" ? computerName : info.ComputerName;
            input.ApplicationNameFilter = info.AppName;
            input.FileNameFilter = info.FileName;
            // The owner filter is always sent as an empty string.
            input.OwnedBy = "";
            input.ParentDirectory = info.ParentDirectory;
            input.TimeFilter = info.Time;
            input.SearchEntireComputer = (uint)(info.SearchEntireComputer ? 1 : 0);
            input.IncludeSubfolder = (uint)(info.IncludeSubfolders ? 1 : 0);
            _computerName = input.ComputerName;
            _fullParentDirectory = input.ParentDirectory;
            return Service.StartSearchBinCallType(input, callback); 
        }
        #endregion
        #region Task [Request] Method
        public override void Callback(OutDataStruct data)
        {
            LogHelper.Log(LogLevel.TRACE, String.Format("API Callback: Class: {0,-36} Op ID: {1,-3}; Op Handle: {2}; Completed: {3}", this.GetType().Name, _opId, data.uiOperationHandle, data.bComplete));
            // With no operation tracked (_opId is 0) the notification is ignored.
            if (_opId == 0) return;
            bool isComplete = data.bComplete == 1;
            // A non-zero error code or a null output pointer clears earlier data and still reports
            // completion and the error, with first set and no list.
            if (data.errorCode != 0 || data.output == IntPtr.Zero)
            {
                Clear();
                DataChanged(data.uiOperationHandle, true, isComplete, data.errorCode, data.ErrorMessage, null);
                return;
            }
            List<DeletedFileInfo> files;
            // The records are read while holding _lock.
            lock (_lock)
                files = GetDeletedFilesFromResponse(data);
            // After the last batch _opId is zeroed, so any further notification for this search
            // stops at the check above.
            if (isComplete)
                _opId = 0;
            bool isFirst = _isFirstCallback;
            _isFirstCallback = false;
            DataChanged(data.uiOperationHandle, isFirst, isComplete, 0, "", files);
        }
        private List<DeletedFileInfo> GetDeletedFilesFromResponse(OutDataStruct data)
        {
            IntPtr ptr = data.output;
            uint cnt = data.uiCntStruct;
            var list = new List<DeletedFileInfo>();
            // Reads uiCntStruct records laid back to back from data.output; with 3 records the
            // pointer moves by SizeOf(GetDeletedFileListOutputData) after each one.
            for (int i = 0; i < cnt; i++)
            {
                var item = (GetDeletedFileListOutputData)Marshal.PtrToStructure(ptr, typeof(GetDeletedFileListOutputData));
                if (item.FileName != null)
                {
                    // Dates arrive as strings and go through Convert.ToDateTime; the version count
                    // string goes through ConvertNumVersions.
                    var file = new DeletedFileInfo(
                        opHandle: data.uiOperationHandle,
                        computerName: _computerName,
                        name: item.FileName,
                        modifyDate: Convert.ToDateTime(item.DateModified),
                        type: item.Type,
                        size: item.Size,
                        originalLocation: item.OriginalLocation,
                        deleteDate: Convert.ToDateTime(item.DateDeleted),
                        deletedBy: item.DeletedBy,
                        ownedBy: item.OwnedBy,
                        timeDeletedMSecs: item.uDeletedDate,
                        recoveryBinDirectory: item.RecoveryBinDirectory,
                        fileState: item.FileState,
                        numVersions: ConvertNumVersions(item.NumVersion),
                        fullParentDirectory: _fullParentDirectory
                        );
                    list.Add(file);
                }
                // The pointer moves past every record, so a record with a null name is skipped.
                ptr = new IntPtr(ptr.ToInt64() + Marshal.SizeOf(typeof(GetDeletedFileListOutputData)));
            }
            return list;
        }
        #endregion
        #region Task [Request] Methods
        public override void CopyResponseData(OutDataStruct data)
        {
        }
        #endregion
        #region Static Methods
        /// <summary>
        /// Returns 0 for null, empty or non-numeric text: "4" gives 4, "abc" gives 0.
        /// </summary>
        static int ConvertNumVersions(string strNumVersions)
        {
            int num;
            if (String.IsNullOrEmpty(strNumVersions) || !Int32.TryParse(strNumVersions, out num))
                num = 0;
            return num;
        }
        #endregion
    }
}
