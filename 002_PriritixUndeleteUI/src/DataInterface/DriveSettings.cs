/*
 * Holds one volume's recovery-bin settings. These are an on/off switch, size limits given as
 * percentages and byte counts of free and total space, timed purging, three local-drive options
 * and a label. The settings round-trip through text. ToString writes eleven fields between angle
 * brackets, separated by '|', with booleans as 1 or 0. The string constructor reads the same
 * fields back in the same order.
 */
using System;
using Priritix.Undelete.UI.Properties;

namespace Priritix.Undelete.UI.DataInterface
{
    public class DriveSettings
    {
        public bool EnableRecoveryBin;
        public uint PercentOfFreeSpace;
        public ulong VolumeFreeSpaceSize;
        public uint PercentOfTotalDisk;
        public ulong VolumeTotalSize;
        public bool EnableTimedPurge;
        public uint TimedPurgePeriod;          //ONLY valid if EnableTimedPurge is true
        public bool EnableDeletedFromMac;     //ONLY valid for local drive
        public bool AutoWipeFreeSpace;        //ONLY valid for local drive
        public bool EnableSecureDelete;       //ONLY valid for local drive
        public string DriveLabel;

        /// <summary>
        /// The bin is always enabled here, the three local-drive options are off and the label
        /// comes from resources. Only the sizes and purge values come from the arguments.
        /// </summary>
        public DriveSettings(ulong volTotalSize, uint pcntTotalSize, ulong volFreeSpaceSz, uint pcntFreeSpace,
                             bool enableTimedPurge, uint timedPurgedPeriod)
        {
            EnableRecoveryBin = true;
            PercentOfFreeSpace = pcntFreeSpace;
            VolumeFreeSpaceSize = volFreeSpaceSz;
            PercentOfTotalDisk = pcntTotalSize;
            VolumeTotalSize = volTotalSize;
            EnableTimedPurge = enableTimedPurge;
            TimedPurgePeriod = timedPurgedPeriod;
            EnableDeletedFromMac = false;
            AutoWipeFreeSpace = false;
            EnableSecureDelete = false;
            DriveLabel = Strings.Common_recovery_bin;
        }

        public DriveSettings (string str)
        {
            //string format: <1|20|10737418240|10|21474836480|0|0|0|0|0|(LabelName)>
            string clean = str.Trim (new[] {'<', '>'});

            // Fields are read by position, so this order must match ToString. Fewer than eleven
            // fields throws IndexOutOfRangeException, and a non-numeric field makes Convert throw
            // FormatException. A label that contains '|' keeps only its text before the first '|'.
            string[] parts = clean.Split ('|');
            // Only 1 counts as true; 0 or any other number gives false.
            EnableRecoveryBin = Convert.ToInt32 (parts[0]) == 1;
            PercentOfFreeSpace = (uint) Convert.ToInt32 (parts[1]);
            VolumeFreeSpaceSize = (ulong) Convert.ToInt64 (parts[2]);
            PercentOfTotalDisk = (uint) Convert.ToInt32 (parts[3]);
            VolumeTotalSize = (ulong) Convert.ToInt64 (parts[4]);
            EnableTimedPurge = Convert.ToInt32 (parts[5]) == 1;
            TimedPurgePeriod = (uint) Convert.ToInt32 (parts[6]);
            EnableDeletedFromMac = Convert.ToInt32 (parts[7]) == 1;
            AutoWipeFreeSpace = Convert.ToInt32 (parts[8]) == 1;
            EnableSecureDelete = Convert.ToInt32 (parts[9]) == 1;
            DriveLabel = parts[10].Trim ();
        }

        private static string BoolToChar(bool val)
        {
            return val ? "1" : "0"; 
        }

        /// <summary>
        /// Booleans go out through BoolToChar as 1 or 0, which is the form the string constructor
        /// expects back.
        /// </summary>
        public override string ToString()
        {
            return "<" + BoolToChar(EnableRecoveryBin) + "|" + PercentOfFreeSpace + "|" + VolumeFreeSpaceSize + "|" +
                   PercentOfTotalDisk + "|" + VolumeTotalSize + "|" + BoolToChar(EnableTimedPurge) + "|" +
                   TimedPurgePeriod + "|" + BoolToChar(EnableDeletedFromMac) + "|" +
                   BoolToChar(AutoWipeFreeSpace) + "|" + BoolToChar(EnableSecureDelete) + "|" + DriveLabel + ">";
        }
    }
}
