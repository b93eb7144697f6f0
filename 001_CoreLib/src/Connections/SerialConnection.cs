using System;
using System.Linq;
using System.IO.Ports;
using System.IO;
using System.Management;

namespace CoreLib.Connections
{
    /// <summary>
    /// Wraps one SerialPort that is configured in the constructor but not opened until Connect is
    /// called.
    /// </summary>
    public class SerialConnection : IConnectable
    {
       
        /// <summary>
        ///  Il tempo in millisecondi di timeout di ricezione di default se non specificato
        /// </summary>
        private int reciveTimeout = 30000;
        /// <summary>
        ///  Il tempo in millisecondi di timeout di invio di default se non specificato
        /// </summary>
        private int sendTimeout   = 30000;
        /// <summary>
        /// LA porta seriale utizzata dalla connessione
        /// </summary>
        private SerialPort serial;

        /// <summary>
        /// Costruttore della connessione seriale
        /// </summary>
        /// <param name="comPort">la porta esempio COM1</param>
        /// <param name="baudRate">120000 || 25000 || altro</param>
        /// <param name="dataBits">8 || 7 || 6 || 5</param>
        /// <param name="parity">Nessuno || Pari || Dispari</param>
        /// <param name="stopBits">1 - 1.5 - 2</param>
        /// <param name="controlloFlusso">Nessuno || XonXoff || RTS || XonXoff e RST</param>
        public SerialConnection(string comPort, int baudRate, int dataBits, Parity parity, StopBits stopBits, Handshake controlloFlusso,bool dtrRts=true)
        {
            InitPort(comPort, baudRate, dataBits, parity, stopBits, controlloFlusso,dtrRts);
            
        }
        /// <summary>
        ///  Costruttore della connessione seriale con paramatri di default
        /// </summary>
        /// <param name="comPort">la porta esempio: COM1</param>
        /// <param name="baudRate">120000 || 25000 || altro</param>
        public SerialConnection(string comPort, int baudRate)
        {
            // Defaults to 8 data bits, no parity, one stop bit, no handshake, with DTR and RTS on.
            InitPort(comPort, baudRate, 8, Parity.None, StopBits.One, Handshake.None, true);
        }
        /// <summary>
        /// Inizializza la porta seriale
        /// </summary>
        /// <param name="comPort">la porta esempio: COM1</param>
        /// <param name="baudRate">120000 || 25000 || altro</param>
        /// <param name="dataBits">8 || 7 || 6 || 5</param>
        /// <param name="parity">Nessuno || Pari || Dispari</param>
        /// <param name="stopBits">1 - 1.5 - 2</param>
        /// <param name="controlloFlusso">Nessuno || XonXoff || RTS || XonXoff e RST</param>
        /// <param name="dtrRts">abilita DTR e RTS</param>
        private void InitPort(string comPort, int baudRate, int dataBits, Parity parity, StopBits stopBits, Handshake controlloFlusso,bool dtrRts)
        {
            serial = new SerialPort();
            serial.PortName = comPort;
            serial.BaudRate = baudRate;
            serial.DataBits = dataBits;
            serial.Parity = parity;
            serial.StopBits = stopBits;
            serial.Handshake = controlloFlusso;
            // This value is overwritten below by reciveTimeout, so reads time out after 30000 ms.
            serial.ReadTimeout = 5000;
            // One flag drives both DTR and RTS, so they cannot be set separately.
            serial.DtrEnable = dtrRts;
            serial.RtsEnable = dtrRts;
            serial.ReadTimeout = reciveTimeout;
            serial.WriteTimeout = sendTimeout;
        }

