namespace Priritix.Undelete.UI.DataInterface
{
    /// <summary>
    /// A log-on to another computer. FullUserName is "domain\user", or the user alone when there is
    /// no domain.
    /// </summary>
    public class UserCredentials
    {
        public UserCredentials(string domain, string userName, string password)
        {
            Domain = domain;
            UserName = userName;
            Password = password;
        }

        public string Domain { get; private set; }
        public string UserName { get; private set; }
        public string Password { get; private set; }

        public string FullUserName
        {
            get { return string.IsNullOrEmpty(Domain) ? UserName : Domain + "\\" + UserName; }
        }
    }
}
