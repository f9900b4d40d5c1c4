using System;
using System.Runtime.InteropServices;

namespace Priritix.Interop
{
    /// <summary>
    /// The Windows networking (mpr.dll) calls that enumerate the network neighbourhood.
    /// </summary>
    public static class NetHoodNativeMethods
    {
        /// <summary>
        /// The provider name of the Windows (SMB) network.
        /// </summary>
        public const string MicrosoftNetworkProvider = "Microsoft Windows Network";

        /// <summary>
        /// RESOURCEDISPLAYTYPE_* values.
        /// </summary>
        public enum ResourceDisplayType
        {
            Domain = 1,
            Server = 2,
            Network = 6
        }

        /// <summary>
        /// The Win32 NETRESOURCE record. A class, so that null passes a NULL pointer to WNetOpenEnum.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public class NETRESOURCE
        {
            public int dwScope;
            public int dwType;
            public int dwDisplayType;
            public int dwUsage;
            public string localName;
            public string remoteName;
            public string comment;
            public string provider;
        }

        public static readonly Type NetResourceType = typeof(NETRESOURCE);
        public static readonly int NetResourceSize = Marshal.SizeOf(NetResourceType);

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        public static extern int WNetOpenEnum(uint scope, uint type, uint usage, NETRESOURCE netResource, out IntPtr hEnum);

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        public static extern int WNetEnumResource(IntPtr hEnum, ref int count, IntPtr buffer, ref int bufferSize);

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        public static extern int WNetCloseEnum(IntPtr hEnum);
    }
}
