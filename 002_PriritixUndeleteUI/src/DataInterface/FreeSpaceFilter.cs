/*
 * Filter for a free-space scan: a folder path, a file-name filter and whether subfolders are
 * included. ToString shows it as localized status lines.
 */
using System;
using System.Text;
using Priritix.Undelete.UI.Properties;

namespace Priritix.Undelete.UI.DataInterface
{
    public class FreeSpaceFilter
    {
        public string Path; 
        public string FileNameFilter;
        public bool IncludeSubDir; 

        public FreeSpaceFilter(string path, string file, bool includeSubDirs)
        {
            Path = path;
            FileNameFilter = file;
            IncludeSubDir = includeSubDirs; 
        }

        public override string ToString()
        {
            var sb = new StringBuilder(256);

            if (!string.IsNullOrEmpty(this.Path))
            {
                sb.Append(Strings.StatusLine_Folder).Append(" ").AppendLine(this.Path);
            }
            if (!string.IsNullOrEmpty(this.FileNameFilter))
            {
                sb.Append(Strings.StatusLine_File).Append(" ").AppendLine(this.FileNameFilter); 
            }

            // This line is always written, so the text is never empty and the next step always has
            // a trailing newline to strip.
            sb.Append(Strings.StatusLine_Include_subfoldres).Append(" ").AppendLine(this.IncludeSubDir ? Strings.Common_Yes : Strings.Common_No);

            sb.Length -= Environment.NewLine.Length;

            return sb.ToString(); 

        }

    }
}
