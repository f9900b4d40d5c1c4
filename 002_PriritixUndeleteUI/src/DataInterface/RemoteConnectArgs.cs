/*
 * Event data for a connection attempt: the target and previous computer names, plus a Result that
 * starts as Success unless given and stays writable as the attempt proceeds.
 */
using System;

namespace Priritix.Undelete.UI.DataInterface
{
  public class RemoteConnectArgs : EventArgs
  {
    public string NewComputer;
    public string OldComputer;
    public ConnectionResult Result;

    public RemoteConnectArgs(string newComputer, string oldComputer, ConnectionResult result = ConnectionResult.Success)
    {
      NewComputer = newComputer;
      OldComputer = oldComputer;
      Result = result;
    }

    public override string ToString()
    {
      return "New Computer: " + NewComputer + "; Old Computer: " + OldComputer + "; Result:" + Result;
    }
  }
}
