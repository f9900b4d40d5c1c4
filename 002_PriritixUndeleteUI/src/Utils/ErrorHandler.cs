/*
 * Validates e-mail addresses and exclusion paths, and shows or logs errors through MessageDialog
 * and LogHelper. Exception display and logging share GetMessageAndDetails. A CustomException or
 * BadImageFormatException becomes a readable message with no details, while any other exception
 * gets a generic product message plus its stack trace as details. A static counter limits how many
 * exception dialogs may be open at once.
 */
using Priritix.Logging;
using Priritix.Undelete.UI.Framework;
using Priritix.Undelete.UI.Properties;
using Priritix.Undelete.UI.Views;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;

namespace Priritix.Undelete.UI.Utils
{
    public class ErrorHandler
    {
        #region EmailValidation
        private const int MAX_EXCEPTIONS_TO_DISPLAY = 1;

        /// <summary>
        /// Built from a const pattern declared below. This works because consts need no
        /// initialization, but turning the pattern into a static readonly field would hand null to
        /// the Regex constructor during type initialization.
        /// </summary>
        public static Regex EmailValidator = new Regex(EmailRegexValidationPattern, RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

        public const string EmailRegexValidationPattern = @"^[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?$";

        public static Regex FileExclusionPathValidator = new Regex(FileExclusionPathRegexValidationPattern, RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

        /// <summary>
        /// Accepts an optional drive letter and one or more backslash-led segments free of \ / : ?
        /// " &lt; &gt; |, with at most one trailing backslash: C:\Temp\Logs\ and \Temp match, C:
        /// alone does not.
        /// </summary>
        public const string FileExclusionPathRegexValidationPattern = @"(^[a-zA-Z]:|^)(\\([^\\/:?""<>|])+)+\\{0,1}$";

        /// <summary>
        /// Counts exception dialogs currently shown; with MAX_EXCEPTIONS_TO_DISPLAY at 1, any
        /// ShowException call made while one is open returns without showing or logging anything.
        /// </summary>
        private static volatile int _numExceptionsDisplayed;

        public static void ValidateEmailList(string emailList, out string validEmails, out string invalidEmails)
        {
            StringBuilder sbValid = new StringBuilder(256);
            StringBuilder sbInvalid = new StringBuilder(256);

            string[] emails = emailList.Split(new char[] { ';' });
            string emailTrim;
            foreach (string email in emails)
            {
                emailTrim = email.Trim();
                if (0 == emailTrim.Length)
                {
                    continue;
                }

                if (IsValidEmail(emailTrim))
                {
                    // Every valid address keeps a trailing ';', including the last.
                    sbValid.Append(emailTrim).Append(';');
                }
                else
                {
                    sbInvalid.Append(AppConstants.Bullet).Append(AppConstants.Space).Append(emailTrim).Append(Environment.NewLine);
                }
            }

            validEmails = sbValid.ToString();

            invalidEmails = string.Empty;
            if (sbInvalid.Length > 0)
            {
                // Drops the newline after the last bullet line so the message ends with the final
                // address.
                sbInvalid.Length -= Environment.NewLine.Length;
                invalidEmails = Strings.Common_InvalidEmails + Environment.NewLine + sbInvalid;
            }
        }

        public static void ValidateEmail(string email, out string validEmail, out string invalidEmail)
        {
            validEmail = string.Empty;
            invalidEmail = string.Empty;

            email = email.Trim();
            // Blank or whitespace-only input leaves both outputs empty.
            if (0 == email.Length)
            {
                return;
            }

            if (IsValidEmail(email))
            {
                validEmail = email;
            }
            else
            {
                invalidEmail = Strings.Common_InvalidEmail + AppConstants.Space + email;
            }
        }
        public static bool IsValidEmail(string email)
        {
            return EmailValidator.IsMatch(email);
        }

        public static bool IsValidFileExclusionPath(string path)
        {
            // The regex allows characters such as control characters that Path.GetInvalidPathChars
            // reports, so both checks must pass.
            return FileExclusionPathValidator.IsMatch(path) && path.IndexOfAny(Path.GetInvalidPathChars()) == -1;
        }
        #endregion

        public static void ShowWarning(string message)
        {
            ShowWarning(message, MessageDialog.DefaultTitle);
        }

        public static void ShowWarning(string message, string heading)
        {
            MessageDialog.ShowDialog(heading: heading,
                                   message: message,
                                   details: null,
                                   image: MessageDialogImage.Warning,
                                   buttons: MessageDialogButtons.Ok);
        }

        public static void ShowError(string message, string details = null)
        {
            MessageDialog.ShowDialog(MessageDialog.DefaultTitle, message, details, MessageDialogImage.Error);
        }

        public static void ShowExceptionOnUIThread(Exception ex, string message = null)
        {
            Execute.OnUIThread(() => ShowException(ex, message));
        }

        public static void ThrowExceptionOnUIThread(Exception ex, string message = null)
        {
            Execute.OnUIThread(() =>
            {
                throw ex;
            });
        }

        public static void ShowException(Exception ex, string message = null)
        {
            ShowException(null, ex, message);
        }

        private static void ShowException(Window owner, Exception ex, string message = null)
        {
            if (_numExceptionsDisplayed >= MAX_EXCEPTIONS_TO_DISPLAY)
            {
                return;
            }

            // Incremented before the dialog and decremented after it returns, so the limit applies
            // only while a dialog is up.
            ++_numExceptionsDisplayed;

            string details;
            GetMessageAndDetails(ex, ref message, out details);

            MessageDialog.ShowDialog(owner: owner,
                                   heading: MessageDialog.DefaultTitle,
                                   message: message,
                                   details: details,
                                   image: MessageDialogImage.Error,
                                   buttons: MessageDialogButtons.Ok);

            --_numExceptionsDisplayed;
        }

        public static void LogException(Exception ex, string message = null)
        {
            string details;
            GetMessageAndDetails(ex, ref message, out details);
            // For recognised exceptions details is null, which concatenates as empty, so the
            // logged text ends with a bare newline.
            LogHelper.Log(ex, message + Environment.NewLine + details);
        }

        private static void GetMessageAndDetails(Exception ex, ref string message, out string details)
        {
            string exMessage;
            if (GetUserFriendlyErrorMessage(ex, out exMessage))
            {
                // With a caller message, the friendly text is appended after a space; details stay
                // null so no stack trace is shown.
                message = (message != null) ?
                            message + " " + exMessage :
                            exMessage;
                details = null;
            }
            else
            {
                if (message == null)
                {
                    // Only the generic path gets details: the stack trace is attached for any
                    // exception not recognised by GetUserFriendlyErrorMessage.
                    message = string.Format(Strings.Error_ProblemEncountered, Strings.ProductName);
                }

                details = LogHelper.GetExceptionStackTrace(ex);
            }
        }

        private static bool GetUserFriendlyErrorMessage(Exception ex, out string message)
        {
            if (ex is CustomException)
            {
                message = ex.Message;
                return true;
            }

            if (ex is BadImageFormatException)
            {
                // IntPtr is 8 bytes in a 64-bit process; there the message gets "32" as the other
                // type and "64" as this one.
                bool is64Bit = IntPtr.Size == 8;
                string systemType = is64Bit ? "64" : "32";
                string otherSystemType = is64Bit ? "32" : "64";

                message =
                    string.Format(
                        Strings.Error_BadImageFormatException,
                        Strings.ProductName,
                        otherSystemType,
                        systemType);
                return true;
            }

            message = null;
            return false;
        }

        /// <summary>
        /// Calls to these methods are left out entirely unless the calling code is built with DEBUG
        /// defined.
        /// </summary>
        [Conditional("DEBUG")]
        public static void ShowDebug(string message)
        {
            MessageDialog.ShowDialog(AppConstants.DebugTitle, message, null, MessageDialogImage.None);
        }

        [Conditional("DEBUG")]
        public static void ShowDebug(Exception ex, string message = null)
        {
            ShowException(ex, message);
        }
    }
}
