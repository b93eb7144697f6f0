/*
 * A one-way cancel flag: it starts false, and Cancel sets it true with no way to reset it.
 */
using System;

namespace CoreLib.Class
{
    public class CancelSyncOperation
    {
        public Boolean cancelRequested { get; private set; }

        public CancelSyncOperation()
        {
            this.cancelRequested = false;
        }

        public void Cancel()
        {
            this.cancelRequested = true;
        }
    }
}
