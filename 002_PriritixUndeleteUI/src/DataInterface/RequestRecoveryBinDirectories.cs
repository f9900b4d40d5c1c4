/*
 * Lists the subdirectories under a recovery-bin parent directory on a computer and stores each as
 * a folder FileSystemItem. The optional key goes to the base class;
 * RequestRecoveryBinDirConcurrently supplies one per request.
 */
using System;
using System.Runtime.InteropServices;
using Undelete.API;

namespace Priritix.Undelete.UI.DataInterface
{
    public class RequestRecoveryBinDirectories : UndeleteRequestBase<string, FileSystemItem>
    {
        #region Constructors
        public RequestRecoveryBinDirectories(UndeleteManager mgr, object key = null) : base (mgr, key)
        {
        }
        #endregion
        #region Task [Request] Method
        public override uint PerformRequestAux(string computerName, string parent, HandleCallBackData callback)
        {
            GetDirectoryListInputData input = default(GetDirectoryListInputData);
            // An empty computer name falls back to the manager's current computer.
            input.ComputerName = computerName == "" ? _undeleteMgr.CurrentComputerName : computerName;
            // Every ":):" is collapsed to ":)" before sending.
            input.ParentDirectory = parent.Replace(@":):", ":)");
            return Service.StartGetDirectoryListCallType(input, callback);
        }
        #endregion
        #region Task [Request] Method
        public override void CopyResponseData(OutDataStruct data)
        {
            var cnt = data.uiCntStruct;
            // A non-zero error code leaves _output untouched; otherwise it is rebuilt from
            // uiCntStruct BSTR pointers, with the copy skipped when the count is 0.
            if (data.errorCode == 0)
            {
                var results = new IntPtr[cnt];
                if (cnt > 0) Marshal.Copy(data.output, results, 0, (Int32)cnt);
                _output.Clear();
                for (int i = 0; i < cnt; i++)
                {
                    var fileDescr = Marshal.PtrToStringBSTR(results[i]);
                    _output.Add(new FileSystemItem(fileDescr, FileSystemObjectType.Folder));
                }
            }
        }
        #endregion
    }
}
