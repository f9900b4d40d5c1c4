/*
 * Replaces the exclusion list of a computer. PerformRequestAux removes duplicates that differ only
 * in case, joins the remaining entries with '|', and sends the count and the joined text along
 * with a fresh Guid. The reply carries no data.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Undelete.API;

namespace Priritix.Undelete.UI.DataInterface
{
    public class RequestSaveExclusionList : UndeleteRequestBase<List<string>, object>
    {
        public RequestSaveExclusionList(UndeleteManager mgr)
            : base(mgr)
        {
      
        }

        /// <summary>
        /// Keys are the upper-cased strings, so the result holds one entry per value ignoring case,
        /// sorted by that key. For example, ["b","A","a"] gives keys B and A, and "a" replaces "A"
        /// under A because the lookup uses the unconverted string, which yields ["a","b"].
        /// </summary>
        private static List<string> EnsureStringsAreUnique(List<string> strings)
        {
            SortedDictionary<string, string> track = new SortedDictionary<string, string>();
            foreach (string elem in strings)
            {
                if (track.ContainsKey(elem) == false)
                {
                    track[elem.ToUpper()] = elem;
                }
            }

            List<string> retval = new List<string>();
            foreach (string elem in track.Values)
            {
                retval.Add(elem);
            }

            return retval;
        }

        private static string ConcatenateExclusions(List<string> exclusions)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string exclusion in exclusions)
            {
                sb.Append(exclusion + "|");
            }

            // The trailing separator after the last item is trimmed, so ["x","y"] gives "x|y".
            return sb.ToString().TrimEnd("|".ToCharArray());
        }

        public override uint PerformRequestAux(string computerName, List<string> vals, HandleCallBackData callback)
        {
            Guid guid = Guid.NewGuid();

            var input = new ExclusionListInputData();

            vals = EnsureStringsAreUnique(vals);

            // An empty name falls back to the manager's current computer.
            input.ComputerName = (computerName != "") ? computerName : _undeleteMgr.CurrentComputerName;
            // The count is taken after duplicates are removed, so it matches the number of items
            // in the joined list.
            input.NumOfExclusions = (uint)vals.Count;
            input.pExclusionList = ConcatenateExclusions(vals);
            return Service.StartSetNewExclusionListCallType(guid, input, callback);
        }

        public override void CopyResponseData(OutDataStruct data)
        {
        }

    }

}
