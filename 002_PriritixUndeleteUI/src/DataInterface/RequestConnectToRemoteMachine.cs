/*
 * Starts a connection to a remote machine, sending the credentials given as the request parameter;
 * nothing from the reply is kept.
 */
using Undelete.API;

namespace Priritix.Undelete.UI.DataInterface
{
    public class RequestConnectToRemoteMachine : UndeleteRequestBase<UserCredentials, object>
    {
        #region Constructors
        public RequestConnectToRemoteMachine(UndeleteManager mgr) : base(mgr)
        { 
        }
        #endregion
        #region Task [Request] Method
        /// <summary>
        /// The user name sent is credentials.FullUserName, together with its password, in one
        /// RemoteConnectInput.
        /// </summary>
        public override uint PerformRequestAux(string computerName, UserCredentials credentials, HandleCallBackData callback)
        {
            return Service.StartConnectRemoteMachineCallType(new RemoteConnectInput()
            {
                ComputerName = computerName,
                UserName = credentials.FullUserName,
                Password = credentials.Password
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
