/*
 * Backs the screen that collects a user name and password, exported through MEF as IConnectAs;
 * DoConnect is reset to false on each activation and the fields are emptied before showing.
 */
using System.ComponentModel.Composition;
using Priritix.Undelete.UI.Contracts;
using Priritix.Undelete.UI.DataInterface;
using Priritix.Undelete.UI.Framework;

namespace Priritix.Undelete.UI.ViewModels
{
    [Export(typeof(IConnectAs))]
    public class ConnectAsViewModel : DkScreen, IConnectAs
    {
        private readonly UndeleteManager _undeleteMgr;
        private string _password;
        private string _username;

        public ConnectAsViewModel()
        {
            _undeleteMgr = UndeleteManager.GetInstance();            
        }

        public bool DoConnect
        {
            get;
            set;
        }

        public void Clear()
        {
            UserName = string.Empty;
            Password = string.Empty;
        }

        public override void Activate()
        {
            DoConnect = false;
            base.Activate();
        }

        /// <summary>
        /// Emptying both fields also raises a HasCredentials change for any field that was not
        /// already empty.
        /// </summary>
        public void PrepareToBeShown()
        {
            Clear();
        }

        public string UserName
        {
            get
            {
                return _username;
            }
            set
            {
                if (value != _username)
                {
                    _username = value;
                    // Only HasCredentials is announced; no change notification is raised for
                    // UserName itself here.
                    NotifyOfPropertyChange(() => HasCredentials);
                }
            }
        }

        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                if (value != _password)
                {
                    _password = value;
                    // As with UserName, only HasCredentials is announced.
                    NotifyOfPropertyChange(() => HasCredentials);
                }
            }
        }

        public bool HasCredentials
        {
            get
            {
                // True as soon as a user name is set; an empty password still counts, so UserName
                // "x" with Password "" gives true.
                return !string.IsNullOrEmpty(UserName);
            }
        }
    }
}
