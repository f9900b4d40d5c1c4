/*
 * Asks the service to cancel a running free-space wipe job on a computer, identified by its ulong
 * job id; nothing from the reply is kept.
 */
using Undelete.API;

namespace Priritix.Undelete.UI.DataInterface
{
    public class RequestCancelWipeFreeSpace : UndeleteRequestBase<ulong, object>
    {
        #region Fields
        #endregion
        #region Constructors
        public RequestCancelWipeFreeSpace(UndeleteManager mgr) : base(mgr)
        {
        }
        #endregion
        #region Public Methods
        public void CancelRequest(bool notifyUI)
        {

        }
        #endregion
        #region Task [Request] Method

        /// <summary>
        /// Packs the computer name and wipe job id into a WipeFreeSpaceCancelInput and returns the
        /// uint the service gives back; the outcome arrives through the callback.
        /// </summary>
        public override uint PerformRequestAux(string computerName, ulong wipeJobId, HandleCallBackData callback)
        {
            return Service.StartCtlCancelManualWipeCallType(new WipeFreeSpaceCancelInput()
            {
                ComputerName = computerName,
                wipeId = wipeJobId
            }, callback);
        }
        #endregion
        #region Task [Request] Method
        public override void CopyResponseData(OutDataStruct data)
        {

        }
        #endregion

    }
}
