/*
 * Formats byte counts as readable sizes when used as the provider in composite formatting.
 * GetFormat hands back this object as the ICustomFormatter, so a format item such as {0:fs1}
 * reaches Format. Format scales the value in steps of 1024 up to terabytes and appends a localized
 * unit. Any other format, a string, or a value that cannot be cast to decimal goes through
 * DefaultFormat instead.
 */
using Priritix.Undelete.UI.Properties;
using System;

namespace Priritix.Undelete.UI.Utils
{
    public class FileSizeFormatProvider : IFormatProvider, ICustomFormatter
    {
        private static readonly decimal OneKiloByte = 1024M;
        private static readonly decimal OneMegaByte = OneKiloByte * 1024M;
        private static readonly decimal OneGigaByte = OneMegaByte * 1024M;
        private static readonly decimal OneTeraByte = OneGigaByte * 1024M;

        private static readonly string SuffixBytes = ' ' + Strings.Common_bytes;
        private static readonly string SuffixKB = ' ' + Strings.Common_KB;
        private static readonly string SuffixMB = ' ' + Strings.Common_MB;
        private static readonly string SuffixGB = ' ' + Strings.Common_GB;
        private static readonly string SuffixTB = ' ' + Strings.Common_TB;
        private const string FileSizeFormat = "fs";

        public object GetFormat(Type formatType)
        {
            if (formatType == typeof(ICustomFormatter))
            {
                return this;
            }

            return null;
        }

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            if (format == null || !format.StartsWith(FileSizeFormat))
            {
                return DefaultFormat(format, arg, formatProvider);
            }

            // Strings are left unscaled even if they hold digits, so "2048" is printed as is.
            if (arg is string)
            {
                return DefaultFormat(format, arg, formatProvider);
            }

            decimal specifiedByte;
            try
            {
                // Numeric types convert; a value such as a DateTime throws InvalidCastException
                // and is formatted normally instead.
                specifiedByte = Convert.ToDecimal(arg);
            }
            catch (InvalidCastException)
            {
                return DefaultFormat(format, arg, formatProvider);
            }

            string suffix;

            decimal origSpecifiedByte = specifiedByte;
            // Tests run from the largest unit down: 1,572,864 fails the TB and GB tests and
            // becomes 1.5 in MB.
            if (specifiedByte >= OneTeraByte)
            {
                specifiedByte = specifiedByte / OneTeraByte;
                suffix = SuffixTB;
            }
            else if (specifiedByte >= OneGigaByte)
            {
                specifiedByte = specifiedByte / OneGigaByte;
                suffix = SuffixGB;
            }
            else if (specifiedByte >= OneMegaByte)
            {
                specifiedByte = specifiedByte / OneMegaByte;
                suffix = SuffixMB;
            }
            else if (specifiedByte >= OneKiloByte)
            {
                specifiedByte = specifiedByte / OneKiloByte;
                suffix = SuffixKB;
            }
            else
            {
                suffix = SuffixBytes;
            }

            int precision;
            // Digits after "fs" set the decimals: "fs1" gives 1, while plain "fs" leaves an empty
            // string that fails to parse and falls back to 2.
            if (!int.TryParse(format.Substring(FileSizeFormat.Length), out precision))
            {
                precision = 2;
            }

            //Use the original value to determine if conversion occurred, rather than zero check, since zero bytes is a valid output
            string numFormat = origSpecifiedByte < OneKiloByte ? "{0:n0}{1}" : "{0:n" + precision + "}{1}";

            // No culture is passed, so separators follow the current culture; 512 with "fs" prints
            // 512 and the bytes suffix, and 1,572,864 with "fs1" prints 1.5 and the MB suffix.
            return String.Format(numFormat, specifiedByte, suffix);
        }

        private static string DefaultFormat(string format, object arg, IFormatProvider formatProvider)
        {
            IFormattable formattableArg = arg as IFormattable;
            if (formattableArg != null)
            {
                return formattableArg.ToString(format, formatProvider);
            }

            // A null arg gives an empty string, as composite formatting does without a provider.
            return arg != null ? arg.ToString() : string.Empty;
        }
    }
}
