/*
 * Input for a file's version history: the parent directory, the file name and a state value, with
 * a readable text form.
 */
namespace Priritix.Undelete.UI.DataInterface
{
    public class FileVersionHistoryParam
    {
        public string ParentDirectory;
        public string FileName;
        public uint State;

        public FileVersionHistoryParam(string dir, string file, uint state)
        {
            ParentDirectory = dir;
            FileName = file;
            State = state;
        }

        public override string ToString()
        {
            return string.Format("Parent Directory: {0}; FileName: {1}; State:{2}", ParentDirectory, FileName, State);
        }
    }
}
