/*
 * Serializes read and write requests to a control unit over a serial link found by USB PnP id, and
 * reports each outcome through callbacks posted to the synchronization context captured when the
 * single instance was created. Callers queue an XSyncData through RequestRead or RequestWrite and
 * signal an AutoResetEvent. One worker thread takes one request per wakeup, exchanges its packets
 * through ProtocolloA4 and posts progress, result or error back. A read can also be answered
 * later: an ACK carrying a one-byte token parks the request, and whenever the worker's one-second
 * wait times out it polls a ready-bitmap on the unit and hands each slot reply to the request
 * holding the matching token. Demo mode, switched on by a marker file, answers with canned or
 * echoed packets when no port is open.
 */
using CoreLib.Class;
using CoreLib.EEProm;
using CoreLib.IniMap;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Timers;
using System.IO.Ports;
using System.IO;
namespace CoreLib.Connections
{
    /// <summary>
    /// Reached only through GetInstance because the constructor is protected; the constructor
    /// starts the worker thread, so the first GetInstance call both fixes the callback context and
    /// launches the thread.
    /// </summary>
    public class BelmeVioConnection
    {
        private static BelmeVioConnection _instance;
        /// <summary>
        /// Set by CloseConnectionLayer; the worker checks it at the top of each loop and after each
        /// wait, and once it is set the worker leaves the loop without serving requests still
        /// queued.
        /// </summary>
        private bool endThread = false;
        /// <summary>
        /// Signalled once per queued request and by CloseConnectionLayer; being auto-reset, several
        /// Set calls before one wait collapse into a single wakeup, which the worker makes up for
        /// by signalling again while the queue is not empty.
        /// </summary>
        private System.Threading.AutoResetEvent dataMutex = new System.Threading.AutoResetEvent(false);
        private Thread threadSync;
        /// <summary>
        /// Every callback (progress, result, error, write end) is posted here, so callers receive
        /// them on the thread whose context was current when GetInstance first ran, not on the
        /// worker.
        /// </summary>
        private SynchronizationContext synchronizationContext;

        private LogManager log = LogManager.GetInstance();

        /// <summary>
        /// FIFO of pending requests shared by caller threads and the worker; every access locks the
        /// list itself, and the worker removes one request from the front per wakeup.
        /// </summary>
        private List<XSyncData> syncData = new List<XSyncData>();

        /// <summary>
        /// Serves as the worker's wait period, which also sets how often parked async reads are
        /// polled, and as the pause before a write retry and after each demo write packet.
        /// </summary>
        public const int AsyncPeriodMs = 1000;
        public const int AsyncTicketTimeout = 30000;
        /// <summary>
        /// Base address of the async reply slots; slot i starts at this address plus i*40, e.g.
        /// slot 2 at 0x41000 + 80 = 0x41050.
        /// </summary>
        public const int AsyncReadAddr = 0x41000;
        /// <summary>
        /// Written with a bitmap that has only bit i set, to acknowledge that slot i's reply was
        /// consumed.
        /// </summary>
        public const int WriteMask = 0x41510;
        /// <summary>
        /// Address of the 4-byte bitmap whose set bits mark slots that hold a reply.
        /// </summary>
        public const int ReadMask =  0x41520;

        /// <summary>
        /// Bytes read from the start of each async slot; the extension read then fetches
        /// MAX_DATA_LEN - 24 = 8 more.
        /// </summary>
        public const int MAX_DATA_LEN = 32;

        /// <summary>
        /// When true, doConnect reports success without opening a port, and the request handlers
        /// fall back to simulated replies whenever pa4 is not connected.
        /// </summary>
        public bool demoMode = false;
        // Link selezione USB
        private string pnpId = "";
        /// <summary>
        /// Searched together with pnpId; a match on either id yields the COM port.
        /// </summary>
        private string pnpId2 = "";
        /// <summary>
        /// Serial link owned by this instance; replaced by doConnect and cleared by doDisconnect.
        /// </summary>
        private SerialConnection usb = null;
        /// <summary>
        /// Packet layer over usb; isConnected looks only at this field, so null means not
        /// connected.
        /// </summary>
        private ProtocolloA4 pa4;
        protected BelmeVioConnection()
        {
            // The path is relative, so the marker file is looked for in the process's current
            // working directory.
            if (File.Exists(".\\connection_debug")) demoMode = true;

            // Callbacks go to this context, so the first GetInstance call has to run on the thread
            // meant to receive them, such as the WinForms UI thread.
            synchronizationContext = SynchronizationContext.Current;

            pnpId = ConfigManager.GetInstance().GetByTagName("USB_BELMEVIO", "VID_0483",false);
            pnpId2 = ConfigManager.GetInstance().GetByTagName("USB_BELMEVIO2", "VID_0A6D", false);

            // Created as a foreground thread (the Thread default), so the process keeps running
            // until CloseConnectionLayer ends the loop.
            threadSync = new Thread(SyncThreadMain);
            threadSync.Start();
        }
        /// <summary>
        /// Creates the instance lazily on the first call; that call also captures the callback
        /// context and starts the worker.
        /// </summary>
        public static BelmeVioConnection GetInstance()
        {
            if (_instance == null)
            {
                _instance = new BelmeVioConnection();
            }
            return _instance;
        }

