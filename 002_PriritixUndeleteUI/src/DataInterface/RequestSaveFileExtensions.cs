/*
 * Saves the excluded file extensions of a computer. The list is first reduced to one entry per
 * extension ignoring case. Each remaining entry is turned into text by its own ToString, and the
 * concatenated text is sent with the entry count and a new Guid. The reply carries no data.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Undelete.API;

namespace Priritix.Undelete.UI.DataInterface
{
    public class RequestSaveFileExtensions : UndeleteRequestBase<List<ExcludeExtensionInfo>, object>
    {
        public RequestSaveFileExtensions(UndeleteManager mgr)
            : base(mgr)
        {
      
        }

        public override uint PerformRequestAux(string computerName, List<ExcludeExtensionInfo> input, HandleCallBackData callback)
        {
            List<ExcludeExtensionInfo> newList = EnsureUnique(input);
            string pFileExtensionString = ConvertToString(newList);

            var inputData = new SetFileExtensionInputData()
            {
                ComputerName = computerName,
                NumOfFileExtensions = (uint) newList.Count,
                pFileExtensionList = pFileExtensionString
            };

            return Service.StartSetFileExtensionCallType(Guid.NewGuid(), inputData, callback);
        }

        /// <summary>
        /// The first entry seen for each upper-cased extension is kept and later ones are dropped,
        /// and the result comes back sorted by the upper-cased extension. For example, "txt",
        /// "TXT", "doc" gives the "doc" entry followed by the first "txt" entry.
        /// </summary>
        private List<ExcludeExtensionInfo> EnsureUnique(List<ExcludeExtensionInfo> input)
        {
            SortedDictionary<string, ExcludeExtensionInfo> track = new SortedDictionary<string, ExcludeExtensionInfo>();
            string uppcase;
            foreach (ExcludeExtensionInfo info in input)
            {
                uppcase = info.Extension.ToUpper();
                if (track.ContainsKey(uppcase) == false)
                {
                    track.Add(uppcase, info);
                }
            }

            List<ExcludeExtensionInfo> retval = new List<ExcludeExtensionInfo>();
            foreach (ExcludeExtensionInfo elem in track.Values)
            {
                retval.Add(elem);
            }

            return retval;
        }


        /// <summary>
        /// Entries are appended with no separator, so each ToString result has to carry its own
        /// delimiting.
        /// </summary>
        private string ConvertToString(List<ExcludeExtensionInfo> input)
        {
            StringBuilder sb = new StringBuilder();

            foreach (ExcludeExtensionInfo info in input)
            {
                sb.Append(info.ToString());
            }

            return sb.ToString();
        }

        public override void CopyResponseData(OutDataStruct data)
        {

        }



    }
}
