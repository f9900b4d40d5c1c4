/*
 * Progress of emptying all recovery bins for one volume. It is shown through a localized pattern
 * with the volume as {0} and the percent as {1}.
 */
using Priritix.Undelete.UI.Properties;

namespace Priritix.Undelete.UI.DataInterface
{
    public class EmptyAllRecoveryBinsProgressInfo
    {
        public string Volume;
        public int PercentComplete;

        public EmptyAllRecoveryBinsProgressInfo(string volume, int pcnt)
        {
            Volume = volume;
            PercentComplete = pcnt;
        }

        public override string ToString ()
        {
            return string.Format(Strings.EmptyAllRecoveryBins_ProgressInfo, Volume, PercentComplete);
        }

       
    }
}