        /// <summary>
        /// Any argument starting with "COM" (case-sensitive) is returned at once, without querying
        /// WMI. Otherwise each string is matched against the PNPDeviceID of every Win32_SerialPort.
        /// Returns an empty string when nothing matches or no strings are given.
        /// </summary>
        public static string findVirtualComPort(Class.LogManager log, params string[] strToFound)
        {
            log.logDebug(Class.LogSource.CONNECTION, "Cerco porta seriale usb");
            // se ho dei parametri espliciti mi basta confrontare non serve leggere le porte
            foreach (string s in strToFound)
            {
                if (s.StartsWith("COM"))
                {
                    log.logDebug(Class.LogSource.CONNECTION, "Usb (esplicito) associato alla porta " + s);
                    return s;
                }
            }

            string port = "";
            // The searcher and its results hold native handles: both are disposed after the scan.
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_SerialPort"))
            using (ManagementObjectCollection ports = searcher.Get())
            foreach (ManagementObject queryObj in ports)
            {
                // Exceptions while reading one port, such as a missing property making ToString
                // fail, skip only that port.
                try
                {
                    var currentPort = queryObj["DeviceID"].ToString();
                    var serialName = queryObj["PNPDeviceID"].ToString();
                    log.logDebug(Class.LogSource.CONNECTION, "Trovata porta seriale {0}. Id: {1}", currentPort, serialName);
                    // uso la stringa senza il primo & altrimenti non ci va bene come stringa
                    // windows esegue un escape del carattere & sporadicamente come se l'id cambiasse ogni volta
                    serialName = serialName.Replace("&", "_");
                    foreach (string s in strToFound)
                    {
                        if (serialName.Contains(s))
                        {
                            port = currentPort;
                            log.logDebug(Class.LogSource.CONNECTION, "Usb associato alla porta " + currentPort);
                            // This break leaves only the inner loop, so scanning goes on and a
                            // later matching port replaces this one: the last match wins.
                            break;
                        }
                    }
                }
                catch
                {
                    //role non impoprtante ero interressoto solo a legere la seriale
                }
            }
            if (port == "")
            {
                log.logDebug(Class.LogSource.CONNECTION, "SERIALE VIRTUALE NON TROVATA");
            }
            return port;
        }
        #region implemetazione connectable

        /// <summary>
        /// Connette la seriale
        /// </summary>
        /// <returns>True : se la connessione è riuscita False altrimenti</returns>
        public override bool Connect()
        {
            // No log is passed, so a failed open gives false with no message.
            return Connect(null);
        }
        /// <summary>
        /// Connette la seriale ed eventualmente logga l'operazione in caso di errore
        /// </summary>
        /// <returns>True : se la connessione è riuscita False altrimenti</returns>
        public bool Connect(QSoft.QLog log)
        {
            try
            {
                // Open throws if the port name does not exist, is in use or is already open here,
                // and each case returns false.
                serial.Open();
                return true;
            }
            catch (Exception ex)
            {
                if (log != null)
                    log.WriteLine("Error serial connect: " + ex.Message);
                return false;
            }

        }
        /// <summary>
        /// Disconnette la seriale
        /// </summary>
        /// <returns>True : se la disconnessione è riuscita False altrimenti</returns>
        public override bool Disconnect()
        {
            try
            {
                serial.Close();
                return true;
            }
            catch (Exception )
            {
                return false;

            }
        }
        /// <summary>
        /// Check sulla connessione
        /// </summary>
        /// <value>True sla seriale è aperta false altrimenti</value>
        public override bool IsConnected
        {
            get { return serial.IsOpen; }
        }

        /// <summary>
        /// Il timeout di ricezione sulla connessione 
        /// </summary>
        public override int ReciveTimeout
        {
            get
            {
                // Acts on the port directly, so a value set here replaces the 30000 ms default.
                return serial.ReadTimeout;
            }
            set
            {
                serial.ReadTimeout = value;
            }
        }

        /// <summary>
        /// Il timeout di invio sulla connessione
        /// </summary>
        public override int SendTimeout
        {
            get
            {
                return serial.WriteTimeout;
            }
            set
            {
                serial.WriteTimeout = value;
            }
        }

        /// <summary>
        ///  Restituisce uno strem di ricezione
        /// </summary>
        public override BinaryReader ReciveStrem
        {
            get
            {
                // Each get builds a new reader over the same BaseStream and gives null while the
                // port is closed. Disposing the reader also closes the port's stream.
                return IsConnected ? new BinaryReader(serial.BaseStream) : null;
            }
        }

        /// <summary>
        ///  Restituisce il strem di invio
        /// </summary>
        public override BinaryWriter SendStrem
        {
            get
            {
                return IsConnected ? new BinaryWriter(serial.BaseStream) : null;
            }
        }

        
       

        #endregion




    }
}
