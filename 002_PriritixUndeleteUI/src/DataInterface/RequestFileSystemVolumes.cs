/*
 * Lists the volumes of a computer and stores one drive FileSystemItem per volume that has a drive
 * letter. The computer name chosen in PerformRequestAux is stored and used for every item built
 * from the reply.
 */
using System;
using System.Runtime.InteropServices;
using Undelete.API;

namespace Priritix.Undelete.UI.DataInterface
{
    public class RequestFileSystemVolumes : UndeleteRequestBase<object, FileSystemItem>
    {
        #region Fields
        private string _computerName;
        #endregion
        #region Constructors
        public RequestFileSystemVolumes(UndeleteManager mgr) : base (mgr)
        {
        }
        #endregion
        #region Public Methods 
        /// <summary>
        /// Forwards with a null parameter; an empty name means the manager's current computer.
        /// </summary>
        public void PerformRequest(string computerName = "")
        {
            PerformRequest(null, computerName);
        }
        #endregion
        #region Task [Request] Method
        public override uint PerformRequestAux(string computerName, object param, HandleCallBackData callback)
        {
            _computerName = computerName == "" ? _undeleteMgr.CurrentComputerName : computerName;
            return Service.StartGetVolumeListCallType(_computerName, callback);
        }
        #endregion
        #region Task [Request] Method
        public override void CopyResponseData(OutDataStruct data)
        {
            var cnt = data.uiCntStruct;
            // Records lie back to back from data.output, one VolumesOutput each.
            var ptr = data.output;
            _output.Clear();
            for (int i = 0; i < cnt; i++)
            {
                var volume = (VolumesOutput)Marshal.PtrToStructure(ptr, typeof(VolumesOutput));
                // Volumes with an empty drive letter are left out, but the pointer still moves
                // past them.
                if (volume.cDriveLetter.Length > 0)
                    _output.Add(new FileSystemItem(_computerName, volume.sGuiLabel, FileSystemObjectType.Drive));
                ptr = new IntPtr(ptr.ToInt64() + Marshal.SizeOf(typeof(VolumesOutput)));
            }
        }
        #endregion

    }
}
