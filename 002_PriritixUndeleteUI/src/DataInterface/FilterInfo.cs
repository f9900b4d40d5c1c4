/*
 * Search criteria for deleted files: application, file name, folder, computer, a time value and
 * flags for searching the whole computer and subfolders. ToString turns them into localized status
 * lines, one line per set field. Empty text fields are skipped, and IncludeSubfolders is not
 * shown.
 */
using System;
using System.Text;
using Priritix.Undelete.UI.Properties;

namespace Priritix.Undelete.UI.DataInterface
{
    public class FilterInfo
    {
        public bool IncludeSubfolders;
        public string ComputerName { get; set; }
        public string AppName { get; private set ; }
        public string FileName { get; private set; }
        public string ParentDirectory { get; set; }
        public ulong Time { get; private set; } 
        public bool SearchEntireComputer { get; private set; }
        
        /// <summary>
        /// With no arguments, every text is empty, Time is 0 and both flags are false.
        /// </summary>
        public FilterInfo(string appName = "", string fileName = "", string dir = "", ulong time = 0, bool entireComputer = false, string computerName = "", bool includeSubfolders = false)
        {
            this.ComputerName = computerName;
            this.FileName = fileName;
            this.ParentDirectory = dir;
            this.Time = time; 
            this.SearchEntireComputer = entireComputer;
            this.AppName = appName;
            this.IncludeSubfolders = includeSubfolders; 
        }

        public override string ToString()
        {
            var sb = new StringBuilder(256);

            sb.Append(Strings.StatusLine_Search_entire_computer).Append(" ").AppendLine(this.SearchEntireComputer ? Strings.Common_Yes : Strings.Common_No);            

            if (!string.IsNullOrEmpty(this.ComputerName))
            {
                sb.Append(Strings.StatusLine_Computer).Append(" ").AppendLine(this.ComputerName); 
            }
            if (!string.IsNullOrEmpty(this.ParentDirectory))
            {
                sb.Append(Strings.StatusLine_Folder).Append(" ").AppendLine(this.ParentDirectory);                
            }
            if (!string.IsNullOrEmpty(this.FileName))
            {
                sb.Append(Strings.StatusLine_File).Append(" ").AppendLine(this.FileName); 
            }
            if (!string.IsNullOrEmpty(this.AppName))
            {
                sb.Append(Strings.StatusLine_Application).Append(" ").AppendLine(this.AppName);
            }
            // A Time above 86400 shows the seven-day text, and 1 through 86400 shows the 24-hour
            // text. For example, 604800 gives the seven-day text and 3600 the 24-hour one. A Time
            // of 0 leaves this null and adds no line.
            string time = this.Time > 86400 ? Strings.StatusLine_Last7Days : this.Time > 0 ? Strings.StatusLine_Last24Hours : null;
            if (this.Time > 0)
            {
                sb.Append(Strings.StatusLine_Time_frame).Append(" ").AppendLine(time);
            }
            // Strips the final line break. The whole-computer line is always written, so there is
            // always one to remove.
            sb.Length -= Environment.NewLine.Length;

            return sb.ToString(); 
        }

    }
}
