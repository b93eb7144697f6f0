/*
 * Declares send and receive result codes and callback signatures for sync progress, sync errors,
 * and the end of reads (with MapItem results) and writes.
 */
namespace CoreLib.Connections
{
    public enum SendStatus
    {
        NOT_SET,
        OK,
        SEND_TIMEOUT,
        NOT_CONNECTED
    }

    public enum ReciveStatus
    {
        NOT_SET,
        OK,
        BAD_DATA,
        CRC_ERROR,
        RECIVE_TIMEOUT,
        NOT_CONNECTED,
        GENERIC_ERROR
    }
    public delegate void OnSyncProgress(int percProgress);
    public delegate void OnSyncError(int errorType, string errMessage);
    public delegate void OnReadEnd(CoreLib.IniMap.MapItem[] result);
    public delegate void OnWriteEnd();
}
