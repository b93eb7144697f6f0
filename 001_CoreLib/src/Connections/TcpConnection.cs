using System;
using System.Net.Sockets;
using System.IO;

namespace CoreLib.Connections
{
    /// <summary>
    /// Holds host and port and opens the TCP link only when Connect is called.
    /// </summary>
    public class TcpConnection : IConnectable
    {
       
        /// <summary>
        ///  Il tempo in millisecondi di timeout di ricezione di default se non specificato
        /// </summary>
        private int reciveTimeout = 30000;
        /// <summary>
        ///  Il tempo in millisecondi di timeout di invio di default se non specificato
        /// </summary>
        private int sendTimeout = 30000;
        /// <summary>
        /// Il client TCP utilizzato dalla connessione
        /// </summary>
        private TcpClient tcp;

        private string host="";

        private int port;

        /// <summary>
        /// Costruttore della connessione TCP
        /// </summary>
        /// <param name="host">l'host remoto</param>
        /// <param name="port">la porta TCP remota</param>
        public TcpConnection(string host, int port) 
        {
            this.host = host;
            this.port = port;
            tcp = new TcpClient();
        }
        public TcpConnection(string host, int port,int sendTimeout, int reciveTimeout ) 
        {
            this.host = host;
            this.port = port;
            this.sendTimeout = sendTimeout;
            this.reciveTimeout = reciveTimeout;
            tcp = new TcpClient();
        }



        #region implemetazione connectable

        public override bool Connect()
        {
            try
            {
                Console.WriteLine("Connessione TCP in corso a {0}:{1}", host,port);
                // Blocks until the connection succeeds or fails, and failures return false after
                // printing to the console.
                tcp.SendTimeout = sendTimeout;
                tcp.ReceiveTimeout = reciveTimeout;
                tcp.Connect(host, port);

                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("Errore connessione TCP:{0}", e.Message);
                return false;
            }

        }

        public override bool Disconnect()
        {

            try
            {
                // Teardown runs even when the peer already dropped the link, so its socket is
                // closed too.
                if (tcp != null)
                {
                    try
                    {
                        // Each step swallows its own exception so that Close still runs after a
                        // failed socket shutdown.
                        tcp.Client.Disconnect(false);

                    }
                    catch { }
                    try
                    {
                        tcp.Close();
                    }
                    catch { }
                    // A closed TcpClient cannot connect again, so a fresh one is made. Connect
                    // gives it the stored timeouts.
                    tcp = new TcpClient();
                }
                return true;
            }
            catch (Exception)
            {
                return false;

            }
        }

        public override bool IsConnected
        {
            get {
                if (tcp == null)
                    return false;
                return tcp.Connected; 
            }
        }


        /// <summary>
        /// Il timeout di ricezione sulla connessione
        /// </summary>
        public override int ReciveTimeout
        {
            get
            {
                // Reads the current client, so after Disconnect this gives the new client's
                // default value until Connect.
                return tcp.ReceiveTimeout;
            }
            set
            {
                tcp.ReceiveTimeout = reciveTimeout = value;
            }
        }

        /// <summary>
        /// Il timeout di invio sulla connessione
        /// </summary>
        public override int SendTimeout
        {
            get
            {
                return tcp.SendTimeout;
            }
            set
            {
                tcp.SendTimeout = sendTimeout = value;
            }
        }

        /// <summary>
        /// Lo strem di lettura
        /// </summary>
        public override BinaryReader ReciveStrem
        {
            get
            {
                // GetStream throws when the client is not connected, hence the check. Each get
                // wraps the same NetworkStream in a new reader.
                return IsConnected?  new BinaryReader(tcp.GetStream()) :null;
            }
        }

        /// <summary>
        /// Lo strem di scrittura
        /// </summary>
        public override BinaryWriter SendStrem
        {
            get 
            { 
                return IsConnected?  new BinaryWriter(tcp.GetStream()) :null;
            }
        }

        
       
        #endregion



    }
}
