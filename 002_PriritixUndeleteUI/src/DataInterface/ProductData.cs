/*
 * Carries licence and version state as public mutable fields: trial flag, expiry, edition,
 * remaining trial days and two version strings.
 */
using System;
using Undelete.API;

namespace Priritix.Undelete.UI.DataInterface {
  public class ProductData {

    public bool IsTrial;
    public bool IsExpired;
    public UndeleteEdition UndeleteEdition;
    public int TrialDaysRemaining;
    public String Version;
    public String FullVersion;

    public ProductData(bool isTrial, bool isExpired, UndeleteEdition edition,
                       int daysLeft, String version, String versionFull) {
      IsTrial = isTrial;
      IsExpired = isExpired;
      UndeleteEdition = edition;
      TrialDaysRemaining = daysLeft;
      Version = version;
      FullVersion = versionFull;
    }

    /// <summary>
    /// Copies each field one by one; the two strings share references, which strings' immutability
    /// makes harmless.
    /// </summary>
    public ProductData(ProductData data) {
      IsTrial = data.IsTrial;
      IsExpired = data.IsExpired;
      UndeleteEdition = data.UndeleteEdition;
      TrialDaysRemaining = data.TrialDaysRemaining;
      Version = data.Version;
      FullVersion = data.FullVersion;
    }

    /// <summary>
    /// Leaves out FullVersion, so two values differing only there print alike.
    /// </summary>
    public override String ToString() {
      return "Product Data: IsTrial: " + IsTrial + "; Edition: " +
        UndeleteEdition + "; Days Remaining: " + TrialDaysRemaining + "; Version: " +
        Version + "; IsExpired: " + IsExpired;
    }


  }
}
