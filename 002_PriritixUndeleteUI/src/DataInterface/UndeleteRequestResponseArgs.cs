using System;

namespace Priritix.Undelete.UI.DataInterface
{
    /// <summary>
    /// What one reply to a request brought: its operation, whether it holds new content or ends the
    /// request, the service's error, and the key and data of the request that raised it.
    /// </summary>
    public class UndeleteRequestResponseArgs : EventArgs
    {
        public UndeleteRequestResponseArgs(uint opId, bool hasNewContent, bool lastCall, int errorCode, string errorMessage, object key, object data)
        {
            OpId = opId;
            HasNewContent = hasNewContent;
            LastCall = lastCall;
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
            Key = key;
            Data = data;
        }

        public uint OpId { get; private set; }
        public bool HasNewContent { get; private set; }
        public bool LastCall { get; private set; }
        public int ErrorCode { get; private set; }
        public string ErrorMessage { get; private set; }
        public object Key { get; private set; }
        public object Data { get; private set; }
    }
}
