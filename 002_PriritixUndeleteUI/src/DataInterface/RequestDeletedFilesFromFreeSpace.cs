/*
 * Searches a volume's free space for deleted files matching a FreeSpaceFilter and turns each
 * returned record into a DeletedFileInfo marked as free space. PerformRequestAux picks the
 * computer, remembers it and starts the search with a new Guid; CopyResponseData rebuilds _output
 * from each reply. Recovery-bin fields such as owner, deleter and version count get empty or zero
 * values, while the entry and record numbers and file system type come from the record.
 */
using System;
using Undelete.API;

namespace Priritix.Undelete.UI.DataInterface
{
    public class RequestDeletedFilesFromFreeSpace : UndeleteRequestBase<FreeSpaceFilter, DeletedFileInfo>
    {
        #region Fields
        private string _computerName;
        #endregion
        #region Constructors
        public RequestDeletedFilesFromFreeSpace(UndeleteManager mgr, string key = "") : base (mgr, key)
        {
        }
        #endregion
        #region Task [Request] Method
        public override uint PerformRequestAux(string computerName, FreeSpaceFilter filter, HandleCallBackData callback)
        {
            // A new Guid is made for every request and passed along with the input.
            Guid guid = Guid.NewGuid();
            SearchFreeSpaceInputData input = default(SearchFreeSpaceInputData);
            // An empty computer name falls back to the manager's current computer; the chosen name
            // is stored for the files built later.
            _computerName = computerName != "" ? computerName : _undeleteMgr.CurrentComputerName;
            input.ComputerName = _computerName;
            input.DirectoryPath = filter.Path;
            input.FileName = filter.FileNameFilter;
            input.bIncludeSubDir = (uint)(filter.IncludeSubDir ? 1 : 0);
            return Service.StartUEGetDeletedFilesCallType(guid, input, callback);
        }
        #endregion
        #region Task [Request] Method
        public override void CopyResponseData(OutDataStruct data)
        {
            var ptr = data.output;
            var cnt = data.uiCntStruct;
            // Each reply replaces the list rather than adding to it.
            _output.Clear();
            for (int i = 0; i < cnt; i++)
            {
                var item = (SearchFreeSpaceOutputData)System.Runtime.InteropServices.Marshal.PtrToStructure(ptr, typeof(SearchFreeSpaceOutputData));
                // FileSize is numeric here and is turned into a string for DeletedFileInfo; dates
                // go through SafeConvertDateTime.
                var file = new DeletedFileInfo(
                    opHandle: data.uiOperationHandle,
                    computerName: _computerName,
                    name: item.FileName,
                    modifyDate: SafeConvertDateTime(item.DateModified),
                    type: String.Empty,
                    size: item.FileSize.ToString(),
                    originalLocation: item.FilePath,
                    deleteDate: SafeConvertDateTime(item.DateDeleted),
                    deletedBy: String.Empty,
                    ownedBy: String.Empty,
                    timeDeletedMSecs: 0,
                    recoveryBinDirectory: String.Empty,
                    fileState: 0,
                    numVersions: 0,
                    fullParentDirectory: String.Empty,
                    lFileEntryNumber: item.lFileEntryNumber,
                    lFileRecordNumber: item.lFileRecordNumber,
                    fileSystemType: item.FileSystemType,
                    isFreeSpace: true);
                _output.Add(file);
                // Records lie back to back, so the pointer advances by the marshaled size of one
                // record.
                ptr = new IntPtr(ptr.ToInt64() + System.Runtime.InteropServices.Marshal.SizeOf(typeof(SearchFreeSpaceOutputData)));
            }
        }
        /// <summary>
        /// Returns DateTime.MinValue for null, empty or "---" text and for any text
        /// Convert.ToDateTime rejects; otherwise the parsed value.
        /// </summary>
        static DateTime SafeConvertDateTime(string str)
        {
            DateTime dt = new DateTime();
            try
            {
                if (!String.IsNullOrEmpty(str) && str != "---")
                    dt = Convert.ToDateTime(str);
            } catch {}
            return dt;
        }
        #endregion
    }
}
