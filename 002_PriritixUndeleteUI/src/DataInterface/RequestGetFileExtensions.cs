/*
 * Reads the file extensions known to the service for a computer, each with a description and
 * whether it is excluded, into ExcludeExtensionInfo items.
 */
using System;
using System.Runtime.InteropServices;
using Undelete.API;

namespace Priritix.Undelete.UI.DataInterface
{
    public class RequestGetFileExtensions : UndeleteRequestBase<object, ExcludeExtensionInfo>
    {
        #region Constructors
        public RequestGetFileExtensions(UndeleteManager mgr) : base(mgr)
        {
        }
        #endregion
        #region Public Methods 
        public void PerformRequest(string computerName = "")
        {
            PerformRequest(null, computerName);
        }
        #endregion
        #region Task [Request] Method
        public override uint PerformRequestAux(string computerName, object param, HandleCallBackData callback)
        {
            // The computer name is passed as given, with no fallback to the manager's current
            // computer.
            return Service.StartGetFileExtensionCallType(computerName, callback);
        }
        #endregion
        #region Task [Request] Method
        public override void CopyResponseData(OutDataStruct data)
        {
            var ptr = data.output;
            var cnt = data.uiCntStruct;
            // Each response replaces the earlier output.
            _output.Clear();
            for (int i = 0; i < cnt; i++)
            {
                var item = (SetFileExtensionOutputData)Marshal.PtrToStructure(ptr, typeof(SetFileExtensionOutputData));
                // uExcludeState equal to 1 means excluded; any other value means not excluded.
                _output.Add(new ExcludeExtensionInfo(item.FileExtension, item.Description, item.uExcludeState == 1));
                // Records lie back to back, so the pointer advances by the marshaled size of one
                // record.
                ptr = new IntPtr(ptr.ToInt64() + Marshal.SizeOf(typeof(SetFileExtensionOutputData)));
            }
        }
        #endregion
    }
}
