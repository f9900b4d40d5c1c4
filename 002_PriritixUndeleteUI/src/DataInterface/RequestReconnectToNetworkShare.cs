/*
 * Reconnects an existing network share with the given user name and password and turns the
 * returned share record into a FileSystemItem exposed by Output.
 */
using System;
using System.Runtime.InteropServices;
using Undelete.API;

namespace Priritix.Undelete.UI.DataInterface
{
    public class RequestReconnectToNetworkShare : UndeleteRequestBase<CreateNewRemoteShareParam, object>
    {
        #region Fields
        FileSystemItem _networkShareInfo = null;
        #endregion
        #region Public Properties
        public FileSystemItem Output
        {
            get { return _networkShareInfo; }
        }
        #endregion
        #region Constructors
        public RequestReconnectToNetworkShare(UndeleteManager mgr) : base(mgr)
        {
        }
        #endregion
        #region Task [Request] Method
        public override uint PerformRequestAux(string computerName, CreateNewRemoteShareParam param, HandleCallBackData callback)
        {
            // A null or empty share name returns 0 without calling the service.
            if (String.IsNullOrEmpty(param.ShareName)) return 0;
            // This input carries the computer name and sends the share name as ShareName.
            return Service.StartReconnectRemoteShareCallType(new ReconnectRemoteShareInputData()
            {
                ComputerName = computerName,
                ShareName = param.ShareName,
                Password = param.Password,
                UseName = param.UserName
            }, callback);
        }
        #endregion
        #region Task [Request] Method
        public override void CopyResponseData(OutDataStruct data)
        {
            // The single reply record is read; IsConnected equal to 1 becomes true, any other
            // value false.
            var item = (RemoteShareOutputData)Marshal.PtrToStructure(data.output, typeof(RemoteShareOutputData));
            _networkShareInfo = new FileSystemItem(item.ShareName, item.ComputerName, item.IsConnected == 1, item.uStatus);
        }
        #endregion
    }
}
