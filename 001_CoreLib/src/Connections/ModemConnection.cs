/*
 * Drives a modem over a serial port with AT commands. Connect opens the port, dials ATD_CMD plus
 * the stored number and reads reply lines until CONNECT. On success it leaves the port open for
 * ReciveStrem and SendStrem; otherwise it closes the port. When a call back is requested, Connect
 * first places a plain call, asks for the recall through ProtocolloA4 and hangs up, then reopens
 * the port and answers the incoming RING with ATA. WaitCall, run on its own thread by
 * StartCallListener, keeps answering incoming calls until one reaches CONNECT, and each stage is
 * reported through InvokeEvent.
 */
using System;
using System.IO.Ports;
using System.IO;
using CoreLib.CentraleLIB;
using QSoft;
using System.Threading;

namespace CoreLib.Connections
{
    public class ModemConnection:IConnectable
    {
        /// <summary>
        /// One port object serves every phase: dialing, listening, the data streams and hang-up all
        /// open and close this same instance, so only one of them can use it at a time.
        /// </summary>
        private SerialPort serial;
        public const string EOL = "\r\n";
        private int codiceCentrale;
        private int tipoCentrale;
        private int versioneEE;
        private int codiceAccesso;
        private int codiceProgrammazione;

        /// <summary>
        /// Read timeout in milliseconds used while SaltaSegreteria waits for the single reply line
        /// to its dial; the default is 8000 ms.
        /// </summary>
        public int SetWaitSaltoSegreteria_MS {
            get { return ms_wait_salto_segreteria; }
            set { ms_wait_salto_segreteria = value; }
        }
        /// <summary>
        /// Applied in InitPort as the default read and write timeouts, and set again as the read
        /// timeout while waiting for CONNECT after an ATA.
        /// </summary>
        private int reciveTimeout = 60000;
        private int sendTimeout = 60000;
        
        
        
        //Attributi di connessione col modem FULL DUPLEX
        bool richiedi_richiamata = false;
        bool salta_segreteria = false;
        int ms_wait_salto_segreteria = 8000;
        private int user_account;
        private MainParameters mp = null;
        /// <summary>
        /// Dial prefix sent before the number, e.g. with number "123" the line written is
        /// "ATD123\r\n"; the MainParameters setter can replace it.
        /// </summary>
        private string ATD_CMD= "ATD";
        /// <summary>
        /// Milliseconds Connect sleeps between opening the port and sending the dial command; the
        /// MainParameters setter can replace it.
        /// </summary>
        private int after_open_serial_sleep = 500;
        /// <summary>
        /// Destination passed to ProtocolloA4 when the recall is requested.
        /// </summary>
        private byte a4_default_dest = 170;
        private string numero = "";

        /// <summary>
        /// Costruttore di ModemConnection
        /// </summary>
        /// <param name="comPort">Porta com del modem</param>
        /// <param name="baudRate">BaudRate di comunicazione</param>
        /// <param name="dataBits">Da 4 a 9 bit di dati</param>
        /// <param name="parity">Parità seriale</param>
        /// <param name="stopBits">Stop bits di comunicazione</param>
        /// <param name="numero">Numero da comporre</param>
        public ModemConnection(string comPort, int baudRate, int dataBits, Parity parity, StopBits stopBits, Handshake controlloFlusso, string numero)
        {
            InitPort(comPort, baudRate, dataBits, parity, stopBits,controlloFlusso,numero);
        }

        /// <summary>
        /// Costruttore di ModemConnection
        /// </summary>
        /// <param name="comPort">Porta com del modem</param>
        /// <param name="baudRate">BaudRate di comunicazione</param>
        /// <param name="numero">Numero da comporre</param>
        public ModemConnection(string comPort, int baudRate, string numero)
        {
            // Defaults to 8 data bits, no parity, one stop bit and no flow control.
            InitPort(comPort, baudRate, 8, Parity.None, StopBits.One,Handshake.None,numero);
        }

