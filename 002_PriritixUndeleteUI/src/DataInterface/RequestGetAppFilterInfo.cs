/*
 * Reads the application filter list from the service as one string and turns it into AppFilterItem
 * entries, each an application name with its file extensions.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Undelete.API;

namespace Priritix.Undelete.UI.DataInterface
{
    public class RequestGetAppFilterInfo : UndeleteRequestBase<object, AppFilterItem>
    {
        #region Constructors
        public RequestGetAppFilterInfo(UndeleteManager mgr) : base(mgr)
        {
        }
        #endregion
        #region Public Methods 
        public void PerformRequest(string computerName = "")
        {
            PerformRequest(null, computerName);
        }
        #endregion
        #region Task [Request] Method
        public override uint PerformRequestAux(string computerName, object param, HandleCallBackData callback)
        {
            // An empty computer name falls back to the manager's current computer.
            computerName = computerName == "" ? _undeleteMgr.CurrentComputerName : computerName;
            return Service.StartGetApplicationExtensionList(computerName, callback);
        }
        #endregion
        #region Task [Request] Method
        public override void CopyResponseData(OutDataStruct data)
        {
            _output.Clear();
            string output = Marshal.PtrToStringAuto(data.output);
            // Splits on each '<' and each '>' character, not on the pair; "<Editor|txt|log>" gives
            // the pieces "", "Editor|txt|log" and "".
            string[] infoList = output.Split("<>".ToCharArray());
            foreach (var entry in infoList)
            {
                // Pieces of three characters or fewer after trimming, such as the empty ones
                // between brackets, are skipped.
                if (entry.Trim().Length <= 3)
                    continue;
                string[] details = entry.Trim().Split('|');
                if (details.Length == 0) // nothing return
                    continue;
                // The first '|' field is the application name and every later field an extension,
                // so the example gives "Editor" with txt and log.
                string appName = details[0];
                List<string> exstList = new List<string>();
                for (int i = 1; i < details.Length; i++)
                {
                    exstList.Add(details[i]);
                }
                AppFilterItem fileEntry = new AppFilterItem(appName, exstList);
                _output.Add(fileEntry);
            }
        }
        #endregion

    }
}
