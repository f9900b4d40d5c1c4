/*
 * Reads the progress of free-space wipe jobs on a computer. CopyResponseData walks a packed array
 * of GetWipeProgOutputData records, one per job. It rebuilds _output with each job's volume,
 * automatic flag, percent done, start time, error and job id.
 */
using System;
using Undelete.API;
using System.Runtime.InteropServices;

namespace Priritix.Undelete.UI.DataInterface
{
    public class RequestWipeFreeSpaceProgress : UndeleteRequestBase<object, WipeProgressInfo>
    {
        public RequestWipeFreeSpaceProgress(UndeleteManager mgr)
            : base(mgr)
        {
            
        }

        public void CancelRequest(bool notifyUI)
        {
        }

        public void PerformRequest(string computerName = "")
        {
            PerformRequest(null, computerName);
        }

        public override uint PerformRequestAux(string computerName, object param, HandleCallBackData callback)
        {
            // The computer name is sent as given, with no fallback to the current computer.
            return Service.StartCtlGetWipeProgCallType(computerName, callback);
        }

        public override void CopyResponseData(OutDataStruct data)
        {
            IntPtr memPtr = data.output;
            uint count = data.uiCntStruct;

            _output.Clear();

            for (int i = 0; i < count; ++i)
            {
                var strct = (GetWipeProgOutputData)Marshal.PtrToStructure(memPtr, typeof(GetWipeProgOutputData));
                // isAutomatic counts as true only when it is exactly 1, and the start time is a
                // FILETIME that DateTime.FromFileTime converts to local time.
                _output.Add(new WipeProgressInfo(strct.wcVolSpec, (strct.isAutomatic == 1), (int)strct.ulPercentDone,
                    DateTime.FromFileTime((long)strct.ullStartTime), strct.ulJobError, strct.wipeJobId));
                // Advances by one record's marshaled size per job, since the records lie back to
                // back.
                memPtr = new IntPtr(memPtr.ToInt64() + Marshal.SizeOf(typeof(GetWipeProgOutputData)));
            }
        }
      
    }
}
