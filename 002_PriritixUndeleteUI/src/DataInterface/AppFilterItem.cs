using System.Collections.Generic;

namespace Priritix.Undelete.UI.DataInterface
{
    /// <summary>
    /// An application and the file extensions of its documents. ToString gives the
    /// "&lt;App|ext|ext&gt;" chunk that RequestSaveAppFilterInfo sends and RequestGetAppFilterInfo
    /// reads back.
    /// </summary>
    public class AppFilterItem
    {
        public AppFilterItem()
        {
            ExtensionList = new List<string>();
        }

        public AppFilterItem(string appName, List<string> extensionList)
        {
            AppName = appName;
            ExtensionList = extensionList;
        }

        public string AppName { get; set; }
        public List<string> ExtensionList { get; set; }

        public override string ToString()
        {
            return "<" + AppName + (ExtensionList.Count > 0 ? "|" + string.Join("|", ExtensionList) : "") + ">";
        }
    }
}
