/*
 * Holds the display name, credentials and path for creating a remote share. The constructors
 * differ only in how the path is given: not at all, given as is, or built from a computer and
 * share name.
 */
namespace Priritix.Undelete.UI.DataInterface
{
    public class CreateNewRemoteShareParam
    {
        public string ShareName;
        public string Password;
        public string Path;
        public string UserName; 

        /// <summary>
        /// Path stays null with this overload.
        /// </summary>
        public CreateNewRemoteShareParam(string sharename, string user, string password)
        {
            ShareName = sharename;
            Password = password;
            UserName = user;
        }

        public CreateNewRemoteShareParam(string name, string pw, string path, string user)
        {
            ShareName = name;
            Password = pw;
            Path = path;
            UserName = user;
        }

        public CreateNewRemoteShareParam(string name, string pw, string computer, string sharename, string user)
        {
            ShareName = name;
            Password = pw;
            // Builds a UNC path: computer "srv" and share "docs" give \\srv\docs.
            Path = "\\\\" + computer + "\\" + sharename;
            UserName = user; 
        }

        public override string ToString()
        {
            return string.Format("DisplayName: {0}; Path: {1}; UserName:{2}", ShareName, Path, UserName);
        }
    }
}