        /// <summary>
        /// Costruttore di ModemConnection
        /// </summary>
        /// <param name="comPort">Porta com del modem</param>
        /// <param name="baudRate">BaudRate di comunicazione</param>
        /// <param name="numero">Numero da comporre</param>
        public ModemConnection(string comPort, int baudRate, string numero,bool richiedi_richiamata, int codiceCentrale, int tipoCentrale, int versioneEE, int codiceAccesso, int codiceProgrammazione)
        {
            this.richiedi_richiamata = richiedi_richiamata;
                        
            this.codiceCentrale = codiceCentrale;
            this.tipoCentrale = tipoCentrale;
            this.versioneEE = versioneEE;
            this.codiceAccesso = codiceAccesso;
            this.codiceProgrammazione = codiceProgrammazione;
            
            InitPort(comPort, baudRate, 8, Parity.None, StopBits.One, Handshake.None, numero);
        }
        /// <summary>
        /// The recall codes start at zero here and can be supplied later through SetRecallAuth.
        /// </summary>
        public ModemConnection(string comPort, int baudRate, string numero, bool richiedi_richiamata,bool salta_segreteria)
        {
            this.salta_segreteria = salta_segreteria;
            this.richiedi_richiamata = richiedi_richiamata;
            
            this.codiceCentrale = 0;
            this.tipoCentrale = 0;
            this.versioneEE = 0;
            this.codiceAccesso = 0;
            this.codiceProgrammazione = 0;
            
            InitPort(comPort, baudRate, 8, Parity.None, StopBits.One, Handshake.None, numero);
        }

        /// <summary>
        /// Stores the recall codes and user account that replace those given to the constructors;
        /// nothing is sent to the modem.
        /// </summary>
        public void SetRecallAuth(int codiceCentrale, int tipoCentrale, int versioneEE, int codiceAccesso, int codiceProgrammazione, int user_account)
        {
            this.codiceCentrale = codiceCentrale;
            this.tipoCentrale = tipoCentrale;
            this.versioneEE = versioneEE;
            this.codiceAccesso = codiceAccesso;
            this.codiceProgrammazione = codiceProgrammazione;
            this.user_account = user_account;
        }
        
        
        /// <summary>
        /// Configura la seriale col modem
        /// </summary>
        private void InitPort(string comPort, int baudRate, int dataBits, Parity parity, StopBits stopBits,Handshake controlloFlusso,string numero)
        {
            serial = new SerialPort();
            serial.PortName = comPort;
            serial.BaudRate = baudRate;
            serial.DataBits = dataBits;
            serial.Parity = parity;
            serial.StopBits = stopBits;
            serial.Handshake = controlloFlusso;
            serial.ReadTimeout = reciveTimeout;
            serial.WriteTimeout = sendTimeout;
            // DTR and RTS are raised so the modem sees the terminal as ready as soon as the port
            // is opened.
            serial.DtrEnable = true;
            serial.RtsEnable = true;
            Console.WriteLine("Imposto {0} con baud={1}, dataBit={2}, parity={3}, stop={4}, handsh={5}", serial.PortName, serial.BaudRate, serial.DataBits, serial.Parity, serial.StopBits, serial.Handshake);
            this.numero = numero;

        }

        /// <summary>
        /// Proprietà che definisce i parametri della centrale
        /// </summary>
        public MainParameters MainParameters { 
            get{ 
                return mp;
            }
            set{
                mp = value;
                // A null value is stored but leaves ATD_CMD and after_open_serial_sleep at
                // whatever they already held.
                if (mp != null)
                {
                    // A blank configured command keeps the current prefix, so the default "ATD" is
                    // used unless the configuration gives a non-empty value.
                    if (mp.MainXml.GetXmlValue("ModemConnection.atd_cmd").Trim() != "")
                        ATD_CMD = mp.MainXml.GetXmlValue("ModemConnection.atd_cmd").Trim();
                    // Only values above zero replace the sleep, so a missing entry, or one that
                    // QConvert.GetIntOrZero turns into 0, keeps the 500 ms default.
                    if(QConvert.GetIntOrZero( mp.MainXml.GetXmlValue("ModemConnection.sleep_after_connect").Trim()) > 0)
                        after_open_serial_sleep = QConvert.GetIntOrZero(mp.MainXml.GetXmlValue("ModemConnection.sleep_after_connect").Trim());
                        
                }
            }
        }

