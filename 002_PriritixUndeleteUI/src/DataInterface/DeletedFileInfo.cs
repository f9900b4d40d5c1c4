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

        public DeletedFileInfo(uint opId, string computer, string name, DateTime dateMod, string typ, string file_sz,
                               string orig, DateTime dateDeleted, string deleter, string owner, ulong uDate,
                               string recoveryBinDir, uint state, int numVersions, string fullParentDir,
                               uint entry = 0, uint record = 0, string fileSystem = "", bool fromFreeSpace = false,
                               bool fromVersionWindow = false, int versionNumber = 0)
        {
            OpId = opId;
            ComputerName = computer;
            Name = name;
            Extension = Path.GetExtension(name);
            DateModified = dateMod;
            // Path.GetExtension keeps the leading dot, hence Substring(1); "report.docx" with no
            // type gives "DOCX". With no extension, typ is kept as given.
            FileType = (string.IsNullOrWhiteSpace(typ) || typ == "Unknown") & !string.IsNullOrEmpty(Extension)
                           ? Extension.Substring(1).ToUpper()
                           : typ;
            OriginalLocation = orig;
            DateDeleted = dateDeleted;
            DeletedBy = deleter;
            OwnedBy = owner;
            uDeleteDate = uDate;
            RecoveryBinDirectory = recoveryBinDir;
            FileState = state;
            FileEntryNumber = entry;
            FileRecordNumber = record;
            FileSystemType = fileSystem;
            FullParentDirectory = fullParentDir;
            IsFromFreeSpace = fromFreeSpace;

            // The suffix match is case-sensitive. "kb" matches nothing, so parsing fails and the
            // size becomes 0.
            ulong multp = file_sz.EndsWith ("KB") ? (ulong) 1024 :
                file_sz.EndsWith ("MB") ? (ulong) (1024 * 1024) :
                file_sz.EndsWith ("GB") ? (ulong) (1024 * 1024 * 1024) :
                file_sz.EndsWith("TB") ? (ulong) 1024 * (1024 * 1024 * 1024) : 1;

            // Trailing spaces and thousands separators are accepted, so "12 KB" becomes 12 * 1024
            // = 12288 and "1,024" becomes 1024.
            string fileSz = multp > 1 ? file_sz.Substring (0, file_sz.Length - 2) : file_sz;
            // Any text that does not parse, including a blank one, gives a size of 0.
            if (!ulong.TryParse(@fileSz, NumberStyles.Number, CultureInfo.InvariantCulture, out FileSize))
            {
                FileSize = 0;
            }

            FileSize = (ulong) ((double) multp*(double) FileSize);

            NumVersions = numVersions;
            IsFromVersionWindow = fromVersionWindow;
            VersionNumber = versionNumber;
        }

        /// <summary>
        /// OpId, uDeleteDate, NumVersions, VersionNumber and FullParentDirectory are not compared,
        /// so two versions of one file can compare equal.
        /// </summary>
        public bool IsEqual (object obj)
        {
            var toComp = obj as DeletedFileInfo;

            if (toComp == null)
                return false;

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
