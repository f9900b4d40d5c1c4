/*
 * Read-only pair of an application name and a file count. Both are set once in the constructor and
 * have a readable text form.
 */
namespace Priritix.Undelete.UI.DataInterface
{
    public class DocumentTypeInfo
    {
        public string ApplicationName { get; private set; }

        public int NumFiles { get; private set; }

        public DocumentTypeInfo(string applicationName, int numFiles)
        {
            ApplicationName = applicationName;
            NumFiles = numFiles;
        }

        public override string ToString()
        {
            return string.Format("Application Name: {0}; Number of files: {1}", ApplicationName, NumFiles);
        }
    }
}
