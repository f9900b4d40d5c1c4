/*
 * Fetches the top document types of a computer, with a file count for each. PerformRequestAux
 * falls back to the manager's current computer when the name is empty. CopyResponseData walks a
 * packed array of ApplicationStatisticsOutputData records and rebuilds _output from them.
 */
using Undelete.API;
using System;
using System.Runtime.InteropServices;

namespace Priritix.Undelete.UI.DataInterface
{
    public class RequestTopDocumentTypes : UndeleteRequestBase<object, DocumentTypeInfo>
    {
        public RequestTopDocumentTypes(UndeleteManager mgr)
            : base(mgr)
        {

        }
       
        public void PerformRequest(string computerName = "")
        {
            PerformRequest(null, computerName);
        }

        public override uint PerformRequestAux(string computerName, object param, HandleCallBackData callback)
        {
            computerName = (computerName == "") ? _undeleteMgr.CurrentComputerName : computerName;
            return Service.StartGetTopDocumentTypesCallType(computerName, callback);
        }

        public override void CopyResponseData(OutDataStruct data)
        {
            uint count = data.uiCntStruct;
            IntPtr memPtr = data.output;

            _output.Clear();

            for (int i = 0; i < count; ++i)
            {
                ApplicationStatisticsOutputData strct = (ApplicationStatisticsOutputData)Marshal.PtrToStructure(memPtr, typeof(ApplicationStatisticsOutputData));
                // Each record becomes a DocumentTypeInfo made of its application name and its file
                // count converted to int.
                _output.Add(new DocumentTypeInfo(strct.AppName, (int)strct.NumOfFiles));
                // The pointer advances by the marshaled size of one record, since the records are
                // contiguous; exactly count records are read.
                memPtr = new IntPtr(memPtr.ToInt64() + Marshal.SizeOf(typeof(ApplicationStatisticsOutputData)));
            }
        }
    }
}
