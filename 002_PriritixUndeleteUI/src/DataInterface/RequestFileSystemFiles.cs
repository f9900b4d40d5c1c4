/*
 * Lists the file entries under a parent directory on a computer and stores them in _output as file
 * FileSystemItems. The reply is an array of uiCntStruct BSTR pointers, each turned into one item.
 */
using System;
using System.Runtime.InteropServices;
using Undelete.API;

namespace Priritix.Undelete.UI.DataInterface
{
    public class RequestFileSystemFiles : UndeleteRequestBase<string, FileSystemItem>
    {
        #region Constructors
        public RequestFileSystemFiles(UndeleteManager mgr) : base (mgr)
        {
        }
        #endregion
        #region Task [Request] Method
        public override uint PerformRequestAux(string computerName, string parent, HandleCallBackData callback)
        {
            GetDirectoryListInputData input = default(GetDirectoryListInputData);
            // An empty computer name falls back to the manager's current computer.
            input.ComputerName = computerName == "" ? _undeleteMgr.CurrentComputerName : computerName;
            // Every ":):" in the path is collapsed to ":)" before sending.
            input.ParentDirectory = parent.Replace(@":):", ":)");
            return Service.StartGetLBFileListCallType(input, callback);
        }
        #endregion
        #region Task [Request] Method
        public override void CopyResponseData(OutDataStruct data)
        {
            var cnt = data.uiCntStruct;
            // A non-zero error code leaves _output as it was; success with zero entries clears it.
            if (data.errorCode == 0)
            {
                var results = new IntPtr[cnt];
                // The copy is skipped for a count of 0, so the output pointer is not read then.
                if (cnt > 0) Marshal.Copy(data.output, results, 0, (Int32)cnt);
                _output.Clear();
                for (int i = 0; i < cnt; i++)
                {
                    var fileDescr = Marshal.PtrToStringBSTR(results[i]);
                    _output.Add(new FileSystemItem(fileDescr, FileSystemObjectType.File));
                }
            }
        }
        #endregion
    }
}