        /// <summary>
        /// Identificazione:true allora la connessione successiva è una richiesta di richiamata
        /// </summary>
        public bool RichiediRichiamata
        {
            get
            {
                return richiedi_richiamata;
            }
        }

        /// <summary>
        /// Richiede un connessione con il controllo della richiamata
        /// </summary>
        /// <returns></returns>
        private bool ConnectSuRichiamata()
        {
            bool _connesso = false;
            bool _errore = false;
            int timeout_normale = serial.ReadTimeout;
            
            
            // The flag is cleared around the call so Connect dials directly instead of coming back
            // into this method; it is set again before any return so later calls still use the
            // recall path.
            richiedi_richiamata = false;
            bool ret = Connect();
            richiedi_richiamata = true;
            if (!ret) return false;

            //Se arrivo qui la connessione è avvenuta correttamente.
            //Procedo con la richiesta di richiamata
            
            ProtocolloA4 p = new ProtocolloA4(this,a4_default_dest);
            // Runs over the connection just opened by Connect, with reciveTimeout as its wait
            // limit, before the recall request is sent.
            p.StabilisciConnessioneRecall(reciveTimeout);
            Console.WriteLine("Connessione OK, richiedo richiamata");            
            if (p.RequestRecall()) 
                this.Disconnect();
            else
            {
                //bisogna dare un errore per richiamata non riuscita
                // The line is hung up and the port closed, as after a granted request.
                this.Disconnect();
                return false;
            }
          
            
            // From here the port has been closed by Disconnect, and the remote side is expected to
            // call back.
            InvokeEvent(TipoEvento.WAIT_RECALL);
            Console.WriteLine("Richiesta recall OK, Attendo RING");
            
            
            //A questo punto richiederà una richiamata per cui faremo partire la procedura di ascolto RING CONNECT
            try
            {
                
                    serial.Open();
                    // Allows up to 120 s between lines while waiting for the call back to ring.
                    serial.ReadTimeout = 120000;
                    string c;
                    // The do-while with MaxLine-- > 0 reads up to 101 lines: 100 checks pass after
                    // the first line, and the check that finds 0 ends the loop.
                    int MaxLine = 100;
                    _errore = false;
                    bool _ring = false;
                    MaxLine = 100;
                    //ASCOLTO RING
                    do
                    {
                        // ReadLine throws TimeoutException when no line arrives within the current
                        // ReadTimeout; the catch below then returns false and the finally closes
                        // the port.
                        c = serial.ReadLine();
                        if (c.ToLower().Contains("error"))
                        {
                            _errore = true;
                        }
                        else
                            if (c.ToLower().Contains("ring"))
                            {
                                Console.WriteLine("RING rilevato, rispondo ed attendo CONNECT");
                                //risponde alla chiamata
                                _connesso = true;
                                serial.ReadTimeout = 2000;
                                // Pending modem output is dropped before answering, so the CONNECT
                                // search reads only replies that follow ATA.
                                serial.ReadExisting();
                                serial.ReadTimeout = timeout_normale;
                                serial.Write("ATA\r\n");

                                serial.ReadTimeout = reciveTimeout;
                                _ring = true;
                            }

                    } while (MaxLine-- > 0 && !_ring && !_errore);
                    // Reached when 101 lines contained neither RING nor ERROR, or an ERROR line
                    // arrived; the finally then closes the port.
                    if (!_ring | _errore) return false;
                    //ASCOLTO CONNECT
                    MaxLine = 100;
                    _errore = false;
                    _connesso = false;
                    do
                    {
                        c = serial.ReadLine();
                        if (c.ToLower().Contains("error"))
                        {
                            _errore = true;
                        }

                        // There is no else here, so a line containing both "error" and "connect"
                        // still counts as connected and returns true.
                        if (c.ToLower().Contains("connect"))
                        {
                            _connesso = true;
                            serial.ReadTimeout = 2000;
                            string str = serial.ReadExisting();
                            serial.ReadTimeout = timeout_normale;
                            Console.WriteLine("CONNECT: " + c + str);
                            // Returning with _connesso true makes the finally leave the port open
                            // for the protocol streams.
                            return true;
                        }
                    } while (MaxLine-- > 0 && !_connesso && !_errore);
                    return false;
                
            }
            catch(Exception ep)
            {
                Console.WriteLine("Eccezione in lettura connect con richiamata:"+ep.Message);
                serial.ReadTimeout = timeout_normale;
                // After an exception during the RING wait _connesso can still be true from the
                // RING step, so the port stays open and true is returned.
                return _connesso;
            }
            finally
            {
                // Without CONNECT the port opened for the call back is closed again.
                if (!_connesso) { serial.ReadTimeout = timeout_normale; serial.Close(); }
            }

        }

