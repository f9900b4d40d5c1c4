/*
 * Reads licensing data from the service and condenses it into a ProductData exposed by Output:
 * edition, trial and expiry flags, days left, a major version and the full version string.
 * CallbackInformation describes that data once it exists and is empty before.
 */
using System;
using System.Runtime.InteropServices;
using Undelete.API;

namespace Priritix.Undelete.UI.DataInterface
{
    public class RequestGetProductData : UndeleteRequestBase<object, object>
    {
        #region Fields
        private ProductData _prodData = null;
        #endregion
        #region Constructors
        public RequestGetProductData(UndeleteManager mgr) : base (mgr)
        {
        }
        #endregion
        #region Public Properties
        public ProductData Output
        {
            get
            {
                return _prodData;
            }
        }
        #endregion
        #region Public Methods 
        public void PerformRequest(string computerName = "")
        {
            PerformRequest(null, computerName);
        }
        #endregion
        #region Task [Request] Method
        protected override string CallbackInformation {
            get {
                if (_prodData == null)
                    return String.Empty;
                return _prodData.ToString();
            }
        }
        public override uint PerformRequestAux(string computerName, object param, HandleCallBackData callback)
        {
            return Service.StartGetLicensingInfoCallType(computerName, callback);
        }
        #endregion
        #region Task [Request] Method
        public override void CopyResponseData(OutDataStruct data)
        {
            var outputData = (UndeleteLicenseData)Marshal.PtrToStructure(data.output, typeof(UndeleteLicenseData));
            // get edition
            UndeleteEdition edition;
            // UDEdition 2, 4 and 6 map to Professional, Recover_1 and Recover_2; any other value
            // is Free.
            if (outputData.UDEdition == 2) edition = UndeleteEdition.Professional;
            else if (outputData.UDEdition == 4) edition = UndeleteEdition.Recover_1;
            else if (outputData.UDEdition == 6) edition = UndeleteEdition.Recover_2;
            else edition = UndeleteEdition.Free;
            // get version
            string version = outputData.VersionString;
            // The major version is the trimmed text before the first dot: "8.1" gives "8". With no
            // dot, or a dot at position 0, the version becomes "7".
            int index = outputData.VersionString.IndexOf(".");
            if (index > 0)
                version = outputData.VersionString.Substring(0, index).Trim();
            else
                version = "7";
            // done
            int daysLeft = (int)outputData.TrialDaysRemaining;
            bool isTrial = outputData.isTrial == 1;
            bool isExpired = outputData.isExpired == 1;
            // The Free edition is always reported as expired, whatever the service says.
            if (edition == UndeleteEdition.Free)
                isExpired = true;
            _prodData = new ProductData(isTrial, isExpired, edition, daysLeft, version, outputData.VersionString);
        }
        #endregion
    }
}
