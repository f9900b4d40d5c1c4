/*
 * Fetches the version history of one recovery-bin file and turns each returned record into a
 * DeletedFileInfo marked as a version. PerformRequestAux joins the parent directory and file name
 * into the full name sent to the service and stores the computer name and parent directory, which
 * CopyResponseData stamps on every version. Each reply replaces _output.
 */
using System;
using Undelete.API;
using Priritix.Undelete.UI.Utils;

namespace Priritix.Undelete.UI.DataInterface
{
    public class RequestFileVersionHistory : UndeleteRequestBase<FileVersionHistoryParam, DeletedFileInfo>
    {
        #region Fields
        private string _computerName;
        private string _fullParentDirectory;
        #endregion
        #region Constructors
        public RequestFileVersionHistory(UndeleteManager mgr) : base(mgr)
        {
        }
        #endregion
        #region Task [Request] Method
        public override uint PerformRequestAux(string computerName, FileVersionHistoryParam param, HandleCallBackData callback)
        {
            GetFileVersionsInputData input = default(GetFileVersionsInputData);
            input.ComputerName = computerName;
            // The service gets the full path built by FileNameHelper.AppendToPathName, with the
            // file state from the parameter.
            input.FileName = FileNameHelper.AppendToPathName(param.ParentDirectory, param.FileName);
            input.FileState = param.State;
            _computerName = computerName;
            _fullParentDirectory = param.ParentDirectory;
            return Service.StartGetVersionHistoryCallType(input, callback);
        }
        #endregion
        #region Task [Request] Method
        public override void CopyResponseData(OutDataStruct data)
        {
            IntPtr ptr = data.output;
            uint cnt = data.uiCntStruct;
            _output.Clear();
            for (int i = 0; i < cnt; i++)
            {
                var item = (GetFileVersionsOutputData)System.Runtime.InteropServices.Marshal.PtrToStructure(ptr, typeof(GetFileVersionsOutputData));
                // Records with a null file name are not added.
                if (item.FileName != null)
                {
                    // Every version shares the normalized parent directory as its original
                    // location and has no type, entry number or file system type; numVersions is 0
                    // because each item is itself one version. version is i + 1, the record's
                    // 1-based position in the reply, so the first record is version 1.
                    var file = new DeletedFileInfo(
                        opHandle: data.uiOperationHandle,
                        computerName: _computerName,
                        name: item.FileName,
                        modifyDate: Convert.ToDateTime(item.DateModified),
                        type: String.Empty,
                        size: item.Size,
                        originalLocation: FileNameHelper.NormalizePathName(_fullParentDirectory),
                        deleteDate: Convert.ToDateTime(item.DateDeleted),
                        deletedBy: item.DeletedBy,
                        ownedBy: item.OwnedBy,
                        timeDeletedMSecs: item.uDeletedDate,
                        recoveryBinDirectory: item.RecoveryBinPath,
                        fileState: item.FileState,
                        numVersions: 0,
                        fullParentDirectory: _fullParentDirectory,
                        lFileEntryNumber: 0,
                        lFileRecordNumber: 0,
                        fileSystemType: String.Empty,
                        isFreeSpace: false,
                        isVersion: true,
                        version: i + 1
                        );
                    _output.Add(file);
                }
                // As in the deleted-file search, the pointer moves past every record.
                ptr = new IntPtr(ptr.ToInt64() + System.Runtime.InteropServices.Marshal.SizeOf(typeof(GetFileVersionsOutputData)));
            }
        }
        #endregion
    }
}
