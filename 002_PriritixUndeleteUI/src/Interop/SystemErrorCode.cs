namespace Priritix.Interop
{
    /// <summary>
    /// Win32 system error codes.
    /// </summary>
    public enum SystemErrorCode
    {
        None = 0
    }
}
