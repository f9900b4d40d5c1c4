namespace Priritix.Undelete.UI.Utils
{
    public static class FileSizeExtensions
    {
        /// <summary>
        /// A size in bytes as text with its unit, e.g. 1536 gives "1.5 KB".
        /// </summary>
        public static string ToFileSize(this ulong bytes)
        {
            return string.Format(new FileSizeFormatProvider(), "{0:fs1}", bytes);
        }
    }
}
