/*
 * View-model row for a file extension that can be excluded, with a description and a localized
 * Yes/No text. Only IsExcluded raises change notifications. Items sort by ordinal comparison of
 * Extension.
 */
using System;
using Priritix.Undelete.UI.Framework;
using Priritix.Undelete.UI.Properties;

namespace Priritix.Undelete.UI.DataInterface
{
    public class ExcludeExtensionInfo : ViewModelBase, IComparable
    {
        private string _extension;
        private string _description;
        private bool _isExcluded; 

        public string Extension { get { return _extension; } set { _extension = value; } }
        public string Description { get { return _description; } set { _description = value; } }
        /// <summary>
        /// Setting the same value does nothing. A real change calls NotifyAllPropertiesChange,
        /// because the computed IsExcludedText depends on this flag.
        /// </summary>
        public bool IsExcluded { get { return _isExcluded; } set { if (value != _isExcluded) { _isExcluded = value; NotifyAllPropertiesChange(); } } }
        public string IsExcludedText { get { return this.IsExcluded ? Strings.Common_Yes : Strings.Common_No; } }

        public override string ToString()
        {
            // The last field is always 2, whatever IsExcluded holds.
            return "<" + this.Extension + "|" + this.Description + "|2>";
        }

        public ExcludeExtensionInfo(string ex, string descr, bool isExcluded)
        {
            _extension = ex;
            _description = descr;
            _isExcluded = isExcluded;
        }

        public int CompareTo (object obj)
        {
            // Any other type throws InvalidCastException. Null passes the cast and then throws
            // NullReferenceException on Extension.
            var toComp = (ExcludeExtensionInfo) obj;
            return string.CompareOrdinal (Extension, toComp.Extension);
        }
    }
}
