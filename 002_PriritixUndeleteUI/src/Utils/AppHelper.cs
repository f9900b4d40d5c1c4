/*
 * Opens help topics from the compiled help file and builds the machine's fully qualified name. On
 * each call, the static UseWinHelp flag picks between the Windows Forms help viewer and launching
 * hh.exe. A failed launch is shown to the user and logged, not thrown.
 */
using Priritix.Logging;
using Priritix.Undelete.UI.Framework;
using Priritix.Undelete.UI.Properties;
using Priritix.Undelete.UI.Views;
using System;
using System.Net;
using System.Net.NetworkInformation;

namespace Priritix.Undelete.UI.Utils
{
    public class AppHelper
    {
        /// <summary>
        /// Flag to indicate if WinHelp or HH.exe should be used
        /// </summary>
        public static bool UseWinHelp { get; set; }

        public static void ShowHelp()
        {
            ShowHelp(AppConstants.HelpTopicDefault);
        }

        public static void ShowHelp(string helpTopic)
        {
            if (UseWinHelp)
                System.Windows.Forms.Help.ShowHelp(null, AppConstants.HELP_FILE, helpTopic);
            else
                ShowExternalHelp(helpTopic);
        }

        private static void ShowExternalHelp(string helpTopic)
        {
            try
            {
                // hh.exe takes file::/topic, e.g. Undelete.chm::/Welcome_to_Undelete.htm.
                System.Diagnostics.Process.Start("hh.exe", AppConstants.HELP_FILE + "::/" + helpTopic);
            }
            catch (Exception e)
            {
                ErrorHandler.ShowError(Strings.Error_UnableToOpenHelp);
                LogHelper.Log(e, "Failed to open help for help topic: " + helpTopic);
            }
        }

        public static string GetFQDN()
        {
            String fqdn = String.Empty;
            try
            {
                String domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;
                String hostName = Dns.GetHostName();

                // An empty domain is contained in every string, so a machine without a domain
                // returns the bare host name; otherwise "pc1" and "corp.local" give
                // "pc1.corp.local".
                if (!hostName.Contains(domainName))
                {
                    fqdn = hostName + "." + domainName;
                }
                else
                {
                    fqdn = hostName;
                }
            }
            catch (Exception)
            {
                // Any lookup failure yields an empty string instead of an exception.
                fqdn = String.Empty;
            }
            return fqdn;
        }
    }
}
