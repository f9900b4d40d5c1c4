using System;
using System.Net.NetworkInformation;
using Priritix.Undelete.UI.Contracts;
using Priritix.Undelete.UI.Framework;
using Priritix.Undelete.UI.ViewModels;
using Undelete.API;

namespace Priritix.Undelete.UI.DataInterface
{
  /// <summary>
  /// Switches the UI between the local computer and a remote one. A switch succeeds only if the
  /// product-data request to the remote computer returns a valid licence. When access is denied,
  /// the user is asked once for credentials and the request is retried.
  /// </summary>
  public class RemoteControlManager 
  {
    readonly string _localComputerName;
    string _currentComputerName;
    readonly RequestGetProductData _requestLicense;
    readonly RequestConnectToRemoteMachine _sendCredentials;
    string _newComputer;
    string _newDomain;
    RemoteConnectArgs _status;

    public RemoteControlManager(UndeleteManager mgr)
    {
      _localComputerName = GetLocalHostName();
      _currentComputerName = _localComputerName;
      _requestLicense = new RequestGetProductData(mgr);
      _requestLicense.OnUpdatedData += HandleIntialConnection;
      _sendCredentials = new RequestConnectToRemoteMachine(mgr);
      _sendCredentials.OnUpdatedData += HandleLoginResponse;
      DoLoginWithCredentials += LoginToRemoteMachine;
    }

    /// <summary>
    /// Only a trial with no days left counts as invalid. IsExpired is not checked here.
    /// </summary>
    protected static bool IsValidLicense(ProductData product)
    {
      if (product.IsTrial && product.TrialDaysRemaining <= 0 )
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Observers are always told the outcome. The current computer changes only on success, and
    /// otherwise stays the one recorded in _status.OldComputer.
    /// </summary>
    private void HandleIntialConnectionResult()
    {
      InitialConnectOccurred(_status);
      if (_status.Result == ConnectionResult.Success)
      {
        _currentComputerName = _newComputer;
        _newComputer = "";
        ComputerChanged();
      }
    }

    /// <summary>
    /// Callbacks arrive on the service thread, so all state changes are moved onto the UI thread.
    /// </summary>
    private void HandleIntialConnection(object sender, UndeleteRequestResponseArgs e)
    {
      Priritix.Undelete.UI.Framework.Execute.OnUIThread(delegate {
        ProductData product;
        switch (e.ErrorCode)
        {
          case 0:
            lock(_requestLicense.Lock)
            {
             product = new ProductData(_requestLicense.Output);
            }            
            _status.Result = IsValidLicense(product) ? ConnectionResult.Success : ConnectionResult.TrialExpired;
            break;
          // Error code 5 means access denied.
          case 5:
            //access denied: if this is the first time then prompt the user for user name and password
            if (_status.Result != ConnectionResult.AccessDenied)
            {
              _status.Result = ConnectionResult.AccessDenied;
              // Returns without reporting a result. The outcome comes later, through
              // HandleLoginResponse or LoginToRemoteMachine.
              DoLoginWithCredentials();
              return;
            }
            //If they just logged in, then tell them they specified bad credentials
            _status.Result = ConnectionResult.BadLogin;  
            break;
          case 0x57:
            //since our api can return this value for several reasons, the best we can give the user on the UI is a more general statement
            _status.Result = ConnectionResult.Failure;
            break;
          default:
            // An error that follows a credential prompt is reported as a bad login rather than a
            // general failure.
            _status.Result = ((_status.Result == ConnectionResult.AccessDenied) ? ConnectionResult.BadLogin : ConnectionResult.Failure);
            break;
        }
        HandleIntialConnectionResult();
      });
    }

    private void HandleLoginResponse(object sender, UndeleteRequestResponseArgs e)
    {
      Priritix.Undelete.UI.Framework.Execute.OnUIThread(delegate
      {
        if (e.ErrorCode == 0)
        {
          // After a successful login, the licence request is repeated. _status.Result is still
          // AccessDenied at this point, so a second access-denied reply counts as BadLogin and
          // does not prompt again.
          _requestLicense.PerformRequest(_newComputer);
        }
        else
        {
          _status.Result = ConnectionResult.BadLogin;
          HandleIntialConnectionResult();
        }
      });
    }

    /// <summary>
    /// Shows the credentials dialog modally. Cancelling it, or closing it without credentials, ends
    /// the attempt as BadLogin.
    /// </summary>
    public void LoginToRemoteMachine()
    {
      IWindowManager windowManager = Container.Get<IWindowManager>();
      ConnectAsViewModel connectAsModel = (ConnectAsViewModel)Container.Get<IConnectAs>();      
      connectAsModel.PrepareToBeShown();
      windowManager.ShowDialog(connectAsModel);
      
      if (connectAsModel.HasCredentials && connectAsModel.DoConnect)
      {
        UserCredentials credentials = new UserCredentials(_newDomain, connectAsModel.UserName, connectAsModel.Password);
        _sendCredentials.PerformRequest(credentials, _newComputer);
      }
      else
      {
        _status.Result = ConnectionResult.BadLogin;
        HandleIntialConnectionResult();
      }
    }

    public bool IsConnecting
    {
      get { return _requestLicense.IsRequestInProgress || _sendCredentials.IsRequestInProgress; }
    }

    /// <summary>
    /// Cancels the licence request and any credentials request still in progress, whose success
    /// would otherwise send the licence request again for the cleared computer name.
    /// </summary>
    public void CancelConnect()
    {
      if (IsConnecting)
      {
        _requestLicense.CancelRequest();
        _sendCredentials.CancelRequest();
      }
      _newComputer = "";
    }

    public void ConnectToComputer(string domain, string computer)
    {
      // An empty name means the local machine, which is how DisconnectFromRemoteComputer works.
      if (computer == string.Empty)
      {
        computer = _localComputerName;
      }

      if (!IsLocalComputer(computer))
      {
        //make sure we can access the new machine:  
        _newComputer = computer;
        _newDomain = domain;
        _status = new RemoteConnectArgs(_newComputer, _currentComputerName);
        // The connection result arrives asynchronously through HandleIntialConnection.
        _requestLicense.PerformRequest(computer);      
      }
      else
      {
        _currentComputerName = _localComputerName;
        _newComputer = "";
        ComputerChanged();
      }
    }

    public void DisconnectFromRemoteComputer()
    {
      ConnectToComputer(string.Empty, string.Empty);
    }

    public bool IsLocalComputer(string computerName)
    {
      // The comparison is exact and case-sensitive against the COMPUTERNAME value.
      return computerName == _localComputerName;
    }

    public bool IsCurrentComputerLocal()
    {
      return IsLocalComputer(_currentComputerName);
    }

    public string CurrentComputerName
    {
      get { return _currentComputerName; }
    }
    
    #region event handlers

    //note: in order to call these methods make sure you are not on the call back thread!  Calling them on the call back thread
    //will cause deadlock on the first call that does not occur on the UI thread!
    public event InitialConnectionHandler OnInitialConnection;
    protected void InitialConnectOccurred(RemoteConnectArgs args)
    {
      if (OnInitialConnection != null)
      {
        OnInitialConnection(this, args);
      }
    }

    public event ChangeComputerHandler OnChangeComputer;
    protected void ComputerChanged()
    {
      if (OnChangeComputer != null)
      {
        OnChangeComputer(this, new EventArgs());      
      }
    } 

    #endregion

    private static string GetLocalHostName()
    {
      return Environment.GetEnvironmentVariable("COMPUTERNAME");
    }

    private event Action DoLoginWithCredentials;
  
  }
}
