/*
 * Lists the volumes that have a recovery bin on the manager's current computer and returns them as
 * drive items. The reply is an array of BSTR pointers, which is copied into _output after the list
 * is cleared.
 */
using System;
using Undelete.API;
using System.Runtime.InteropServices;

namespace Priritix.Undelete.UI.DataInterface
{
    public class RequestRecoveryBinVolumes : UndeleteRequestBase<object, FileSystemItem>
    {
        public RequestRecoveryBinVolumes(UndeleteManager mgr)
            : base(mgr)
        {
    
        }

        public void PerformRequest(string computerName = "")
        {
            PerformRequest(null, computerName);
        }

        public override uint PerformRequestAux(string computerName, object param, HandleCallBackData callback)
        {
            // The computerName argument is not used; the manager's CurrentComputerName is sent in
            // every case.
            return Service.StartGetRecoveryBinListCallType(_undeleteMgr.CurrentComputerName, callback);
        }

        public override void CopyResponseData(OutDataStruct data)
        {
            uint count = data.uiCntStruct;

            IntPtr[] aStrings = new IntPtr[count];
            // Copies count pointers out of native memory first, then reads each one as a BSTR.
            Marshal.Copy(data.output, aStrings, 0, (int)count);

            _output.Clear();

            for (uint i = 0; i < count; ++i)
            {
                string str = Marshal.PtrToStringBSTR(aStrings[i]);
                _output.Add(new FileSystemItem(str, FileSystemObjectType.Drive));
            }
        }
    }
}
