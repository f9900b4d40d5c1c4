/*
 * Starts wiping the free space of a volume on a computer. The volume name and computer name are
 * sent as given, and the reply carries no data.
 */
using Undelete.API;

namespace Priritix.Undelete.UI.DataInterface
{
    public class RequestWipeFreeSpace : UndeleteRequestBase<string, object>
    {
        public RequestWipeFreeSpace(UndeleteManager mgr)
            : base(mgr)
        {
            
        }

        public void CancelRequest(bool notifyUI)
        {
        }


        public override uint PerformRequestAux(string computerName, string volume, HandleCallBackData callback)
        {
            // An empty computer name is not replaced by the current computer here, unlike several
            // other requests.
            var inp = new WipeFreeSpaceInputData()
            {
                ComputerName = computerName,
                VolumeName = volume
            };

            return Service.StartWipeFreeSpaceCallType(inp, callback);
        }

        public override void CopyResponseData(OutDataStruct data)
        {
            
        }
    }

    }
