/*
 * Holds the UI's shared constants: window and list column sizes, count and batch limits, byte-size
 * multipliers, time spans, registry key and value names, help file and topic names, the log file
 * location and display strings. Most are compile-time consts. The rest are static fields, set in
 * declaration order when the class is first used, which is why LOG_FILE_PATH can build on
 * PRODUCT_DATA_FOLDER and COMPANY_DATA_FOLDER declared above it.
 */
using Priritix.Undelete.UI.Contracts;
using Priritix.Undelete.UI.Framework;
using Priritix.Undelete.UI.Properties;
using System;
using System.ComponentModel.Composition;
using System.IO;

namespace Priritix.Undelete.UI.Utils
{
    public class AppConstants
    {
        public const double WINDOW_MIN_HEIGHT = 600.0;

        public const int DELETED_FILES_UI_UPDATE_IN_MILLISECONDS = 100;

        public const int MAX_RECENTLY_DEFRAG_FILES_PER_VOLUME = 100;

        /// <summary>
        /// Equal to Int32.MaxValue, 2,147,483,647, the largest count an int can hold.
        /// </summary>
        public const int MAXIMUM_DELETED_FILES_COUNT = Int32.MaxValue;

        /// <summary>
        /// Used for UCP, Image and Job names; limit is 260
        /// </summary>
        public const int MAX_PATHNAME = 260;

        /// <summary>
        /// Used for directory and file names; limit is 248
        /// </summary>
        public const int MAX_FILENAME = 248;

        public const int MAX_DIGDEEPER_FILENAME_FILTER = 80;

        public const int MIN_NUMBER_OF_FILES_FOR_WARNING = 1000;

        public const int MAX_FILES_IN_RESTORE_REPORT = 25;

        public const int RESTORE_QUEUE_BATCH_SIZE = 10000;

        public const int DELETE_QUEUE_BATCH_SIZE = 10000;

        public const int MAX_TRIAL_DAYS = 10000;

        public const char EmDash = '—';

        public const char EnDash = '–';

        public const char Bullet = '•';

        /// <summary>
        /// MB = 1024 × 1024 = 1,048,576 and GB = 1024 × MB = 1,073,741,824; the type is long
        /// because TB, further down, exceeds the int range.
        /// </summary>
        public const long KB = 1024;

        public const long MB = KB * KB;

        public const long GB = KB * MB;
        /// <summary>
        /// A 750 ms span; MaximumTimeWithoutData below is 900 s, which is 15 minutes.
        /// </summary>
        public static readonly TimeSpan TextChangedDelayInterval = TimeSpan.FromMilliseconds(750);

        public static readonly TimeSpan MaximumTimeWithoutData = TimeSpan.FromSeconds(900);

        public static readonly string REGISTRY_KEY_NAME = @"SOFTWARE\Zalvodor Corporation\Undelete";

        public static readonly string REGISTRY_PATH_VALUE_NAME = "PathName";

        public static readonly string UNDELETE_SERVICE_EXE_NAME = "UdServe.exe";

        public static readonly string REGISTRY_REGISTRATION_URL = "UdRegisterURL";

        public static readonly string REGISTRY_UPDATES_URL = "UdUpdateURL";

        public static readonly string REGISTRY_RID = "RID";

        public static readonly string REGISTRY_LCID = "LCID";

        public static readonly string REGISTRY_TRIALWARE_REMINDER_URL = "TrialwareReminderUrl";

        public static readonly string EVENT_LOG_SOURCE = "Undelete";

        public static readonly int EVENT_LOG_EVENT_ID = 0;

        public static readonly string COMPANY_DATA_FOLDER = @"Priritix Technologies";

        /// <summary>
        /// Static readonly fields initialize in textual order, so COMPANY_DATA_FOLDER must stay
        /// above this line; if it moved below, it would still be null here and the result would be
        /// just a backslash followed by Undelete.
        /// </summary>
        public static readonly string PRODUCT_DATA_FOLDER = COMPANY_DATA_FOLDER + '\\' + "Undelete";

        public static readonly string LOG_FILE_NAME = "UndeleteUI.log";

        /// <summary>
        /// Resolves under the machine-wide ProgramData folder, shared by every user, e.g.
        /// ...\ProgramData\Priritix Technologies\Undelete\UndeleteUI.log.
        /// </summary>
        public static readonly string LOG_FILE_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), PRODUCT_DATA_FOLDER + '\\' + LOG_FILE_NAME);

        public static readonly string Exception = "Exception:";

        /// <summary>
        /// Unlike WINDOW_MIN_HEIGHT, this is a plain static field, so any code can change the
        /// minimum width at run time.
        /// </summary>
        public static double WINDOW_MIN_WIDTH = 830.0;

        public const int MIN_LISTVIEW_COLUMN_WIDTH = 20;

        /// <summary>
        /// 60 × 60 × 24 = 86,400 seconds; the week constant multiplies it by 7 for 604,800.
        /// </summary>
        public const int SECONDS_IN_ONE_DAY = 60 * 60 * 24;
        public const int SECONDS_IN_ONE_WEEK = SECONDS_IN_ONE_DAY * 7;

        /// <summary>
        /// The dash here is the en dash, the same character as EnDash.
        /// </summary>
        public const string SpaceDashSpace = " – ";
        public const string Space = " ";

        public const string LocalHost = "localhost";

        public const string INVALID_ARGUMENT = "Invalid Argument";

        /// <summary>
        /// Declared after GB, but consts may reference each other in any order; 1024 × GB =
        /// 1,099,511,627,776.
        /// </summary>
        public const long TB = KB * GB;

        public const string HELP_FILE = "Undelete.chm";
        /// <summary>
        /// HelpTopicDefault is the topic AppHelper.ShowHelp() opens when no topic is given.
        /// </summary>
        public const string HelpTopicDefault = "Welcome_to_Undelete.htm";
        public const string HelpTopicWhatsNew = "Whats_New.htm";

        public const string DebugTitle = "Debug";

        public const string StackTrace = "StackTrace:";

        public const string LoremIpsum = "Lorem Ipsum is simply dummy text of the printing and typesetting industry. Lorem Ipsum has been the industry's standard dummy text ever since the 1500s, when an unknown printer took a galley of type and scrambled it to make a type specimen book. It has survived not only five centuries, but also the leap into electronic typesetting, remaining essentially unchanged. It was popularised in the 1960s with the release of Letraset sheets containing Lorem Ipsum passages, and more recently with desktop publishing software like Aldus PageMaker including versions of Lorem Ipsum.";

        public const string BUY_NOW_URL = "http://www.vendor.example/purchase/purchase.aspx";
    }
}
