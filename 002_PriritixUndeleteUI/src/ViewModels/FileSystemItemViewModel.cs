/*
 * Models one node of a file-system tree, which can be a drive, folder, file, network share, domain
 * or computer. Each node has a name taken from its path, a child list and a 16-pixel icon. The
 * fixed icons are converted from resources once when the type is first used. File icons are looked
 * up by extension and kept in a shared static cache, so each distinct extension is fetched from
 * the shell helper only once.
 */
using Priritix.Interop;
using Priritix.Undelete.UI.DataInterface;
using Priritix.Undelete.UI.Properties;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;

namespace Priritix.Undelete.UI.ViewModels
{
    public class FileSystemItemViewModel
    {
        public static readonly BitmapSource DriveImageSource = WinApiNativeMethods.ConvertToBitmapSource(Resources.Drive_16x16);
        public static readonly BitmapSource FolderImageSource = WinApiNativeMethods.ConvertToBitmapSource(Resources.FolderOpen_16x16);
        public static readonly BitmapSource BlankDocumentImageSource = WinApiNativeMethods.ConvertToBitmapSource(Resources.BlankDocument_16x16);
        public static readonly BitmapSource NetworkShareImageSource = WinApiNativeMethods.ConvertToBitmapSource(Resources.NetworkShare_16x16);
        public static readonly BitmapSource DiconnectedNetworkShareImageSource = WinApiNativeMethods.ConvertToBitmapSource(Resources.DisconnectedNetworkShare_16x16);
        public static readonly BitmapSource DomainImageSource = WinApiNativeMethods.ConvertToBitmapSource(Resources.Network_16x16);
        public static readonly BitmapSource ComputerImageSource = WinApiNativeMethods.ConvertToBitmapSource(Resources.Computer_16x16);

        private readonly List<FileSystemItemViewModel> _children = new List<FileSystemItemViewModel>();
        /// <summary>
        /// Keys are extensions including the dot, compared case-sensitively, so ".TXT" and ".txt"
        /// get separate entries.
        /// </summary>
        private static Dictionary<string, BitmapSource> imageCache = new Dictionary<string, BitmapSource>(20);

        public FileSystemItemViewModel(FileSystemObjectType type, string path, bool isConnected = true, string host = "")
        {
            NodeType = type;
            FullPath = path;
            ComputerName = host;
            IsConnected = isConnected;

            // Drives show their full path. Folders show the text after the last separator, so
            // "C:\Data\Logs" gives "Logs", a path with no separator is shown whole, and a trailing
            // separator gives an empty name. Every other type uses Path.GetFileName, so
            // "C:\Data\a.txt" gives "a.txt".
            if (type == FileSystemObjectType.Drive)
            {
                DisplayName = path;
            }
            else if (type == FileSystemObjectType.Folder)
            {
                DisplayName = path.Substring(path.LastIndexOf(Path.DirectorySeparatorChar) + 1);
            }
            else
            {
                DisplayName = Path.GetFileName(path);
            }
        }

        public FileSystemObjectType NodeType { get; set; }
        public string DisplayName { get; set; }
        public string FullPath { get; set; }
        public string ComputerName { get; set; }
        public bool IsConnected { get; set; }

        /// <summary>
        /// The same mutable list is returned every time, so callers fill the tree by adding to it
        /// directly; the constructor leaves it empty.
        /// </summary>
        public IList<FileSystemItemViewModel> Children
        {
            get
            {
                return _children;
            }
        }

        public override string ToString()
        {
            return FullPath;
        }

        public BitmapSource NodeImage
        {
            get
            {
                BitmapSource source;
                if (NodeType == FileSystemObjectType.Drive)
                {
                    source = DriveImageSource;
                }
                else if (NodeType == FileSystemObjectType.Folder)
                {
                    source = FolderImageSource;
                }
                else if (NodeType == FileSystemObjectType.NetworkShare)
                {
                    // Network shares use a separate icon when the IsConnected flag passed at
                    // construction is false.
                    source = IsConnected ? NetworkShareImageSource : DiconnectedNetworkShareImageSource;
                }
                else if (NodeType == FileSystemObjectType.Domain)
                {
                    source = DomainImageSource;
                }
                else if (NodeType == FileSystemObjectType.Computer)
                {
                    source = ComputerImageSource;
                }
                else
                {
                    // Any type not matched above, such as a file, gets an icon by extension. A
                    // path without one, like "README", uses the blank document image.
                    string extenstion = Path.GetExtension(FullPath);
                    if (string.IsNullOrEmpty(extenstion))
                    {
                        source = BlankDocumentImageSource;
                    }
                    else
                    {
                        // The first lookup for an extension fetches the system icon and stores it;
                        // later nodes with the same extension reuse the cached image.
                        if (!imageCache.TryGetValue(extenstion, out source))
                        {
                            source = WinApiNativeMethods.GetCachedSmallImageSourceForExtension(extenstion);
                            imageCache.Add(extenstion, source);
                        }
                    }
                }
                return source;
            }
        }
    }
}
