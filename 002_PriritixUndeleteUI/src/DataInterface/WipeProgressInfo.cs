using System;

namespace Priritix.Undelete.UI.DataInterface
{
    /// <summary>
    /// One running wipe of a volume's free space, as the service reports it.
    /// </summary>
    public class WipeProgressInfo
    {
        public string Volume;
        public bool IsAutomatic;
        public int PercentComplete;
        public DateTime StartTime;
        public uint JobError;
        public ulong WipeJobId;

        public WipeProgressInfo(string volume, bool isAutomatic, int percentComplete, DateTime startTime, uint jobError, ulong wipeJobId)
        {
            Volume = volume;
            IsAutomatic = isAutomatic;
            PercentComplete = percentComplete;
            StartTime = startTime;
            JobError = jobError;
            WipeJobId = wipeJobId;
        }
    }
}
