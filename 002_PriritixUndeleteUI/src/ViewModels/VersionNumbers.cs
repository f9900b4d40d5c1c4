using System;
using System.Linq;

namespace Priritix.Undelete.UI.ViewModels
{
    /// <summary>
    /// Helper Class for Version Numbers
    /// </summary>
    public class VersionNumbers
    {
        /// <summary>
        /// Construct objects with version strings that are xxx.xxx.yyy.zzz.
        /// </summary>
        public string MajorVersionNumber;            // xxx
        public string MinorVersionNumber;            // xxx
        public string BuildNumber;                   // yyy
        public string IncrementalBuildNumber;        // zzz

        /// <summary>
        /// Parse version numbers
        /// </summary>
        public VersionNumbers(string strVersion)
        {
            //tokenize into Major, Minor and Build and Incremental Build numbers	
            MajorVersionNumber = string.Empty;
            MinorVersionNumber = string.Empty;
            BuildNumber = string.Empty;
            IncrementalBuildNumber = string.Empty;

            if (string.IsNullOrEmpty(strVersion))
            {
                return;
            }

            var splitStrings = strVersion.Split('.');
            var count = splitStrings.Count();

            // Split always returns at least one element for a non-empty string, so this return is
            // never taken; "1.2" gives Major "1", Minor "2" and empty Build and Incremental.
            if (count == 0)
            {
                return;
            }

            if (count >= 1)
            { MajorVersionNumber = splitStrings[0]; }

            if (count >= 2)
            { MinorVersionNumber = splitStrings[1]; }

            if (count >= 3)
            { BuildNumber = splitStrings[2]; }

            // Parts past the fourth are ignored: "1.2.3.4.5" drops "5".
            if (count >= 4)
            { IncrementalBuildNumber = splitStrings[3]; }
        }
    }
}
