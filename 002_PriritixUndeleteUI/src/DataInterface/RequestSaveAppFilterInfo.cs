/*
 * Saves the application filter list of a computer. Each AppFilterItem is turned into text by its
 * own ToString, and the pieces are joined with no separator, so any delimiting has to come from
 * that ToString. The joined text goes out in one service call, and the reply carries no data.
 */
using System.Collections.Generic;
using System.Text;
using Undelete.API;

namespace Priritix.Undelete.UI.DataInterface
{
    public class RequestSaveAppFilterInfo : UndeleteRequestBase<List<AppFilterItem>, object>
    {
        public RequestSaveAppFilterInfo(UndeleteManager mgr)
            : base(mgr)
        {

        }

        public override uint PerformRequestAux(string computerName, List<AppFilterItem> items, HandleCallBackData callback)
        {
            StringBuilder sb = new StringBuilder();

            foreach (AppFilterItem item in items)
            {
                sb.Append(item.ToString());
            }

            var input = new ApplicationExtensionInputData()
            {
                ComputerName = computerName,
                ExtensionList = sb.ToString()
            };

            return Service.StartSetApplicationFiltersList(input, callback);
        }

        public override void CopyResponseData(OutDataStruct data)
        {
            
        }

    }
}