        /// <summary>
        /// Salta la segreteria
        /// </summary>
        private void SaltaSegreteria()
        {
            int oldTimeOut = serial.ReadTimeout;
            // Opens its own port session whose only purpose is a short dialed call, so the read
            // below waits at most ms_wait_salto_segreteria.
            serial.ReadTimeout = ms_wait_salto_segreteria;
            Console.WriteLine("Apro porta modem per salto segreteria...");
            serial.Open();
            Console.WriteLine("Invio comando " + ATD_CMD + numero);
            serial.Write(ATD_CMD + numero + EOL);
            try
            {
                // At most one reply line is awaited; a timeout or any other read error is ignored
                // because the call is hung up right after.
                serial.ReadLine();
            }
            catch
            {
            }
            // Disconnect hangs up and closes the port, so the real dial in Connect can open it
            // again.
            Disconnect();
            serial.ReadTimeout = oldTimeOut;
            // Cleared so only the first Connect after construction performs this extra call.
            salta_segreteria = false;

        }
        private Thread th_wait_call = null;
        /// <summary>
        /// Inizia ad attendere una chiamata in background col thread th_wait_call
        /// </summary>
        public void StartCallListener()
        {
            th_wait_call = new Thread(WaitCall);
            th_wait_call.Name = "th_wait_call";
            // A background thread: a listener blocked in ReadLine does not keep the program alive.
            th_wait_call.IsBackground = true;
            th_wait_call.Start();
        }