        /// <summary>
        /// Setting the flag before signalling makes the woken worker skip both branches and exit at
        /// once instead of after the next one-second timeout; requests still queued get no
        /// callback.
        /// </summary>
        public void CloseConnectionLayer()
        {
            endThread = true;
            dataMutex.Set();
        }

        /// <summary>
        /// Connects first and, on failure, calls onErr(-1, "NotConnected") synchronously on the
        /// caller's thread and returns null, so callers must handle a null cancel handle. Otherwise
        /// the request is queued with the map's real sections, which are later used to turn replies
        /// back into MapItems, and the returned handle lets the worker abort between packets.
        /// </summary>
        public CancelSyncOperation RequestRead(MapItem[] mapItem, byte numeroCentrale,BelmevioMap xMap,OnSyncError onErr, OnReadEnd onEnd, OnSyncProgress onProgress = null)
        {

            if (!doConnect())
            {
                onErr(-1, "NotConnected");
                return null;
            }
            XSyncData xdata = new XSyncData(mapItem, numeroCentrale, xMap.GetRealSections().ToArray(), onErr,onEnd,onProgress);
            lock (syncData)
            {
                syncData.Add(xdata);
            }
            dataMutex.Set();
            return xdata.cancelOp;
        }

        /// <summary>
        /// Same connect-then-queue path as RequestRead; no sections are attached because the write
        /// end callback receives no items.
        /// </summary>
        public CancelSyncOperation RequestWrite(MapItem[] mapItem, byte numeroCentrale, OnSyncError onErr, OnWriteEnd onEnd, OnSyncProgress onProgress = null)
        {
            if (!doConnect())
            {
                onErr(-1, "NotConnected");
                return null;
            }

            XSyncData xdata = new XSyncData(mapItem, numeroCentrale,onErr, onEnd, onProgress);
            lock (syncData)
            {
                syncData.Add(xdata);
            }
            dataMutex.Set();
            return xdata.cancelOp;
        }

       
        /// <summary>
        /// Richiede le i valori read  delle sezioni di memoria da sincronizzare verificando
        /// le sezioni di memoria che hanno lo stesso valore di CRC. le sezioni che hanno la stesso valore
        /// di CRC non vengono comprese nell'operazione di RequestSync
        /// </summary>
        /// <param name="currentXMap"></param>
        /// <param name="nCentrale"></param>
        /// <param name="onErr"></param>
        /// <param name="onEnd"></param>
        public void GetCRCDiffItem(BelmevioMap currentXMap, int nCentrale, OnSyncError onErr, OnReadEnd onEnd)
        {
            // A null map returns at once and neither callback is ever called.
            if (currentXMap == null) return;
            log.logInfo(LogSource.CONNECTION, "Avvio lettura crc centrale", nCentrale.ToString());
            //recupero tutti i crc  dalla centrale
            List<MapItem> crcMapItems = currentXMap.GetSectionByName("CRCMAP").Items;
            // The CRC items go through the normal request queue, and the comparison runs inside
            // the end callback, so onEnd fires only after that read completes on the callback
            // context.
            RequestRead(crcMapItems.ToArray(), (byte)nCentrale, currentXMap,
                (errType, errMessage) => { //errore recupero CRC
                    log.logError(LogSource.CONNECTION, "Errore recupero CRC centrale {0} - {1} ",new string[]{ nCentrale.ToString(),errMessage});

                    onErr(errType, errMessage);
                },
                (result) =>
                {
                    //popolo la hashmap con i codici crc della centrale :> key crc value crc
                    Dictionary<string, ushort> crcCentrale = new Dictionary<string, ushort>();
                    // Each item's value for this unit is cast to 16 bits; Dictionary.Add throws on
                    // a repeated LogicId, which ends the callback before onEnd is reached.
                    foreach (MapItem item in result)
                    {
                        string crcKey = item.LogicId;
                        ushort crcValue = (ushort)item.MultiBitmap.GetBitMapAt(nCentrale).IntValue;
                        crcCentrale.Add(crcKey, crcValue);
                    }

                    log.logDebug(LogSource.CONNECTION, "Lettura crc centrale terminata");

                    //recupero i crc  locali
                    Dictionary<string, ushort> crcLocale = currentXMap.GetLocalCrcByBlock(nCentrale);

                    log.logDebug(LogSource.CONNECTION, "Determino sezioni da sincronizzare della centrale n." + nCentrale);

                    //recupero tutte le sezioni da sincronizzare 
                    List<MapItem> diffItems = new List<MapItem>();
                    List<MapSection> realPSections = currentXMap.GetRealSections();
                    foreach (MapSection ps in realPSections)
                    {
                        // Only PARAMETER sections are candidates; sections of any other mode are
                        // never returned.
                        if (ps.TypeMode == MapSection.TMode.PARAMETER)
                        {
                            // Sections are included by default and dropped only when CrcBlock is
                            // non-null, present in both maps and equal. Example: remote 0x1A2B and
                            // local 0x1A2B drops the section; remote 0x1A2B with no local entry,
                            // or a null CrcBlock, keeps it.
                            bool isDifferent = true;
                            string crcCode = ps.CrcBlock;
                            if (crcCode != null && crcCentrale.ContainsKey(crcCode))
                            {
                                if (crcLocale.ContainsKey(crcCode) && crcCentrale[crcCode] == crcLocale[crcCode])
                                {
                                    isDifferent = false;
                                    log.logDebug(LogSource.CONNECTION, "Escludo la sezione {0}[{1}] perché ha crc identico - {2}",new string[]{ ps.Name, crcCode, "0x"+crcCentrale[crcCode].ToString("X2") });
                                }
                            }
                            if (isDifferent)
                            {
                                // X2 pads to at least two hex digits, so 0x5 logs as 0x05 and
                                // 0x1A2B as 0x1A2B; a side with no CRC logs as an empty string.
                                string locCrc = crcCode != null && crcLocale.ContainsKey(crcCode) ? "0x"+crcLocale[crcCode].ToString("X2"):"";
                                string rCrc = crcCode != null && crcCentrale.ContainsKey(crcCode) ? "0x"+crcCentrale[crcCode].ToString("X2"):"";
                                log.logDebug(LogSource.CONNECTION, "Aggiungo la sezione {0}[{1}] alla lista da sincronizzare. CrcLocale={2}, CrcRemoto={3}",new string[] {ps.Name, crcCode,locCrc,rCrc });
                                diffItems.AddRange(ps.Items);
                            }
                        }
                    }
                    // Gets an empty array when every parameter section matched; onEnd still fires.
                    onEnd(diffItems.ToArray());
                });
        }




