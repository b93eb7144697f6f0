/*
 * Describes one read or write exchange with a numbered unit. The constructor at once turns the map
 * items into request packets through getPacchettoBelmeVio, merging contiguous bitmap bytes into
 * packets no longer than MAX_DATA_LEN. The object also carries the callbacks, a cancel flag, and a
 * table of async tokens with the time each was added, so that expired requests can be detected.
 * Only the read constructor sets mapSections and the response list, and getMapItems later turns
 * the collected response packets back into map items through those sections.
 */
using CoreLib.Class;
using CoreLib.EEProm;
using CoreLib.IniMap;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CoreLib.Connections
{
    class XSyncData
    {

        public enum RequestType
        {
            READ=0,
            WRITE=1
        }
        /// <summary>
        /// The unit number goes into every packet and selects which bitmap of each item's
        /// MultiBitmap is sent.
        /// </summary>
        public byte nCentrale { get; private set; }
        public MapSection[] mapSections { get; set; }

        public RequestType reqType { get; private set; }
        public MapItem[] srcMapItems { get; private set; } //items da sincronizzare
        public PacchettoBelmeVio[] dataRequest { get; private set; }
        /// <summary>
        /// Only the read constructor creates this list; on a write request it stays null, so the
        /// addDataResponse overloads must not be used.
        /// </summary>
        public List<PacchettoBelmeVio> dataResponse { get; private set; }

        public OnSyncError onError { get; private set; }
        public OnReadEnd onReadEnd { get; private set; }
        public OnWriteEnd onWriteEnd { get; private set; }
        public OnSyncProgress onProgress { get; private set; }

        public Class.CancelSyncOperation cancelOp { get; private set; }

        /// <summary>
        /// Maps each token byte to the time it was added. Dictionary.Add throws if the same token
        /// is added twice before it is removed.
        /// </summary>
        private Dictionary<Byte, DateTime> asyncTokens = new Dictionary<Byte, DateTime>();

        public XSyncData(MapItem[] mapItems, Byte nCentrale, MapSection[] mapSections, OnSyncError onErr, OnReadEnd onEnd, OnSyncProgress onProgress=null)
        {
            this.srcMapItems = mapItems;
            this.dataRequest = getPacchettoBelmeVio(mapItems, nCentrale, RequestType.READ);
            this.dataResponse = new List<PacchettoBelmeVio>();
            this.reqType = RequestType.READ;
            this.nCentrale = nCentrale;
            this.mapSections = mapSections;
            this.onError = onErr;
            this.onReadEnd = onEnd;
            this.onProgress = onProgress;
            this.cancelOp = new Class.CancelSyncOperation();
        }

        public XSyncData(MapItem[] mapItems, Byte nCentrale, OnSyncError onErr, OnWriteEnd onEnd, OnSyncProgress onProgress=null)
        {
            this.srcMapItems = mapItems;
            this.dataRequest = getPacchettoBelmeVio(mapItems, nCentrale, RequestType.WRITE);
            this.reqType = RequestType.WRITE;
            this.nCentrale = nCentrale;
            this.onError = onErr;
            this.onWriteEnd = onEnd;
            this.onProgress = onProgress;
            this.cancelOp = new Class.CancelSyncOperation();
        }


        #region Gestione token asincroni pachetto belmevio

        public void addAsyncToken(Byte nToken)
        {
            this.asyncTokens.Add(nToken, DateTime.Now);
        }

        public Boolean removeAsyncToken(Byte nToken)
        {
            return this.asyncTokens.Remove(nToken);
        }

        public void removeAllAsyncToken()
        {
            this.asyncTokens.Clear();
        }

        public bool hasAsyncTokens()
        {
            return this.asyncTokens.Count > 0;
        }

        /// <summary>
        /// True when any token is older than BelmeVioConnection.AsyncTicketTimeout milliseconds,
        /// measured against the clock at the moment of the call.
        /// </summary>
        public Boolean hasAsyncExpired()
        {
            DateTime dtNow = DateTime.Now;
            var expETokens = from d in this.asyncTokens.Values where dtNow.Subtract(d).TotalMilliseconds > BelmeVioConnection.AsyncTicketTimeout select d; //timeout di 30 sec
            return expETokens.Count() > 0;

        }

        public Boolean containsAsyncToken(Byte nToken)
        {
            return this.asyncTokens.ContainsKey(nToken);
        }

        #endregion

        public void addDataResponse(PacchettoBelmeVio[] pa4data)
        {
            this.dataResponse.AddRange(pa4data);
        }

        public void addDataResponse(PacchettoBelmeVio pa4data)
        {
            this.dataResponse.Add(pa4data);
        }

        /// <summary>
        /// Returns a copy, so later additions do not change an array already handed out.
        /// </summary>
        public PacchettoBelmeVio[] getDataResponse()
        {
            return this.dataResponse.ToArray();
        }

        /// <summary>
        /// Prepara pacchetti per inviare la richiesta di lettura/scrittura
        /// </summary>
        /// <param name="mapItem">mapItem aggiornati con il bitmap a cui fanno riferimento</param>
        /// <param name="nCentrale"></param>
        /// <param name="rt">tipo di richiesta (lettura/scrittura)</param>
        /// <returns></returns>
        public static PacchettoBelmeVio[] getPacchettoBelmeVio(MapItem[] mapItem, Byte nCentrale, RequestType rt)
        {

            List<PacchettoBelmeVio> reqPacs = new List<PacchettoBelmeVio>();

            if (mapItem != null && mapItem.Length != 0)
            {
                int packAddr = (int)mapItem[0].Bitmap.Address;
                string prevSection = mapItem[0].SectionID;

                List<byte> lstPoll = new List<byte>();
                Dictionary<BITMAP_N, bool> htBitmap = new Dictionary<BITMAP_N, bool>();
                foreach (MapItem item in mapItem)
                {
                    if (!htBitmap.ContainsKey(item.Bitmap))
                    {
                        htBitmap.Add(item.Bitmap, true);

                        byte[] bitmapBytes = item.MultiBitmap.GetBitMapAt(nCentrale).ToByteArray();
                        // A bitmap longer than one packet is sent alone in consecutive chunks and
                        // does not touch the collector. With a limit of 100, 250 bytes at address
                        // 40 become packets at 40, 140 and 240, holding 100, 100 and 50 bytes.
                        if (bitmapBytes.Length > BelmeVioConnection.MAX_DATA_LEN)
                        {
                            var chunkedList = bitmapBytes.Select((s, i) => new { Value = s, Index = i })
                                .GroupBy(x => x.Index / BelmeVioConnection.MAX_DATA_LEN)
                                .Select(grp => grp.Select(x => x.Value).ToArray())
                                 .ToArray();
                            int tmpAddr = (int)item.Bitmap.Address;
                            foreach (var tmpByte in chunkedList)
                            {
                                PacchettoBelmeVio tmpPack = null;
                                if (rt == RequestType.READ)
                                {
                                    tmpPack = new PacchettoBelmeVio(nCentrale, tmpAddr, (Byte)tmpByte.Length);
                                }else if (rt == RequestType.WRITE)
                                {
                                    tmpPack = new PacchettoBelmeVio(nCentrale, tmpAddr, tmpByte);
                                }

                                reqPacs.Add(tmpPack);

                                tmpAddr += tmpByte.Length;
                            }
                        }
                        else if (packAddr + lstPoll.Count == item.Bitmap.Address &&
                        lstPoll.Count + bitmapBytes.Length <= BelmeVioConnection.MAX_DATA_LEN &&
                        item.SectionID == prevSection)
                        {
                            lstPoll.AddRange(bitmapBytes);
                        }
                        else
                        {
                            PacchettoBelmeVio tmpPack = null;
                            if (rt == RequestType.READ)
                            {
                                tmpPack = new PacchettoBelmeVio(nCentrale, packAddr, (Byte)lstPoll.Count);
                            }
                            else if (rt == RequestType.WRITE)
                            {
                                tmpPack = new PacchettoBelmeVio(nCentrale, packAddr, lstPoll.ToArray());
                            }


                            // A request type other than READ or WRITE leaves tmpPack null, so the
                            // item's bytes are never added to any packet. An empty collector, as
                            // after a chunked first item, sends nothing.
                            if (tmpPack != null)
                            {
                                if (lstPoll.Count > 0) reqPacs.Add(tmpPack);

                                //Reset address composto in base ai byte da recuperare per evitare di splittare
                                //i pacchetti in svariati pacchetti per sicurezza
                                if (packAddr + lstPoll.Count == item.Bitmap.Address)
                                    packAddr += lstPoll.Count;
                                else
                                    packAddr = (int)item.Bitmap.Address;

                                lstPoll.Clear();
                                lstPoll.AddRange(bitmapBytes);
                            }


                        }
                    }
                    // The section is compared with the previous item, not with the previous
                    // bitmap, so a repeated bitmap still updates it.
                    prevSection = item.SectionID;
                }

                // The last open collector is flushed here, because the loop only flushes when a
                // later item fails to join.
                if (lstPoll.Count > 0)
                {
                    PacchettoBelmeVio tmpPack = null;
                    if (rt == RequestType.READ)
                    {
                        tmpPack = new PacchettoBelmeVio(nCentrale, packAddr, (Byte)lstPoll.Count);
                    }
                    else if (rt == RequestType.WRITE)
                    {
                        tmpPack = new PacchettoBelmeVio(nCentrale, packAddr, lstPoll.ToArray());
                    }


                    //Reset address
                    if (tmpPack != null)
                    {
                        packAddr += lstPoll.Count;
                        reqPacs.Add(tmpPack);
                        lstPoll.Clear();
                    }

                }
            }
            // Written only when the logger's own debug mode is on, since it goes through logDebug.
            LogManager.GetInstance().logDebug(LogSource.CONNECTION, "Ottenuti {0} pacchetti dai {1} items", new string[] { 
                                            reqPacs.Count().ToString(),
                                            mapItem == null ? "0" : mapItem.Length.ToString()});

            return reqPacs.ToArray();
        }


        /// <summary>
        /// Costruisce i valori map item a partire dai dati restituiti dalla centrale
        /// </summary>
        /// <param name="pArray">byte array necessari a costruire la risposta</param>
        /// <param name="mapSections">info sulle section eventualmente presenti negli item</param>
        /// <returns></returns>
        public static MapItem[] getMapItems(PacchettoBelmeVio[] pArray, MapSection[] mapSections)
        {
            LogManager log = LogManager.GetInstance();
            List<MapItem> lstGlobalMapItem = new List<MapItem>();
            foreach (PacchettoBelmeVio p in pArray)
            {
                Int32 pacInd = p.StartAddress;
                byte[] pData = p.Data;
                int src = p.Src;
                foreach (MapSection ms in mapSections)
                {
                    if (pacInd >= ms.Address && pacInd < ms.Address + ms.Len)
                    {
                        List<MapItem> lstMapItem = ms.setItemsFromByteArray(pacInd, src, pData);

                        foreach (MapItem mItm in lstMapItem)
                        {
                            lstGlobalMapItem.Add(mItm);
                        }
                    }

                }
            }

            MapItem[] retMapItem = lstGlobalMapItem.Distinct().ToArray();
            
            // The dump needs both the config DebugMode flag and the logger's debug mode, because
            // logDebug drops DEBUG entries otherwise.
            if (ConfigManager.GetInstance().DebugMode())
            {
                log.logDebug(LogSource.CONNECTION, "Inizio DUMP Items letti----------------");
                foreach (MapItem m in retMapItem)
                {
                    log.logDebug(LogSource.CONNECTION, "item[addr]=val --> {0}[{1}] = {2}", new string[]{
                        m.LogicId,
                        m.BitmapAddress,
                        m.GetItemIntValue().ToString()
                    });
                }
                log.logDebug(LogSource.CONNECTION, "Fine DUMP Items letti----------------");
            }

            return retMapItem;
        }
    }
}
