/*
 * Runs recovery-bin directory listings concurrently, with one RequestRecoveryBinDirectories per
 * string key.
 */
namespace Priritix.Undelete.UI.DataInterface
{
    public class RequestRecoveryBinDirConcurrently : ConcurrentRequestBase<string, string, FileSystemItem>
    {
        public RequestRecoveryBinDirConcurrently(UndeleteManager mgr) : base(mgr)
        {
        }
        /// <summary>
        /// Makes a fresh listing request for the given key, sharing this object's manager.
        /// </summary>
        public override UndeleteRequestBase<string, FileSystemItem> CreateNewRequest(string key)
        {
            return new RequestRecoveryBinDirectories(_undeleteMgr, key);
        }
    }
}
