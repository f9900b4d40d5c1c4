/*
 * Starts recovery of a deleted directory, optionally with its subdirectories, into a target
 * location. RestoreDirectoryParam carries the three inputs. PerformRequestAux normalizes the
 * target and fills the native input, and the reply carries no data to copy.
 */
using System;
using Undelete.API;

namespace Priritix.Undelete.UI.DataInterface
{
    public class RestoreDirectoryParam
    {
        public string Parent;
        public bool IncludeSubDirectories;
        public string TargetLocation;

        public RestoreDirectoryParam(string parent, bool subdirs, string target)
        {
            Parent = parent;
            IncludeSubDirectories = subdirs;
            TargetLocation = target;
        }
    }

    public class RequestRestoreDirectory : UndeleteRequestBase<RestoreDirectoryParam, object>
    {
        public RequestRestoreDirectory(UndeleteManager mgr)
            : base(mgr)
        {

        }


        private static string FormatTargetLocation(string inp)
        {
            // "---" maps to an empty target, and any other non-empty path gets a trailing
            // backslash: "D:\out" becomes "D:\out\", while "D:\out\" and null pass through
            // unchanged.
            string ret = (inp != null && inp == "---") ? "" : inp;
            if (!string.IsNullOrEmpty(ret) && !ret.EndsWith(@"\"))
                ret += @"\";
            return ret;
        }


        public override uint PerformRequestAux(string computerName, RestoreDirectoryParam param, HandleCallBackData callback)
        {
            // The computer name is passed as given, without the current-computer fallback that
            // other requests apply.
            var input = new RestoreDirectoryInputData()
            {
                ComputerName = computerName,
                ParentDirectory = param.Parent,
                TargetLocation = FormatTargetLocation(param.TargetLocation),
                IncludeSubDir = (uint)(param.IncludeSubDirectories ? 1 : 0),
            };

            return Service.StartRecoverDirectoryCallType(input, callback);
        }

        public override void CopyResponseData(OutDataStruct data)
        {
            
        }
    }



}
