/*
 * Reports whether the current process runs as a member of the built-in Administrators group. It
 * first scans the managed WindowsIdentity group list for that group's SID. If none matches or the
 * lookup throws, it reads the token groups through the native token API, counting the group only
 * when it is enabled. Exceptions in either pass are logged and end in false.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Priritix.Logging;

namespace Priritix.Undelete.UI.Utils
{                                  
    // from http://msdn.microsoft.com/en-us/library/windows/desktop/aa379596(v=vs.85).aspx
    public class UserAdminHelper
    {
        /// <summary>
        /// Mirrors the native SID_AND_ATTRIBUTES layout so entries can be read straight out of the
        /// TOKEN_GROUPS buffer.
        /// </summary>
        public struct _SID_AND_ATTRIBUTES
        {
            public IntPtr Sid;
            public int Attributes;
        }

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentProcess();

        [DllImport("advapi32", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool OpenProcessToken
        (IntPtr ProcessHandle, // handle to process
         int DesiredAccess, // desired access to process
         ref IntPtr TokenHandle // handle to open access token
        );

        [DllImport("advapi32", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool GetTokenInformation
        (IntPtr hToken,
         uint tokenInfoClass,
         IntPtr TokenInformation,
         int tokeInfoLength,
         ref int reqLength);

        [DllImport("advapi32", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool IsWellKnownSid(IntPtr pSid, int sidType);

        public static bool IsAdmin()
        {
            LogHelper.Log("IsAdmin: Entering");

            // Modern app version
            try
            {
                var groups = WindowsIdentity.GetCurrent().Groups;

                // S-1-5-32-544 (BUILTIN\Administrators)
                for (int i = 0; i < groups.Count; i++)
                {
                    if (groups[i].Value == "S-1-5-32-544")
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("IsAdmin: " + ex.ToString());
            }

            // Legacy non-modern way
            try
            {
                IntPtr tok = IntPtr.Zero;
                // 8 is TOKEN_QUERY, the access GetTokenInformation needs.
                OpenProcessToken(GetCurrentProcess(), 8, ref tok);
                if (tok == IntPtr.Zero)
                    LogHelper.Log("IsAdmin: Failed to OpenProcessToken");

                int reqLen = 0;
                // Class 2 is TokenGroups; this first call passes no buffer and serves only to
                // learn the needed size in reqLen.
                GetTokenInformation(tok, 2, IntPtr.Zero, 0, ref reqLen);

                IntPtr tokenInformation = Marshal.AllocHGlobal(reqLen); // for GetGokenInformation
                if (!GetTokenInformation(tok, 2, tokenInformation, reqLen, ref reqLen))
                    LogHelper.Log("IsAdmin: Failed to GetTokenInformation");

                var tokenGroups = Marshal.ReadInt32(tokenInformation);
                // TOKEN_GROUPS starts with a 32-bit group count, and the array after it is
                // pointer-aligned, so it begins IntPtr.Size bytes in: offset 4 in a 32-bit
                // process, 8 in a 64-bit one.
                var ptr = new IntPtr(tokenInformation.ToInt64() + IntPtr.Size);
                for (int i = 0; i < tokenGroups; i++)
                {
                    var saa = (_SID_AND_ATTRIBUTES)Marshal.PtrToStructure(ptr, typeof(_SID_AND_ATTRIBUTES));
                    // 26 is WinBuiltinAdministratorsSid; 4 is SE_GROUP_ENABLED, which a deny-only
                    // group (a filtered token under UAC) lacks.
                    if (IsWellKnownSid(saa.Sid, 26) && (saa.Attributes & 4) != 0)
                    {
                        // The buffer from AllocHGlobal is freed on both the match and the no-match
                        // exits.
                        Marshal.FreeHGlobal(tokenInformation);
                        return true;
                    }

                    // Each entry is one pointer plus an int, padded to pointer alignment: 8 bytes
                    // in a 32-bit process, 16 in a 64-bit one.
                    ptr = new IntPtr(ptr.ToInt64() + Marshal.SizeOf(typeof(_SID_AND_ATTRIBUTES)));
                }

                Marshal.FreeHGlobal(tokenInformation);
            }
            catch (Exception ex)
            {
                LogHelper.Log("IsAdmin: " + ex.ToString());
            }

            return false;
        }
    }
}
