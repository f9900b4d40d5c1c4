/*
 * Describes one deleted file as it is listed for recovery: its name, dates, who deleted and owned
 * it, recovery-bin folder, file-system record numbers and version details. The main constructor
 * takes the extension from the name and fills a blank or "Unknown" type from that extension. It
 * also turns a size string with an optional KB, MB, GB or TB suffix into a byte count. IsEqual
 * compares two entries field by field.
 */
using System;
using System.Globalization;
using System.IO;

namespace Priritix.Undelete.UI.DataInterface
{
    public class DeletedFileInfo
    {
        public uint OpId; 
        public string ComputerName;
        public string Extension;
        public string Name;
        public string FileType;
        public string DeletedBy;
        public string OwnedBy;
        public ulong FileSize;
        public DateTime DateModified;
        public DateTime DateDeleted;
        public ulong uDeleteDate;
        public string RecoveryBinDirectory;
        public uint FileState;
        public string OriginalLocation;
        public uint FileEntryNumber;
        public uint FileRecordNumber;
        public string FileSystemType;
        public bool IsFromFreeSpace;
        public int NumVersions;
        public bool IsFromVersionWindow;
        public int VersionNumber;
        public string FullParentDirectory; 

        public DeletedFileInfo()
        {
        }

        /// <summary>
        /// Size is a text value that is parsed below. The last six parameters are optional and
        /// default to zero, empty or false.
        /// </summary>
        public DeletedFileInfo(uint opHandle, string computerName, string name, DateTime modifyDate, string type, string size,
                               string originalLocation, DateTime deleteDate, string deletedBy, string ownedBy, ulong timeDeletedMSecs,
                               string recoveryBinDirectory, uint fileState, int numVersions, string fullParentDirectory,
                               uint lFileEntryNumber = 0, uint lFileRecordNumber = 0, string fileSystemType = "", bool isFreeSpace = false,
                               bool isVersion = false, int version = 0)
        {
            OpId = opHandle;
            ComputerName = computerName;
            Name = name;
            // Keeps the leading dot, and gives an empty string when the name has no extension.
            Extension = Path.GetExtension(name);
            DateModified = modifyDate;
            // Path.GetExtension keeps the leading dot, hence Substring(1); "report.docx" with no
            // type gives "DOCX". With no extension, type is kept as given.
            FileType = (string.IsNullOrWhiteSpace(type) || type == "Unknown") & !string.IsNullOrEmpty(Extension)
                           ? Extension.Substring(1).ToUpper()
                           : type;
            OriginalLocation = originalLocation;
            DateDeleted = deleteDate;
            DeletedBy = deletedBy;
            OwnedBy = ownedBy;
            uDeleteDate = timeDeletedMSecs;
            RecoveryBinDirectory = recoveryBinDirectory;
            FileState = fileState;
            FileEntryNumber = lFileEntryNumber;
            FileRecordNumber = lFileRecordNumber;
            FileSystemType = fileSystemType;
            FullParentDirectory = fullParentDirectory;
            IsFromFreeSpace = isFreeSpace;

            // The suffix check is case-sensitive. "12kb" gets multiplier 1, so the whole text is
            // parsed, the parse fails and the size becomes 0.
            ulong multp = size.EndsWith ("KB") ? (ulong) 1024 :
                size.EndsWith ("MB") ? (ulong) (1024 * 1024) :
                size.EndsWith ("GB") ? (ulong) (1024 * 1024 * 1024) :
                size.EndsWith("TB") ? (ulong) 1024 * (1024 * 1024 * 1024) : 1;

            // Drops the two-letter suffix: "12KB" becomes "12". NumberStyles.Number then accepts
            // surrounding spaces and thousands separators, so "1,024KB" parses as 1024.
            string fileSz = multp > 1 ? size.Substring (0, size.Length - 2) : size;
            // For ulong, a fractional part other than zeros makes the parse fail. "1.5MB"
            // therefore ends as 0, while "2.0MB" parses as 2.
            if (!ulong.TryParse(fileSz, NumberStyles.Number, CultureInfo.InvariantCulture, out FileSize))
            {
                FileSize = 0;
            }

            // Scales to bytes: "12KB" gives 12 × 1024 = 12288, and "1,024KB" gives 1048576.
            FileSize = (ulong) ((double) multp*(double) FileSize);

            NumVersions = numVersions;
            IsFromVersionWindow = isVersion;
            VersionNumber = version;
        }

        /// <summary>
        /// Returns false for null or any other type. Strings are compared ordinally and
        /// case-sensitively.
        /// </summary>
        public bool IsEqual (object obj)
        {
            var toComp = obj as DeletedFileInfo;

            if (toComp == null)
                return false;

            // OpId, uDeleteDate, NumVersions, VersionNumber and FullParentDirectory are left out,
            // so entries that differ only in those count as equal. This is not an override of
            // Equals, so collections still compare by reference.
            bool isEqual =
                ComputerName == toComp.ComputerName &&
                this.Extension == toComp.Extension &&
                this.Name == toComp.Name &&
                this.FileType == toComp.FileType &&
                this.DeletedBy == toComp.DeletedBy &&
                this.OwnedBy == toComp.OwnedBy &&
                this.FileSize == toComp.FileSize &&
                this.DateModified == toComp.DateModified &&
                this.DateDeleted == toComp.DateDeleted &&
                this.RecoveryBinDirectory == toComp.RecoveryBinDirectory &&
                this.FileState == toComp.FileState &&
                this.OriginalLocation == toComp.OriginalLocation &&
                this.FileEntryNumber == toComp.FileEntryNumber &&
                this.FileRecordNumber == toComp.FileRecordNumber &&
                this.FileSystemType == toComp.FileSystemType &&
                this.IsFromFreeSpace == toComp.IsFromFreeSpace &&
                this.IsFromVersionWindow == toComp.IsFromVersionWindow;
                     

            return isEqual;
        }

        public override string ToString ()
        {
            return string.Format("Name: {0}; Directory: {1}", Name, FullParentDirectory);
        }


    }
}
