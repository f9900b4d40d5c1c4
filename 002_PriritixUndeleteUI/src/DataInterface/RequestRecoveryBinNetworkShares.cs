/*
 * Retrieves the remote network shares connected for the recovery bin and turns each native record
 * into a FileSystemItem. PerformRequestAux starts the call with an empty string rather than the
 * given computer name. CopyResponseData walks a packed array of RemoteShareOutputData records.
 */
using System;
using Undelete.API;
using System.Runtime.InteropServices;

namespace Priritix.Undelete.UI.DataInterface
{
    public class RequestRecoveryBinNetworkShares : UndeleteRequestBase<object, FileSystemItem>
    {
        public RequestRecoveryBinNetworkShares(UndeleteManager mgr)
            : base(mgr)
        {
            
        }

        public void PerformRequest(string computerName = "")
        {
            PerformRequest(null, computerName);
        }

        public override uint PerformRequestAux(string computerName,  object param, HandleCallBackData callback)
        {
            return Service.StartGetConnectedRemoteSharesCallType("", callback);
        }

        public override void CopyResponseData(OutDataStruct data)
        {
            IntPtr memPtr = data.output;
            uint count = data.uiCntStruct;

            _output.Clear();

            for (int i = 0; i < count; ++i)
            {
                // Records lie back to back, so after each read the pointer advances by the
                // marshaled size of one record; exactly count records are read.
                RemoteShareOutputData strct = (RemoteShareOutputData)Marshal.PtrToStructure(memPtr, typeof(RemoteShareOutputData));

                // Only an IsConnected value of exactly 1 marks the share as connected.
                bool isConeected = (strct.IsConnected == 1);

                _output.Add(new FileSystemItem(strct.ShareName, strct.ComputerName, isConeected, strct.uStatus));

                memPtr = new IntPtr(memPtr.ToInt64() + Marshal.SizeOf(typeof(RemoteShareOutputData)));
            }
        }

    }

   

}
