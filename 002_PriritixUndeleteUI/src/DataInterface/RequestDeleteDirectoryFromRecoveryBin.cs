/*
 * Asks the service to delete a directory from the recovery bin on a computer; the request's string
 * parameter names that directory.
 */
using Undelete.API;

namespace Priritix.Undelete.UI.DataInterface
{
    public class RequestDeleteDirectoryFromRecoveryBin : UndeleteRequestBase<string, object>
    {
        #region Fields
        #endregion
        #region Constructors
        public RequestDeleteDirectoryFromRecoveryBin(UndeleteManager mgr) : base(mgr)
        {
        }
        #endregion
        #region Task [Request] Method
        public override uint PerformRequestAux(string computerName, string directory, HandleCallBackData callback)
        {
            // The directory goes in as the input's ParentDirectory, and CopyResponseData keeps
            // nothing from the reply.
            return Service.StartDeleteDirectoryCallType(new DeleteRecoveryBinDirectoryInputData()
            {
                ComputerName = computerName,
                ParentDirectory = directory
            }, callback);
        }
        #endregion
        #region Task [Request] Methods
        public override void CopyResponseData(OutDataStruct data)
        {
        }
        #endregion
    }
}
