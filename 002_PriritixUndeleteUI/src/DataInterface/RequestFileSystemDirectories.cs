/*
 * Lists the subdirectories of a parent directory on a computer and turns the reply into folder
 * items. PerformRequestAux builds the directory-list input and starts the service call. When the
 * reply arrives, CopyResponseData reads an array of string pointers and rebuilds _output from
 * them.
 */
using Undelete.API;
using System;
using System.Runtime.InteropServices;

namespace Priritix.Undelete.UI.DataInterface
{
    public class RequestFileSystemDirectories : UndeleteRequestBase<string, FileSystemItem>
    {
        public RequestFileSystemDirectories(UndeleteManager mgr)
            : base(mgr)
        {
    
        }

        public override uint PerformRequestAux(string computerName, string parent, HandleCallBackData callback)
        {
            var inp = new GetDirectoryListInputData()
            {
                ComputerName = (computerName == "") ? _undeleteMgr.CurrentComputerName : computerName,
                ParentDirectory = parent.Replace(":):", ":)")
            };

            return Service.StartGetLBDirectoryListCallType(inp, callback);
        }

        public override void CopyResponseData(OutDataStruct data)
        {
            uint count = data.uiCntStruct;

            IntPtr[] aStrings = new IntPtr[count];
            // uiCntStruct gives the number of pointers at data.output; each one is read as a BSTR
            // and becomes a Folder item.
            Marshal.Copy(data.output, aStrings, 0, (int)count);

            // Cleared first so the list holds only the entries from this reply.
            _output.Clear();

            for (uint i = 0; i < count; ++i)
            {
                string str = Marshal.PtrToStringBSTR(aStrings[i]);
                _output.Add(new FileSystemItem(str, FileSystemObjectType.Folder));
            }
        }
    }

}
