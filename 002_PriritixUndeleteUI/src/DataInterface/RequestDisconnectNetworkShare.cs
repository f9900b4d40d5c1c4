/*
 * Asks the service to disconnect a network share on a computer and remembers which share and
 * computer were asked for, so callers can read them back through RequestedShareName and
 * RequestedComputerName.
 */
using Undelete.API;

namespace Priritix.Undelete.UI.DataInterface
{
    public class RequestDisconnectNetworkShare : UndeleteRequestBase<string, object>
    {
        #region Fields
        private string _requestedShareName;
        private string _requestedComputerName;
        #endregion
        #region Constructors
        public RequestDisconnectNetworkShare(UndeleteManager mgr) : base(mgr)
        {
        }
        #endregion
        #region Public Properties
        // The share that was previously sent in the request to Disconnect the Share. 
        public string RequestedShareName
        {
            get { return _requestedShareName; }
        }
        /// <summary>
        /// The computer name from the latest PerformRequestAux call, null before any request.
        /// </summary>
        public string RequestedComputerName
        {
            get { return _requestedComputerName; }
        }
        #endregion

        #region Task [Request] Method
        public override uint PerformRequestAux(string computerName, string shareName, HandleCallBackData callback)
        {
            DisconnectRemoteShareInputData data = default(DisconnectRemoteShareInputData);
            data.ComputerName = computerName;
            data.ShareName = shareName;
            // Stored at request time because CopyResponseData keeps nothing from the reply.
            _requestedShareName = shareName;
            _requestedComputerName = computerName;
            return Service.StartDisconnectRemoteShareCallType(data, callback);
        }
        #endregion
        #region Task [Request] Method
        public override void CopyResponseData(OutDataStruct data)
        {

        }
        #endregion
    }
}
