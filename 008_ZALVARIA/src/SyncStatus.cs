namespace ZALVARIA
{
    // Values of Config.LastSyncStatus.
    internal static class SyncStatus
    {
        internal const string None = "None";
        internal const string Running = "Running";
        internal const string Success = "Success";
        internal const string Failed = "Failed";
    }
}
