using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Priritix.Interop
{
    /// <summary>
    /// user32, gdi32 and shell32 calls: window activation, and the shell's icons for a file
    /// extension as WPF images, cached per size and extension.
    /// </summary>
    public static class WinApiNativeMethods
    {
        public const int SW_SHOW = 5;
        public const int SW_RESTORE = 9;

        private const uint SHGFI_ICON = 0x100;
        private const uint SHGFI_LARGEICON = 0x0;
        private const uint SHGFI_SMALLICON = 0x1;
        private const uint SHGFI_SYSICONINDEX = 0x4000;
        private const uint SHGFI_USEFILEATTRIBUTES = 0x10;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x80;
        private const int SHIL_EXTRALARGE = 2;
        private const int ILD_TRANSPARENT = 1;
        private static readonly Guid IID_IImageList = new Guid("46EB5926-582E-4017-9FDF-E8998DAA0950");

        private static readonly Dictionary<string, BitmapSource> IconCache = new Dictionary<string, BitmapSource>();

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DestroyIcon(IntPtr hIcon);

        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DeleteObject(IntPtr hObject);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("shell32.dll", EntryPoint = "#727")]
        private static extern int SHGetImageList(int iImageList, ref Guid riid, out IntPtr ppv);

        [DllImport("comctl32.dll")]
        private static extern IntPtr ImageList_GetIcon(IntPtr himl, int i, int flags);

        /// <summary>
        /// A frozen WPF copy of a GDI+ bitmap.
        /// </summary>
        public static BitmapSource ConvertToBitmapSource(System.Drawing.Bitmap bitmap)
        {
            IntPtr hBitmap = bitmap.GetHbitmap();
            try
            {
                BitmapSource source = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                source.Freeze();
                return source;
            }
            finally
            {
                DeleteObject(hBitmap);
            }
        }

        /// <summary>16x16 icon of the extension, e.g. ".docx".</summary>
        public static BitmapSource GetCachedSmallImageSourceForExtension(string extension)
        {
            return GetCachedIcon("S", extension, () => GetShellIcon(extension, SHGFI_SMALLICON));
        }

        /// <summary>32x32 icon of the extension.</summary>
        public static ImageSource GetCachedMediumImageSourceForExtension(string extension)
        {
            return GetCachedIcon("M", extension, () => GetShellIcon(extension, SHGFI_LARGEICON));
        }

        /// <summary>48x48 icon of the extension, from the shell's extra-large image list.</summary>
        public static ImageSource GetCachedLargeImageSourceForExtension(string extension)
        {
            return GetCachedIcon("L", extension, () =>
            {
                var info = new SHFILEINFO();
                SHGetFileInfo("*" + extension, FILE_ATTRIBUTE_NORMAL, ref info, (uint)Marshal.SizeOf(info), SHGFI_SYSICONINDEX | SHGFI_USEFILEATTRIBUTES);
                Guid iid = IID_IImageList;
                IntPtr imageList;
                if (SHGetImageList(SHIL_EXTRALARGE, ref iid, out imageList) != 0)
                    return IntPtr.Zero;
                return ImageList_GetIcon(imageList, info.iIcon, ILD_TRANSPARENT);
            });
        }

        private static IntPtr GetShellIcon(string extension, uint sizeFlag)
        {
            var info = new SHFILEINFO();
            SHGetFileInfo("*" + extension, FILE_ATTRIBUTE_NORMAL, ref info, (uint)Marshal.SizeOf(info), SHGFI_ICON | SHGFI_USEFILEATTRIBUTES | sizeFlag);
            return info.hIcon;
        }

        private static BitmapSource GetCachedIcon(string size, string extension, Func<IntPtr> loadIcon)
        {
            string key = size + (extension ?? string.Empty).ToLowerInvariant();
            lock (IconCache)
            {
                BitmapSource source;
                if (IconCache.TryGetValue(key, out source))
                    return source;

                IntPtr hIcon = loadIcon();
                if (hIcon != IntPtr.Zero)
                {
                    source = Imaging.CreateBitmapSourceFromHIcon(hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    source.Freeze();
                    DestroyIcon(hIcon);
                }
                IconCache[key] = source;
                return source;
            }
        }
    }
}
