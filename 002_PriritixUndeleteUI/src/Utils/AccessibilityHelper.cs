/*
 * Switches the application's merged resource dictionaries between a default theme and a
 * high-contrast theme. Once SubscribeSystemEvents is called, each system user-preference change
 * compares SystemParameters.HighContrast with the last recorded state and loads the matching three
 * dictionaries only when the two differ. SetTheme replaces the whole MergedDictionaries list; if a
 * file fails to load, it restores the previous list and reports the theme and the failing file.
 * SystemEvents is static, so the handler stays attached until UnsubscribeSystemEvents removes it.
 */
using Priritix.Logging;
using Priritix.Undelete.UI.ViewModels;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Priritix.Undelete.UI.Utils
{
    public class AccessibilityHelper
    {
        /// <summary>
        /// Starts false, so a system already in high contrast gets that theme at the first
        /// preference change, unless a caller sets this value beforehand.
        /// </summary>
        static public bool PrevHighContrast { get; set; }

        static public bool HighContrast
        {
            get
            {
                return SystemParameters.HighContrast;
            }
        }

        static public void SubscribeSystemEvents()
        {
            SystemEvents.UserPreferenceChanged += SystemEvents_UserPreferenceChanged;
        }

        static public void UnsubscribeSystemEvents()
        {
            SystemEvents.UserPreferenceChanged -= SystemEvents_UserPreferenceChanged;
        }

        private static void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            if (HighContrast == PrevHighContrast)
                return;

            if (HighContrast)
                SetHighContrastTheme();
            else
                SetDefaultTheme(); 

            // Recorded after the switch, so later preference events without a contrast change do
            // nothing.
            PrevHighContrast = HighContrast;
        }

        public static void SetDefaultTheme()
        {
            LogHelper.Log(LogLevel.DEBUG, "Setting Theme --> Default");

            // Order matters, because keys in later merged dictionaries take precedence over
            // earlier ones; the converter library is loaded first in both themes.
            string[] files = new string[]
            {
                @"ResourceDictionaries/ConverterLibrary.xaml",
                @"ResourceDictionaries/DefaultTheme/CustomColors.xaml",
                @"ResourceDictionaries/DefaultResourceLibrary.xaml"
            };

            SetTheme(Undelete.UI.Properties.Strings.Common_ThemeName_Default, files);
        }

        public static void SetHighContrastTheme()
        {
            LogHelper.Log(LogLevel.DEBUG, "Setting Theme --> High Contrast");

            string[] files = new string[]
            {
                @"ResourceDictionaries/ConverterLibrary.xaml",
                @"ResourceDictionaries/HighContrastTheme/HighContrastColors.xaml",
                @"ResourceDictionaries/HighContrastResourceLibrary.xaml"
            };

            SetTheme(Undelete.UI.Properties.Strings.Common_ThemeName_HighContrast, files);
        }

        private static void SetTheme(string themeName, IEnumerable<string> themeFiles)
        {
            // The current dictionaries are copied into a new list before Clear, so they can be put
            // back if loading fails.
            var resourceDictionaries = new List<ResourceDictionary>(Application.Current.Resources.MergedDictionaries.Count);
            resourceDictionaries.AddRange(Application.Current.Resources.MergedDictionaries);

            string currentThemeFile = null;
            try
            {
                Application.Current.Resources.MergedDictionaries.Clear();
                ResourceDictionary themeResourceDictionary;

                foreach (string themeFile in themeFiles)
                {
                    // Remembered so the error message can name the file that failed.
                    currentThemeFile = themeFile;
                    themeResourceDictionary = new ResourceDictionary { Source = new Uri(themeFile, UriKind.RelativeOrAbsolute) };
                    Application.Current.Resources.MergedDictionaries.Add(themeResourceDictionary);
                }
            }
            catch (Exception exc)
            {
                // revert to original dictionaries
                Application.Current.Resources.MergedDictionaries.Clear();
                foreach (ResourceDictionary dict in resourceDictionaries)
                {
                    Application.Current.Resources.MergedDictionaries.Add(dict);
                }
                
                ErrorHandler.ShowExceptionOnUIThread(exc, string.Format(Undelete.UI.Properties.Strings.Error_FailedToLoadResourceDictionary, themeName,  currentThemeFile));
            }

        }

    }
}
