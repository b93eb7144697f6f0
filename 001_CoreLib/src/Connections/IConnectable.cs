/*
 * Abstract base for a byte-stream connection. Derived classes supply connect, disconnect, state,
 * timeouts and the reader and writer streams, while this class holds one progress callback for
 * connection events and turns Dispose into a best-effort Disconnect.
 */
using System.IO;
using System;

namespace CoreLib.Connections
{
    ///<summary>
    ///iniection class
    ///</summary>
    public abstract class IConnectable : IDisposable
    {
        /// <summary>
        /// Delegato e azione invocata per gli stati di connissiona
        /// </summary>
        public delegate void OnProgress(TipoEvento t);

        public OnProgress onP;

        /// <summary>
        /// interfaccia Connect
        /// </summary>
        public abstract bool Connect();


        /// <summary>
        /// interfaccia Disconnect
        /// </summary>
        public abstract bool Disconnect();

        public abstract bool IsConnected
        {
            get;
        }

        public abstract int ReciveTimeout { get; set; }

        public abstract int SendTimeout { get; set; }

        public abstract BinaryReader ReciveStrem { get; }

        public abstract BinaryWriter SendStrem { get; }

        public enum TipoEvento
        {
            CALL, CONNECT, BUSY, NO_CARRIER, ERROR, RECALL, WAIT_RECALL, DISCONNECT, WAIT_CALL, CALL_FOUND
        };

        /// <summary>
        /// Replaces any callback set before instead of combining with it, and passing null turns
        /// reporting off.
        /// </summary>
        public void SetEvent(OnProgress onP)
        {
            this.onP = onP;
        }

        public void InvokeEvent(TipoEvento t)
        {
            // Exceptions thrown by the callback are swallowed, so an error in a listener never
            // reaches the code that raised the event.
            try
            {
                if (this.onP != null)
                    onP.Invoke(t);
            }
            catch { }
        }


        public void Dispose()
        {
            // Exceptions from Disconnect are ignored, so Dispose does not throw from here.
            try
            {
                this.Disconnect();
            }
            catch { }
        }
    }//end IConnectable

}