        /// <summary>
        /// Termina la modalità attesa chiamata
        /// </summary>
        public void EndWaitCall()
        {
            try
            {
                serial.Close();
                // The port is closed first and the thread stopped afterwards; if StartCallListener
                // was never called th_wait_call is null, the exception is swallowed and DISCONNECT
                // is not raised.
                if (th_wait_call.IsAlive) th_wait_call.Abort();
                InvokeEvent(TipoEvento.DISCONNECT);
            }
            catch { }

        }
        /// <summary>
        /// Attende finchè non si instaura una connessione con un pc remoto
        /// Continuamente fa uno scanning del modem in attesa di RING - ATANSWER - CONNECT
        /// 
        /// Evento in arrivo: CALL_FOUND,CONNECT,ERROR
        /// </summary>
        public void WaitCall()
        {
            bool _connesso = false;
            bool _errore = false;
            // Captured before the loop sets ReadTimeout to -1, and restored after RING and
            // CONNECT.
            int timeout_normale = serial.ReadTimeout;
            Console.WriteLine("Modalità attesa chiamata. Attendo RING");
            bool first_tentative = true;
            while (true)
            {
                try
                {
                    // On each retry the port is closed and given 500 ms before reopening, so every
                    // attempt starts with a fresh port session.
                    if (!first_tentative)
                    {
                        serial.Close();
                        Thread.Sleep(500);                       
                    }
                    first_tentative = false;
                    serial.Open();
                    // -1 equals SerialPort.InfiniteTimeout, so ReadLine blocks until the modem
                    // sends a line, however long the wait for RING.
                    serial.ReadTimeout = -1; //In ricezione è come non mettere il timeout
                    
                    string c;
                    int MaxLine = 100;
                    InvokeEvent(TipoEvento.WAIT_CALL);
                    _errore = false;
                    bool ring = false;
                    MaxLine = 100;
                    //ASCOLTO RING
                    do
                    {
                        c = serial.ReadLine();
                        if (c.ToLower().Contains("error"))
                        {
                            _errore = true;
                        }
                        else
                            if (c.ToLower().Contains("ring"))
                            {
                                Console.WriteLine("RING rilevato, rispondo ed attendo CONNECT");
                                //risponde alla chiamata
                                _connesso = true;
                                serial.ReadTimeout = 2000;
                                serial.ReadExisting(); //Scarto i dati in sospeso
                                serial.ReadTimeout = timeout_normale;
                                // ATA tells the modem to answer the ringing line; its CONNECT or
                                // ERROR reply is then read with reciveTimeout (60 s by default).
                                serial.Write("ATA\r\n");

                                serial.ReadTimeout = reciveTimeout;
                                ring = true;
                            }

                    } while (MaxLine-- > 0 && !ring && !_errore);
                    // After 101 lines without RING, or on ERROR, an ERROR event is raised and the
                    // loop starts again by reopening the port.
                    if (!ring | _errore) {
                        InvokeEvent(TipoEvento.ERROR);
                        continue;
                    }
                    if (ring) InvokeEvent(TipoEvento.CALL_FOUND);
                    //ASCOLTO CONNECT
                    MaxLine = 100;
                    _errore = false;
                    _connesso = false;
                    do
                    {
                        c = serial.ReadLine();
                        if (c.ToLower().Contains("error"))
                        {
                            _errore = true;
                        }

                        // As in the RING loop, a line with both words counts as CONNECT because
                        // this check is not an else.
                        if (c.ToLower().Contains("connect"))
                        {
                            _connesso = true;
                            serial.ReadTimeout = 2000;
                            string str = serial.ReadExisting(); //Scarto i dati in sospeso
                            serial.ReadTimeout = timeout_normale;
                            Console.WriteLine("CONNECT: " + c + str);
                            serial.ReadTimeout = timeout_normale;
                            InvokeEvent(TipoEvento.CONNECT);
                            // The only exit from the loop: the port stays open with its original
                            // read timeout for the session that follows.
                            return;
                        }
                    } while (MaxLine-- > 0 && !_connesso && !_errore);
                    // No CONNECT in 101 lines, or an ERROR line; the while loop retries with a
                    // fresh port.
                    InvokeEvent(TipoEvento.ERROR);
                }
                catch (Exception)
                {
                    try
                    {
                        // Any exception, including a read timeout after ATA, ends this attempt; an
                        // exception from the event handler is swallowed so the listener keeps
                        // looping.
                        InvokeEvent(TipoEvento.ERROR);
                    }
                    catch { }
                }
            }
        }
        /// <summary>
        /// Stabilisce la connessione
        /// </summary>
        /// <returns></returns>
        public override bool Connect()
        {
            // CALL is raised before anything else, even when the recall path or the voicemail skip
            // runs first.
            InvokeEvent(TipoEvento.CALL);
            if (salta_segreteria)
            {
                SaltaSegreteria();
                InvokeEvent(TipoEvento.RECALL);
            }
            // The recall path returns directly, so the try/finally below does not apply to it;
            // ConnectSuRichiamata closes the port itself.
            if (richiedi_richiamata) return ConnectSuRichiamata();

            bool _connesso = false;
            bool _errore = false;
            int timeout_normale = serial.ReadTimeout;
            try
            {
                Console.WriteLine("Apro porta modem...");
                serial.Open();
                Console.WriteLine("Porta modem aperta!");
                Thread.Sleep(after_open_serial_sleep);
                // La prima risposta è ECHO del comando...
                // Quindi aspettiamo l'ok e poi ci mettiamo in attesa per il trilllo
                serial.ReadTimeout = 120000;
                Console.WriteLine("inizio invio comando " + ATD_CMD + numero);
                serial.Write(ATD_CMD + numero + EOL);
                Console.WriteLine("Inviato comando " + ATD_CMD + numero);
                string c;
                int MaxLine = 100;
                do
                {
                    Console.WriteLine("Attendo risposta");
                    c = serial.ReadLine();
                    Console.WriteLine("Modem invia: " + c);
                    if (c.ToLower().Contains("error"))
                    {
                        _errore = true;
                    }
                    // Checked before BUSY and NO CARRIER, so a line containing "connect" returns
                    // true even if it also holds an error word.
                    if (c.ToLower().Contains("connect"))
                    {
                        _connesso = true;
                        serial.ReadTimeout = 2000;
                        string str = serial.ReadExisting();
                        // Restores the timeout that was in effect before the dial, so the protocol
                        // works with its usual value.
                        serial.ReadTimeout = timeout_normale;
                        Console.WriteLine("CONNECT: " + c + str);
                        return true;
                    }
                    // BUSY and NO CARRIER raise their own event and also end the loop as errors;
                    // ERROR alone raises no event here.
                    if (c.ToLower().Contains("busy"))
                    {
                        InvokeEvent(TipoEvento.BUSY);
                        _errore = true;
                    }
                    if (c.ToLower().Contains("no carrier"))
                    {
                        InvokeEvent(TipoEvento.NO_CARRIER);
                        _errore = true;
                    }
                } while (MaxLine-- > 0 && ! _connesso && !_errore);
                // The loop ends without CONNECT after an error word or after 101 lines, and the
                // finally then closes the port.
                return false;// se esce dal while e non ha trovato connect in 100 tentativi allora restituisce false
            }
            catch (Exception ep)
            {
                Console.WriteLine("Eccezione in lettura connect:"+ep.Message);
                serial.ReadTimeout = timeout_normale;
                InvokeEvent(TipoEvento.ERROR);
                return _connesso;
            }
            finally
            {
                // Without CONNECT the port is closed again, with its usual timeout, so the next
                // Connect can open it.
                if (!_connesso) { serial.ReadTimeout = timeout_normale; serial.Close(); }
            }
        }
        /// <summary>
        /// Chiude la connessione e disabilita il modem
        /// </summary>
        /// <returns></returns>
       public override bool Disconnect()
        {
            try
            {
                //Disconette il modem
                Thread.Sleep(2000);
                serial.ReadTimeout = 3000;
                serial.Write("+++");
                Thread.Sleep(2500);
                serial.ReadExisting();
                // ATH hangs up the line; the reply is discarded after 1 s, and the whole sequence
                // takes about 5.5 s.
                serial.Write("ATH\r\n");
                Thread.Sleep(1000);
                serial.ReadExisting();
                serial.Close();
                InvokeEvent(TipoEvento.DISCONNECT);
                return true;
            }
            catch (Exception ep)
            {
                Console.WriteLine("Errore funzione Disconnect Modem: "+ep.Message);
                // The port is closed on failure too, but DISCONNECT is raised only on the
                // successful path.
                serial.Close();
                return false;
            }
        }
        /// <summary>
        /// Dice se il modem è connesso o meno
        /// </summary>
        public override bool IsConnected
        {
            // Reports only whether the port is open, so it is also true while a dial or WaitCall
            // is still waiting on the opened port.
            get { return serial.IsOpen; }
            
        }
        /// <summary>
        /// Proprietà per il timeout di ricezione
        /// </summary>
        public override int ReciveTimeout
        {
            get
            {
                return serial.ReadTimeout;
            }
            set
            {
                serial.ReadTimeout = value;
            }
        }
        /// <summary>
        /// Proprietà per il timeout di invio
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
        /// Restituisce lo stream in arrivo
        /// </summary>
        public override BinaryReader ReciveStrem
        {
            get
            {
                // A new reader over the port's base stream is built on every access; null is
                // returned while the port is closed.
                if (IsConnected ) return new BinaryReader(serial.BaseStream);
                return null;
                
            }
        }
        /// <summary>
        /// Restituisce lo stream in uscita
        /// </summary>
        public override BinaryWriter SendStrem
        {
            get
            {
                if (IsConnected) return new BinaryWriter(serial.BaseStream);
                return null;
                

            }
        }
    }
}
