/*
 * Plain result record for a file removed from a recovery bin, with its name, bin path, state and
 * deletion time.
 */
namespace Priritix.Undelete.UI.DataInterface
{
    public class DeleteFromRecoveryBinOutput
    {
        public string FileName;
        public string RecoveryBinPath;
        public uint FileState;
        public bool IsFromVersionWindow;
        public System.DateTime FileDeletedTime;

        public DeleteFromRecoveryBinOutput ()
        {
        }
    }
}
