using Priritix.Undelete.UI.ViewModels;
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace Priritix.Undelete.UI.Utils
{
    /// <summary>
    /// Parses display paths written as "Label (X:)\dir", where the text in parentheses is the
    /// volume.
    /// </summary>
    public static class FileNameHelper
    {
        /// <summary>
        /// Group 1 is the text inside the last pair of parentheses and group 2 is everything after
        /// it.
        /// </summary>
        private const string FULL_PATH_REGEX = "^.*\\((.+)\\)(.*)";

        /// <summary>
        /// Adds a backslash only when the path lacks one, e.g. "C:" + "a.txt" gives "C:\a.txt".
        /// </summary>
        public static string AppendToPathName(string path, string file)
        {
            if (!path.EndsWith("\\"))
            {
                return path + "\\" + file;
            }
            else
            {
                return path + file;
            }
        }

        public static string GetDriveLetter(String path)
        {
            // The greedy ".*" takes the last parenthesised part, e.g. "Data (D:)" gives "D:"; no
            // match gives "".
            Match m = Regex.Match(path, "^.*\\((.+)\\)");
            if (!m.Success) return "";
            return m.Groups[1].ToString(); 
        }

        public static bool IsFullPath(string path)
        {
            Match m = Regex.Match(path, FULL_PATH_REGEX);
            if (m.Success)
			{
				return true;
			}

			return false;
        }


        /// <summary>
        /// Turns "Data (D:)\dir" into "D:\dir" and "Data (D:)" into "D:\"; other input is returned
        /// as is.
        /// </summary>
        public static string NormalizePathName(string path)
        {
            string normalized = path;
            Match m = Regex.Match(path, FULL_PATH_REGEX);
            if (m.Success)
            {
                String volumeName = m.Groups[1].ToString();
                String localPath = m.Groups[2].ToString();
                if (String.IsNullOrEmpty(localPath) || !localPath.StartsWith(@"\"))
                {
                    localPath = @"\" + localPath;
                }
                normalized = volumeName + localPath;
            }

            return normalized;
        }

        /// <summary>
        /// Keeps the file name and cuts the middle, e.g. with max 50 a 70-char path becomes "head\"
        /// + "...\" + name.
        /// </summary>
        public static String ShowLimitedFilePath(String filePath, int maxLength = 50)
        {
            //no need to go the extra distance
            if (String.IsNullOrEmpty(filePath) || filePath.Length <= maxLength) return filePath;

            //extract out filename
            var fileName = Path.GetFileName(filePath);

            //if we can't get a file name, that means we're a directory, so extract out the name manually
            //this should be in form partialpath\[filename]
            if (String.IsNullOrEmpty(fileName)) fileName = filePath.Substring(filePath.LastIndexOf('\\'));

            //if the file name is extremely long, it will destroy our calculation
            //perform a hacky cut-off at this point if its the case
            if (fileName.Length >= maxLength - 4) return fileName.Substring(0, (maxLength - 4)) + "...\\";

            //try to shorten the path, so that it fits in our maxLength
            //with a little bit of extra padding ( 4 chars )
            string partialPath = filePath.Substring(0, maxLength - fileName.Length - 4);

            //cut off whatever is after the slash, and add ...\ to notify / tip user 
            int lastSlash = partialPath.LastIndexOf('\\');
            // If the cut part has no backslash, lastSlash is -1 and the head becomes empty.
            partialPath = partialPath.Substring(0, lastSlash + 1);
            
            //add the file name back
            return partialPath + "...\\" + fileName;
        }

        /// <summary>
        /// A plain name becomes a contains-match, "log" gives "*log*"; names with * or ? are kept,
        /// and empty gives "*".
        /// </summary>
        public static string GetFilenameWithPattern(this string fileName)
        {
            return (!string.IsNullOrEmpty(fileName)) ? (!fileName.Contains("*") && !fileName.Contains("?") ? string.Format("*{0}*", fileName) : fileName) : "*";
        }

        /// <summary>
        /// Gets the path for given location for the root dir 
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static object GetRelativeDirectory(String path)
        {
            // The passed in path always has a volume prefix
            string normalizedPath = NormalizePathName(path);
            // Drops the volume part up to the first backslash, e.g. "D:\dir\a" gives "dir\a".
            int i = normalizedPath.IndexOf('\\');
            return normalizedPath.Substring(i + 1);
        }
    }
}
