/*
 * Reads the current exclusion list of a computer as an array of BSTR pointers and keeps each
 * non-null string in _output. An empty computer name falls back to the manager's current computer.
 */
using System;
using System.Runtime.InteropServices;
using Undelete.API;

namespace Priritix.Undelete.UI.DataInterface
{
    public class RequestGetExclusionList : UndeleteRequestBase<object, string>
    {
        #region Fields
        private string _computerName;
        #endregion
        #region Constructors
        public RequestGetExclusionList(UndeleteManager mgr) : base(mgr)
        {
        }
        #endregion

        #region Public Method s
        public void PerformRequest(string computerName = "")
        {
            PerformRequest(null, computerName);
        }
        #endregion

        #region Task [Request] Method
        public override uint PerformRequestAux(string computerName, object param, HandleCallBackData callback)
        {
            _computerName = computerName == "" ? _undeleteMgr.CurrentComputerName : computerName;
            return Service.StartGetCurrentExclusionListCallType(_computerName, callback);
        }
        #endregion

        #region Task [Request] Method
        public override void CopyResponseData(OutDataStruct data)
        {
            var cnt = data.uiCntStruct;
            var results = new IntPtr[cnt];
            // All uiCntStruct pointers are copied out before _output is cleared, then each is
            // converted in order.
            Marshal.Copy(data.output, results, 0, (Int32)cnt);
            _output.Clear();
            for (int i = 0; i < cnt; i++)
            {
                var fileDescr = Marshal.PtrToStringBSTR(results[i]);
                // A null string is left out, so _output can hold fewer items than the count.
                if (fileDescr != null)
                    _output.Add(fileDescr);
            }
        }
        #endregion
    }
}