        /// <summary>
        /// A signal within AsyncPeriodMs serves one queued request, while a timeout polls the
        /// parked async reads instead. Polling therefore happens only after a full second with no
        /// signal, so a steady stream of requests delays it. lstAsyncData is touched only by this
        /// thread, so it takes no lock.
        /// </summary>
        protected void SyncThreadMain()
        {
            log.logInfo(LogSource.CONNECTION, "Avvio thread BelmeVioConnection");
            List<XSyncData> lstAsyncData = new List<XSyncData>();
            while (!endThread)
            {
                try
                {
                    bool mReady = dataMutex.WaitOne(AsyncPeriodMs);
                    //se c'e' segnale devo lavorare! altrimenti scaduto timeout devo controllare i dati in sync

                    if (!endThread & mReady)
                    {
                        XSyncData xdata = null;
                        lock (syncData)
                        {
                            if (syncData.Count > 0)
                            {
                                xdata = syncData[0];
                                syncData.RemoveAt(0);
                                // One signal may stand for several requests: the rest are served next.
                                if (syncData.Count > 0) dataMutex.Set();
                            }
                        }

                        if (xdata != null)
                        {
                            try
                            {
                                if (xdata.reqType == XSyncData.RequestType.READ)
                                {
                                    manageReadRequest(xdata);
                                    // A read that received async tokens is parked until every
                                    // token is answered or it expires; otherwise its result is
                                    // posted right away.
                                    if (xdata.hasAsyncTokens())
                                    {
                                        lstAsyncData.Add(xdata);
                                    }
                                    else
                                    {
                                        callOnReadEndResponse(xdata);
                                    }
                                }
                                else if(xdata.reqType == XSyncData.RequestType.WRITE)
                                {
                                    manageWriteRequest(xdata);
                                    // Reached only when every packet was ACKed, since
                                    // manageWriteRequest throws otherwise.
                                    callOnWriteEnd(xdata);
                                }       
                            }
                            catch (Exception ex)
                            {
                                // Error codes: -3 when the message marks a cancel, -1 for any
                                // other failure; the request is dropped either way and, if it was
                                // a read, is never parked.
                                int errType = -1;
                                if (ex.Message.Contains("cancelRequested")) errType = -3;
                                callOnError(xdata, errType, ex.Message);
                            }
                        }
                    }
                    else
                    {
                        //controllo se esistoni richieste asincrone (per i dati di programmazione)
                        if (!endThread && lstAsyncData.Count>0)
                        {
                            try
                            {
                                // One poll may answer tokens belonging to several parked requests.
                                manageAsyncReadRequest(lstAsyncData);
                                //controllare asincrone terminate / timeout
                                List<XSyncData> readyXData = new List<XSyncData>();
                                // Requests left with no tokens get their result posted here.
                                foreach (XSyncData lad in lstAsyncData)
                                {
                                    if(!lad.hasAsyncTokens())
                                    {
                                        callOnReadEndResponse(lad);
                                        readyXData.Add(lad);
                                    }
                                }
                                foreach (XSyncData lad in lstAsyncData)
                                {
                                    // hasAsyncExpired decides the timeout; an expired request gets
                                    // error -2.
                                    if (lad.hasAsyncExpired())
                                    {
                                        callOnError(lad, -2, "async timeout");
                                        readyXData.Add(lad);
                                    }
                                }
                                // Removal waits until here because removing from lstAsyncData
                                // inside its own foreach would throw InvalidOperationException.
                                readyXData.ForEach((x)=> lstAsyncData.Remove(x));
                            }
                            catch (Exception ex)
                            {
                                
                                // A failed poll leaves every parked request in place for the next
                                // timeout.
                                log.logError(LogSource.CONNECTION, "Errore su operazioni ASYNC: "+ex.Message);
                            }
                            
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any other exception is logged and the loop goes on, so one failed iteration
                    // does not stop the worker.
                    log.logError(LogSource.CONNECTION, "Errore su SyncThreadMain:"+ex.Message);
                }
            }
            log.logInfo(LogSource.CONNECTION, "Termino thread BelmeVioConnection");
        }

        /// <summary>
        /// The percentage is clamped to 0..100, and nothing is posted when no progress callback was
        /// given.
        /// </summary>
        private void callOnProgress(XSyncData xdata, int perc)
        {
            if (xdata.onProgress == null) return;
            if (perc < 0) perc = 0;
            if (perc > 100) perc = 100;

            ////execute on other thread
            SendOrPostCallback cb = (o) =>
            {
                ProgressStatus ps = (ProgressStatus)o;
                ps.xdata.onProgress(ps.perc);
            };

            // Post returns at once, so the worker keeps sending while the callback waits its turn
            // on the context thread.
            synchronizationContext.Post(cb, new ProgressStatus() { xdata = xdata, perc = perc });

        }

        /// <summary>
        /// The collected reply packets are turned into MapItems inside the callback, on the context
        /// thread rather than on the worker.
        /// </summary>
        private void callOnReadEndResponse(XSyncData xdata)
        {
            //execute on other thread
            SendOrPostCallback cb = (o) =>
            {
                XSyncData xData = (XSyncData)o;
                MapItem[] items = XSyncData.getMapItems(xData.getDataResponse(), xData.mapSections);
                xData.onReadEnd(items);
            };

            synchronizationContext.Post(cb, xdata);
        }
        /// <summary>
        /// errorType and errMessage are captured by the lambda; only xdata travels as the post
        /// state.
        /// </summary>
        private void callOnError(XSyncData xdata, int errorType, string errMessage)
        {
            //execute on other thread
            SendOrPostCallback cb = (o) =>
            {
                XSyncData xData = (XSyncData)o;
                xData.onError(errorType, errMessage);
            };

            synchronizationContext.Post(cb, xdata);
        }
        private void callOnWriteEnd(XSyncData xdata)
        {
            //execute on other thread
            SendOrPostCallback cb = (o) =>
            {
                XSyncData xData = (XSyncData)o;
                xData.onWriteEnd();
            };

            synchronizationContext.Post(cb, xdata);
        }
        

        /// <summary>
        /// Sends each request packet in order and waits for its reply before sending the next. A
        /// BChunk reply is kept as data, an ACK with one data byte registers an async token, and
        /// any receive status other than OK throws; an OK reply with any other command is neither
        /// kept nor treated as an error.
        /// </summary>
        private void manageReadRequest(XSyncData xdata)
        {
            PacchettoBelmeVio[] pks = xdata.dataRequest;

            List<PacchettoBelmeVio> respPack = new List<PacchettoBelmeVio>();

            bool isDemoMapWrited = false;
            if (pks != null && pks.Count() > 0)
            {
                int numPack = 0;
                int lastProgress = -1;
                foreach (var pck in pks)
                {
                    // Cancel is checked only between packets, so a packet already in flight
                    // completes; the tokens are dropped so that no later async reply can match
                    // this request.
                    if (xdata.cancelOp.cancelRequested)
                    {
                        xdata.removeAllAsyncToken();
                        throw new Exception("cancelRequested");
                    }
                    // Progress is measured before each send, so 3 packets report 0, 33 and 66 and
                    // never 100 here; lastProgress suppresses repeats, e.g. the first three
                    // packets of a 300-packet request all give 0.
                    int perc = (numPack++ * 100 / pks.Length);

                    if(lastProgress!= perc)
                    {
                        callOnProgress(xdata, perc);
                        lastProgress = perc;
                    }

                    this.logSendPack(pck);

                    // Checked for each packet, so a link lost midway throws NotConnected unless
                    // demo mode is on.
                    if (isConnected())
                    {
                        SendStatus stSend = this.pa4.InviaPacchettoBelmeVio(pck);
                        if (stSend == SendStatus.OK)
                        {
                            ReciveStatus rcStatus;
                            PacchettoA4 pkt = this.pa4.RiceviPacchettoBelmeVio(out rcStatus);
                            logRecvPack(pkt);
                            if (rcStatus == ReciveStatus.OK && pkt.Cmd == PacchettoA4.CmdCode.BChunk)
                            {
                                PacchettoBelmeVio mPKR = new PacchettoBelmeVio(pkt);
                                respPack.Add(mPKR);
                            }

                            //controllo se devo metterlo in attesa risposta asincrona
                            if (rcStatus == ReciveStatus.OK && pkt.Cmd == PacchettoA4.CmdCode.ACK && pkt.Data.Length == 1)
                            {
                                //token risposta asincrona
                                byte toReadToken = pkt.Data[0];
                                // The data comes later through manageAsyncReadRequest, matched by
                                // this token.
                                xdata.addAsyncToken(toReadToken);
                                log.logDebug(LogSource.CONNECTION, "ricevuto token di risposta asincrona. tickID: {0}",new string[] {toReadToken.ToString()});
                            }
                            // A reply in error fails the read, so no item goes missing unnoticed.
                            if (rcStatus != ReciveStatus.OK)
                                throw new Exception("READ ERROR: rs=" + rcStatus);
                        }
                        else
                        {
                            throw new Exception("SEND ERROR READ: ss=" + stSend);
                        }
                    }
                    else if(demoMode)
                    {
                        // Demo mode answers the whole request on the first packet by re-encoding
                        // the source items as write packets and returning them as replies; later
                        // packets of the same request add nothing.
                        if (!isDemoMapWrited)
                        {
                            isDemoMapWrited = true;
                            //qui gestire la modalita' demo!
                            MapItem[] mapItems = xdata.srcMapItems;
                            PacchettoBelmeVio[] demoPks = XSyncData.getPacchettoBelmeVio(mapItems, xdata.nCentrale, XSyncData.RequestType.WRITE);

                            int indPack = 0;
                            foreach (var ditm in demoPks)
                            {
                                if (xdata.cancelOp.cancelRequested)
                                {
                                    xdata.removeAllAsyncToken();
                                    throw new Exception("cancelRequested");
                                }
                                int demoPerc = (indPack++ * 100 / demoPks.Length);
                                callOnProgress(xdata, demoPerc);

                                //in demo simulo che un comando sia in esecuzione (flag bit nella mappa)
                                if (ditm.toDataByteString().StartsWith("01-16-64-24-08-00-01-60"))
                                {
                                    // Packets with this prefix get this fixed reply in place of
                                    // their echo.
                                    string fk = "64-16-01-24-08-00-01-60-00-01-02-F0-00-00-01-00-03-00-00-00-00-00-00-00-00-00-00-00-3C-00-78-00-06-00-02-03-00-00-00-00-49-03";
                                    ReciveStatus rcs;
                                    var pkd1 = PacchettoBelmeVio.FromByteArray(fk.Split('-').Select(b => Convert.ToByte(b, 16)).ToArray(), out rcs);
                                    respPack.Add(pkd1);
                                    this.logRecvPack(pkd1);
                                }
                                else
                                {
                                    //in demo mode rigiro le response -> cambio src e dst
                                    ditm.SwapSrcDst();
                                    respPack.Add(ditm);
                                    this.logRecvPack(ditm);
                                }

                                
                                //simulo ti attesa risposta dalla centrale
                                System.Threading.Thread.Sleep(10);
                            }
                        }
                    }
                    else
                    {
                        throw new Exception("NotConnected");
                    }
                }
            }

            // Stored even when empty; parked reads get their async replies added to the same
            // response set later.
            xdata.addDataResponse(respPack.ToArray());
        }

        /// <summary>
        /// Reads the unit's reply bitmap and, for each set bit i, reads slot i in two parts,
        /// acknowledges it by writing a one-bit bitmap to WriteMask, rebuilds the reply as a packet
        /// and gives it to the first parked request that holds its token. A reply whose token no
        /// parked request holds is still acknowledged, then dropped.
        /// </summary>
        private void manageAsyncReadRequest(List<XSyncData> xDataList)
        {
            //step1 check se ci sono dati in coda da sincronizzare
            BITMAP32 tickRead = new BITMAP32();
            PacchettoBelmeVio pkReadMask = new PacchettoBelmeVio(0, ReadMask, 4);
            this.logSendPack(pkReadMask);
            if (isConnected())
            {
                SendStatus stSend = this.pa4.InviaPacchettoBelmeVio(pkReadMask);
                if (stSend == SendStatus.OK)
                {
                    ReciveStatus rcStatus;
                    PacchettoA4 pkt = this.pa4.RiceviPacchettoBelmeVio(out rcStatus);
                    PacchettoBelmeVio pkr = new PacchettoBelmeVio(pkt);
                    logRecvPack(pkr);
                    // Only a 4-byte answer fills the bitmap; any other reply, or a failed send,
                    // leaves tickRead as constructed.
                    if (pkr.Data.Count() == 4)
                    {
                        tickRead.FromByteArray(pkr.Data, 0);
                    }
                }
            }
            else if(demoMode)
            {
                //prova simulazione
                byte[] mby = new byte[] { 0x00, 0x00, 0x00, 0x01 };
                tickRead.FromByteArray(mby, 0);
            }

            // ByteCount * 8 bits are scanned, one bit per slot.
            for (int i = 0; i < (tickRead.ByteCount * 8); i++)
            {
                if (tickRead.GetAt(i))
                {
                    //ho una sincronizzazione da effettuare
                    int asyncReadMemAddr = AsyncReadAddr + (i*40);
                    PacchettoBelmeVio pkSlot = new PacchettoBelmeVio(0, asyncReadMemAddr, MAX_DATA_LEN);
                    this.logSendPack(pkSlot);
                    if (isConnected())
                    {
                        SendStatus stSend = this.pa4.InviaPacchettoBelmeVio(pkSlot);
                        if (stSend == SendStatus.OK)
                        {
                            ReciveStatus rcStatus;
                            PacchettoA4 pkt = this.pa4.RiceviPacchettoBelmeVio(out rcStatus);
                            logRecvPack(pkt);
                            if (rcStatus == ReciveStatus.OK && pkt.Cmd == PacchettoA4.CmdCode.BChunk)
                            {
                                PacchettoBelmeVio mPKR = new PacchettoBelmeVio(pkt);
                                // A zero first byte means the slot holds nothing, so no extension
                                // read is made; the payload runs past the first 32 bytes, hence
                                // the second read.
                                if (mPKR.Data.Length >= MAX_DATA_LEN && mPKR.Data[0] > 0)
                                {
                                    //Extension per leggere il resto dei dati in sincrono
                                    PacchettoBelmeVio pkExt = new PacchettoBelmeVio(0, asyncReadMemAddr + MAX_DATA_LEN, MAX_DATA_LEN - 24);
                                    this.logSendPack(pkExt);
                                    SendStatus stSendExt = this.pa4.InviaPacchettoBelmeVio(pkExt);
                                    if (stSendExt == SendStatus.OK)
                                    {
                                        ReciveStatus rcStatus2;
                                        PacchettoA4 pkt2 = this.pa4.RiceviPacchettoBelmeVio(out rcStatus2);
                                        logRecvPack(pkt2);
                                        if (rcStatus2 == ReciveStatus.OK && pkt2.Cmd == PacchettoA4.CmdCode.BChunk)
                                        {
                                            PacchettoBelmeVio mPKR2 = new PacchettoBelmeVio(pkt2);
                                            if (mPKR2.Data.Length >= (MAX_DATA_LEN - 24))
                                            {
                                                // The first byte packs the token in bits 7..1 and a
                                                // ready flag in bit 0: 0x03 gives token 1 and ready,
                                                // while 0x02 gives token 1 not ready, which is
                                                // skipped without an acknowledgement.
                                                byte mTick = (byte)((mPKR.Data[0] & 0xFE) >> 1);
                                                bool readyFlag = ((mPKR.Data[0] & 0x01) > 0);

                                                if (mTick > 0 & readyFlag)
                                                {
                                                    log.logDebug(LogSource.CONNECTION, "ricevuta risposta asincrona con tickID= {0}",new string[] {mTick.ToString() });
                                                    //NOTA CHIAVE SRC/DST invertita volutamente
                                                    byte dst = mPKR.Data[2];
                                                    // Bytes 3..5 form a big-endian 24-bit address, e.g.
                                                    // 0x04, 0x10, 0x00 gives 0x041000.
                                                    int srcMemAddr = (mPKR.Data[3] << 16) + (mPKR.Data[4] << 8) + mPKR.Data[5];
                                                    int packLen = mPKR.Data[6];

                                                    //recupero il datacache effettivo
                                                    byte[] actualData = new byte[MAX_DATA_LEN];
                                                    // The payload is bytes 7..31 of the first read (25
                                                    // bytes) plus the first 7 bytes of the extension, 32
                                                    // in all; the Take below trims it to the length
                                                    // byte, so 10 keeps bytes 0..9 and any value over 32
                                                    // keeps all 32.
                                                    Array.Copy(mPKR.Data, 7, actualData, 0, 25);
                                                    Array.Copy(mPKR2.Data, 0, actualData, 25, 7);

                                                    //Trimmo la coda dei dati
                                                    actualData = actualData.Take(packLen).ToArray();

                                                    var pkRes = new PacchettoBelmeVio(dst, srcMemAddr, actualData);
                                                    pkRes.SwapSrcDst();

                                                    //Send processed
                                                    BITMAP32 sendTick = new BITMAP32();
                                                    // Only bit i is set, so the acknowledgement covers
                                                    // this one slot.
                                                    sendTick.SetZERO();
                                                    sendTick.SetAt(i, true);

                                                    //scrivo che ho letto la risposta
                                                    PacchettoBelmeVio pkAck = new PacchettoBelmeVio(0, WriteMask, sendTick.ToByteArray());
                                                    // Neither the send status nor the reply status of
                                                    // the acknowledgement is checked; its reply is only
                                                    // logged.
                                                    this.pa4.InviaPacchettoBelmeVio(pkAck);

                                                    ReciveStatus rcsend1;
                                                    PacchettoA4 pkAckReply = this.pa4.RiceviPacchettoBelmeVio(out rcsend1);
                                                    logRecvPack(pkAckReply);

                                                    //assegno la risposta alla sessione corretta
                                                    foreach (var xsd in xDataList)
                                                    {
                                                        // The first parked request holding the token takes
                                                        // the reply and loses the token, so each token
                                                        // answers one request only.
                                                        if (xsd.containsAsyncToken(mTick))
                                                        {
                                                            xsd.addDataResponse(pkRes);
                                                            xsd.removeAsyncToken(mTick);
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                //fine pkt sync
                            }
                        }
                    }
                    else if(demoMode)
                    {
                        // In demo mode every set bit yields the same fixed slot bytes, and the
                        // reply always goes to token 1.
                        string chunk = "00-16-00-24-08-04-10-00-03-02-03-04-05-06-07-01-01-01-00-02-02-02-00-03-03-03-00-04-04-04-00-05-05-05-00-06-06-06-00-07-56-2A";
                        string ext = "00-16-00-0C-08-04-10-20-07-07-00-08-08-08-00-00-1F-80";
                        byte[] chunkBytes = Array.ConvertAll(chunk.Split('-'), s => Convert.ToByte(s, 16));
                        byte[] extBytes = Array.ConvertAll(ext.Split('-'), s => Convert.ToByte(s, 16));

                        ReciveStatus rcs;
                        PacchettoBelmeVio pkt1 = PacchettoBelmeVio.FromByteArray(chunkBytes, out rcs);
                        PacchettoBelmeVio pkt2 = PacchettoBelmeVio.FromByteArray(extBytes, out rcs);


                        byte dst = pkt1.Data[2];
                        int srcMemAddr = (pkt1.Data[3] << 16) + (pkt1.Data[4] << 8) + pkt1.Data[5];

                        //recupero il datacache effettivo
                        byte[] actualData = new byte[MAX_DATA_LEN];
                        Array.Copy(pkt1.Data, 7, actualData, 0, 25);
                        Array.Copy(pkt2.Data, 0, actualData, 25, 7);

                        var pkRes = new PacchettoBelmeVio(dst, srcMemAddr, actualData);
                        pkRes.SwapSrcDst();
                        //assegno la risposta alla sessione corretta
                        foreach (var xsd in xDataList)
                        {
                            if (xsd.containsAsyncToken(1))
                            {
                                xsd.addDataResponse(pkRes);
                                xsd.removeAsyncToken(1);
                                break;
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Sends each packet in order and requires an ACK for each one, retrying a packet once
        /// after AsyncPeriodMs; a second failure throws with the last status and command, which the
        /// worker reports as error -1. Packets sent before a failure stay written, with nothing
        /// rolled back. Cancel and progress behave as in manageReadRequest.
        /// </summary>
        private void manageWriteRequest(XSyncData xdata)
        {
            PacchettoBelmeVio[] pks = xdata.dataRequest;

            List<PacchettoBelmeVio> respPack = new List<PacchettoBelmeVio>();

            if (pks != null && pks.Count() > 0)
            {
                int numPack = 0;
                int lastProgress = -1;
                foreach (var pck in pks)
                {

                    if (xdata.cancelOp.cancelRequested)
                    {
                        xdata.removeAllAsyncToken();
                        throw new Exception("cancelRequested");
                    }

                    int perc = (numPack++ * 100 / pks.Length);

                    if (lastProgress != perc)
                    {
                        callOnProgress(xdata, perc);
                        lastProgress = perc;
                    }


                    this.logSendPack(pck);
                    if (isConnected())
                    {
                        SendStatus stSend = this.pa4.InviaPacchettoBelmeVio(pck);
                        // A packet that could not be sent gets the same one retry as a packet with no ACK.
                        {
                            ReciveStatus rcStatus = ReciveStatus.NOT_SET;
                            // When the send fails no receive is attempted: rcStatus stays NOT_SET
                            // and a NULL packet for the destination is logged, so the retry branch
                            // below runs.
                            PacchettoA4 pkt = stSend == SendStatus.OK ? this.pa4.RiceviPacchettoBelmeVio(out rcStatus) : PacchettoA4.NULL(pck.Dst);
                            logRecvPack(pkt);
                            if (rcStatus == ReciveStatus.OK && pkt.Cmd == PacchettoA4.CmdCode.ACK)
                            {
                                pck.SwapSrcDst();
                                respPack.Add(pck);
                            }
                            else
                            {
                                bool retOk = false;
                                log.logDebug(LogSource.CONNECTION,"Riprovo invio pacchetto per errore timeout tra 1000ms");
                                // The worker, and with it every queued request, is blocked for the
                                // full second.
                                Thread.Sleep(AsyncPeriodMs);
                                //Retry
                                this.logSendPack(pck);
                                stSend = this.pa4.InviaPacchettoBelmeVio(pck);
                                if (stSend == SendStatus.OK)
                                {
                                    pkt = this.pa4.RiceviPacchettoBelmeVio(out rcStatus);
                                    logRecvPack(pkt);
                                    if (rcStatus == ReciveStatus.OK && pkt.Cmd == PacchettoA4.CmdCode.ACK)
                                    {
                                        pck.SwapSrcDst();
                                        respPack.Add(pck);
                                        retOk = true;
                                    }
                                }
                                else
                                {
                                    log.logError(LogSource.CONNECTION, "Errore su tentativo re-invio pacchetto: "+stSend);
                                }
                                if (!retOk)
                                {
                                    throw new Exception("TIMEOUT/NACK WRITE: rs=" + rcStatus + "cmdCode=" + pkt.Cmd);
                                }
                            }
                        }
                    }
                    else if(demoMode)
                    {
                        // Demo writes always succeed, at one second per packet.
                        Thread.Sleep(AsyncPeriodMs);
                        pck.SwapSrcDst();
                        respPack.Add(pck);
                    }
                    else
                    {
                        throw new Exception("NotConnected");
                    }
                }
            }
        }
        /// <summary>
        /// Attende ack di un comando appena inviato alla centrale
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="onEnd"></param>
        public void WaitAckCommand(BelmevioMap xMap, XMapUtils.ComandType cmd, CancelSyncOperation cancOp, OnSyncError onErr, OnReadEnd onEnd)
        {
            // Polls the command's status item every 2 s until its bit reads 0. The one-shot timer
            // is restarted only from the read callback, so reads never overlap, and the first read
            // starts 2 s after this call. The poll ends with onEnd on bit 0, error -3 on cancel,
            // -1 when the item is missing, or the read's own error, and every ending disposes the
            // timer.
            int nCentrale = xMap.CurrentID;
            BelmeVioConnection connLayer = BelmeVioConnection.GetInstance();
            LogManager logM = LogManager.GetInstance();

            MapItem ackItem = XMapUtils.GetAckComandItem(xMap, cmd);
            List<MapItem> fakeList = new List<MapItem>();
            fakeList.Add(ackItem);
            System.Timers.Timer tmrRead = new System.Timers.Timer();
            tmrRead.Interval = 2000;
            tmrRead.AutoReset = false;

            tmrRead.Elapsed += (sender, e) =>
            {
                // Runs on a thread-pool thread from the timer; RequestRead's callbacks arrive on
                // the connection's captured context, except a not-connected error, which runs on
                // this timer thread.
                connLayer.RequestRead(fakeList.ToArray(), (byte)nCentrale, xMap,
                (errType, errMessage) => { //errore lettura centrale
                    logM.logError(LogSource.CONNECTION, "Errore lettura dati centrale {0} ", new string[] {xMap.CurrentID.ToString(), errMessage });
                    tmrRead.Dispose();

                    onErr(errType, errMessage);
                },
                (result) =>
                {
                    // The item id is built from the command's numeric value padded to four digits,
                    // e.g. value 12 gives modbus0012.
                    string itmcode = "modbus" + ((int)cmd).ToString().PadLeft(4, '0');
                    var itm = result.Where(x => x.LogicId == itmcode).FirstOrDefault();
                    if (itm != null)
                    {
                        logM.logDebug(LogSource.CONNECTION, "Esito lettura stato comando {0}:{1} ", new string[] {cmd.ToString(), itm.CurrentBitValue.ToString()});
                    }
                    //se e' stato richiesto l'annullamento dell'operazione di rilettura
                    if (cancOp.cancelRequested)
                    {
                        // Cancel is seen only when a read completes, so it can take one more 2 s
                        // wait plus a read before onErr fires.
                        tmrRead.Dispose();
                        onErr(-3, "SYNC_ERR_-3");
                    }
                    else if (itm != null && !itm.CurrentBitValue) //attende bit a 0
                    {
                        tmrRead.Dispose();
                        onEnd(result);
                    }
                    else if (itm != null && itm.CurrentBitValue) //attende bit a 0
                    {
                        // Restarting the one-shot timer schedules the next read in 2 s.
                        tmrRead.Start();
                    }
                    else // the reply lacks the command's status item
                    {
                        tmrRead.Dispose();
                        onErr(-1, "SYNC_ERR_-1");
                    }
                });
            };
            tmrRead.Start();
        }
        public bool doConnect()
        {
			// Plain connect that reuses a link already open.
			return doConnect(false);
		}

        /// <summary>
        /// Demo mode does not count as connected, which is why the handlers test demoMode in a
        /// separate branch.
        /// </summary>
        public bool isConnected()
        {
            if (pa4 != null && pa4.isConnected()) return true;
            return false;
        }
        /// <summary>
        /// Demo mode returns true without touching any port. With reconnect false an open link is
        /// reused; otherwise the port is searched by both PnP ids, any open link is closed with a
        /// 500 ms pause, and a new 115200 8N1 link with 12 s timeouts is wrapped in a fresh
        /// ProtocolloA4. Exceptions are logged, not thrown, and the return value then comes from
        /// isConnected().
        /// </summary>
        public bool doConnect(bool reconnect)
        {
            if(demoMode)
            {
                return true;
            }
            try
            {
                if (!reconnect && isConnected()) return true;

                string comport = SerialConnection.findVirtualComPort(log, new string[] { pnpId, pnpId2 });

                log.logInfo(LogSource.CONNECTION, "doConnect: Trovata comport "+comport);

                if (usb != null && usb.IsConnected)
                {
                    log.logInfo(LogSource.CONNECTION, "doConnect: chiudo precedente connessione");
                    usb.Disconnect();
                    // wait da problemi su collegamento seriale
                    Thread.Sleep(500);
                }


                // When no port is found no new link is made, and the method reports whatever
                // isConnected returns for the existing pa4.
                if (comport != "")
                {
                    log.logInfo(LogSource.CONNECTION, "doConnect: create SerialConnection(comport, 115200)");
                    usb = new SerialConnection(comport, 115200, 8, Parity.None, StopBits.One, Handshake.None, true);

                    usb.ReciveTimeout = 12000;
                    usb.SendTimeout = 12000;
                    log.logInfo(LogSource.CONNECTION, "doConnect: open connection");
                    usb.Connect();
                    log.logInfo(LogSource.CONNECTION, "doConnect: connected "+usb.IsConnected);

                    pa4 = new ProtocolloA4(usb);
                    log.logInfo(LogSource.CONNECTION, "doConnect: create layer pa4 " + pa4.isConnected());
                }

            }
            catch (Exception ex)
            {
                log.logError(LogSource.CONNECTION, "Errore connessione: ", new string[] { ex.Message});
                
            }

            return isConnected();
        }
        /// <summary>
        /// usb and pa4 are nulled even when Disconnect throws, so a later doConnect starts from
        /// scratch; the exception still reaches the caller.
        /// </summary>
        public void doDisconnect()
        {
            try
            {
                if (isConnected())
                {
                    log.logInfo(LogSource.CONNECTION, "doDisconnect: Disconnessione usb");
                    usb.Disconnect();
                    pa4.EndConnection();
                }
            }
            finally
            {
                pa4 = null;
                usb = null;
            }
        }


        /// <summary>
        /// The bytes are formatted only in debug mode, keeping that cost off normal runs.
        /// </summary>
        private void logSendPack(PacchettoA4 p)
        {
            if (log.IsDebugMode())
            {
                log.logDebug(LogSource.CONNECTION,">>", new string[]{ p.toDataByteString() });
            }
        }

        private void logRecvPack(PacchettoA4 p)
        {
            if (log.IsDebugMode())
            {
                log.logDebug(LogSource.CONNECTION, "<<", new string[] { p.toDataByteString() });
            }
        }
    }
}
