/*
 * Empties the recovery bins on a computer and exposes progress, a volume label and percentage per
 * reply, through Output. PerformRequest takes no parameter and passes null, and
 * CallbackInformation describes the latest progress.
 */
using System;
using System.Runtime.InteropServices;
using Undelete.API;
using Priritix.Logging;

namespace Priritix.Undelete.UI.DataInterface
{
    public class RequestEmptyAllRecoveryBins : UndeleteRequestBase<object, object>
    {
        #region Fields
        private EmptyAllRecoveryBinsProgressInfo _progressInfo;
        #endregion
        #region Public Properties
        public EmptyAllRecoveryBinsProgressInfo Output
        {
            get { return _progressInfo; }
        }
        #endregion
        #region Constructors
        public RequestEmptyAllRecoveryBins(UndeleteManager mgr) : base(mgr)
        {
        }
        #endregion
        #region Public Methods 
        /// <summary>
        /// Forwards to the base PerformRequest with a null parameter; the computer name reaches the
        /// service unchanged, even when empty.
        /// </summary>
        public void PerformRequest(string computerName = "")
        {
            PerformRequest(null, computerName);
        }
        #endregion
        #region Task [Request] Method
        protected override string CallbackInformation
        {
            get
            {
                // Empty until the first progress reply arrives.
                if (_progressInfo == null)
                    return String.Empty;
                return _progressInfo.ToString();
            }
        }
        public override uint PerformRequestAux(string computerName, object param, HandleCallBackData callback)
        {
            return Service.StartEmptyRecycleBinCallType(computerName, callback);
        }
        #endregion
        #region Task [Request] Method
        public override void CopyResponseData(OutDataStruct data)
        {
            var output = (EmptyRecycleBinOutputData)Marshal.PtrToStructure(data.output, typeof(EmptyRecycleBinOutputData));
            // Each reply replaces the previous progress; uPercentDone is cast to int.
            _progressInfo = new EmptyAllRecoveryBinsProgressInfo(output.VolumeLabel, (int)output.uPercentDone);
        }
        #endregion
    }
}
