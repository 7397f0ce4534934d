/*
 * Holds one pending callback for an FtpConnection: a Queue method stores its arguments and an
 * operation code, and Execute later takes and clears that code, calls the matching connection
 * method and then passes syncObject to SocketUtil.p. Only one operation fits, so queuing again
 * before Execute replaces the earlier one, and IsIdle reports whether a call is waiting.
 */
namespace PaymentGateway {
    internal sealed class DeferredOperation {
        private FtpConnection connection = null;
        private object syncObject = null;
        /// <summary>
        /// Codes are 0 none, 1 status, 2 list entry, 3 received data and 4 data finished; intValue
        /// is shared by codes 1, 3 and 4.
        /// </summary>
        private int pendingOperation = 0;
        private int intValue = 0;
        private string entryName = "";
        private string entryDetails = "";
        private bool isDirectory = false;
        private long entrySize = 0;
        private long dataPosition = 0;
        private byte[] data = LicenseChecker.yu;
        private string entryTime = "";
        
        internal DeferredOperation(FtpConnection connection, object syncObject) {
            this.connection = connection;
            this.syncObject = syncObject;
        }
        
        internal void Execute() {
            // The code is cleared before dispatch so that an operation queued from inside the
            // callback is not wiped out; SocketUtil.p runs even when nothing was pending.
            int operation = pendingOperation;
            pendingOperation = 0;
            switch (operation) {
                case 1:
                    this.connection.RaiseStatus(this.intValue);
                    break;
                case 2:
                    this.connection.AddListEntry(entryName, entryDetails, isDirectory, entrySize, entryTime);
                    break;
                case 3:
                    this.connection.RaiseDataReceived(this.intValue, dataPosition, data);
                    break;
                case 4:
                    this.connection.RaiseDataFinished(this.intValue);
                    break;
            }
            SocketUtil.p(syncObject);
        }
        
        internal bool IsIdle() {
            return (pendingOperation == 0);
        }
        
        internal void QueueIntOperation(int value) {
            this.intValue = value;
            pendingOperation = 1;
        }
        
        internal void QueueStringOperation(string name, string details, bool directory, long size, string time) {
            entryName = name;
            entryDetails = details;
            isDirectory = directory;
            entrySize = size;
            this.entryTime = time;
            pendingOperation = 2;
        }
        
        internal void QueueDataOperation(int value, long position, byte[] bytes) {
            this.intValue = value;
            dataPosition = position;
            data = bytes;
            pendingOperation = 3;
        }
        
        internal void QueueIndexOperation(int index) {
            this.intValue = index;
            pendingOperation = 4;
        }
    }
}
