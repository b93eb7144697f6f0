/*
 * Static helpers that read and write configuration values held in a BelmevioMap, each one finding
 * a named MapSection and then an item by its parameter ID. Two lookup shapes recur:
 * GetItemsByItemsParamID yields a list whose first item is taken, while GetItemsByRepeatedParamID
 * yields a dictionary keyed by entry number (point, zone, timer, sector, rule) whose values map
 * parameter IDs to items. Zone checks combine these lookups with the loop-to-zone ranges from
 * GetStartZoneByLoop and GetEndZoneByLoop, and EnableZoneByActivePoints chains point and zone
 * queries to enable disabled zones that active points refer to. The command helpers write a
 * command code and argument bytes into the COMMAND section and find the matching acknowledgement
 * item in MODBUS. The class keeps no state of its own, so every read and write goes straight to
 * the map passed in.
 */
using CoreLib.EEProm;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CoreLib.IniMap
{
    /// <summary>
    /// Every member is static and works only through the map argument, so calls can be made in any
    /// order and repeated calls see the map's current contents.
    /// </summary>
    public class XMapUtils
    {
        #region numero loop
        /// <summary>
        /// Restituisce il numero di loop programmati
        /// </summary>
        /// <param name="xMap">map corrente</param>
        /// <param name="nCentrale">centrale corrente</param>
        public static int GetNumeroLoop(BelmevioMap xMap, int nCentrale)
        {
            // A null section or a missing CenParam0016 item fails here: the member call on null
            // throws NullReferenceException and First throws InvalidOperationException on an empty
            // list.
            MapSection section = xMap.GetSectionByName("CENTRAL PARAMETERS");
            MapItem numLoopItem = section.GetItemsByItemsParamID("CenParam0016").First();
            // The item holds one bitmap per central in MultiBitmap, and nCentrale picks which
            // central's loop count is read.
            return numLoopItem.MultiBitmap.GetBitMapAt(nCentrale).IntValue;
        }

        public static int GetNumeroLoop(BelmevioMap xMap)
        {
            // Uses the map's CurrentID as the central index, so the result follows whichever
            // central the map is currently set to.
            int nCentrale = xMap.CurrentID;
            return GetNumeroLoop(xMap , nCentrale);
        }

        public static void SetNumeroLoop(BelmevioMap xMap, int nCentrale, int nLoop)
        {
            MapSection section = xMap.GetSectionByName("CENTRAL PARAMETERS");
            MapItem numLoopItem = section.GetItemsByItemsParamID("CenParam0016").First();
            numLoopItem.MultiBitmap.GetBitMapAt(nCentrale).IntValue = nLoop;
        }

        public static void SetNumeroLoop(BelmevioMap xMap, int nLoop)
        {
            MapSection section = xMap.GetSectionByName("CENTRAL PARAMETERS");
            MapItem numLoopItem = section.GetItemsByItemsParamID("CenParam0016").First();
            // Unlike the three-argument overload, this writes through BitmapIntValue instead of
            // indexing MultiBitmap, so it does not choose a central explicitly.
            numLoopItem.BitmapIntValue = nLoop;
        }
        #endregion

        #region centrale in rete

        /// <summary>
        /// setta il flag che indica che le centrali sono in rete
        /// </summary>
        public static void SetCentralInNetwork(BelmevioMap xMap, bool enabled)
        {
            // The flag item stores an integer, so the bool becomes 1 or 0 before it is written.
            int value = enabled ? 1 : 0;
            MapItem centInNetwork = GetCentralFlagByParamID(xMap, "Cent_Flags0016");
            centInNetwork.SetItemIntValue(value);
        }

        /// <summary>
        /// restituisce un booleano che indica se la centrale è in rete
        /// </summary>
        /// <param name="xMap">xmap corrente</param>
        public static bool GetCentralInNetwork(BelmevioMap xMap)
        {
            MapItem centInNetwork = GetCentralFlagByParamID(xMap, "Cent_Flags0016");
            // Any positive stored value counts as in network, not only 1.
            return centInNetwork.GetItemIntValue() > 0 ;
        }
        #endregion
       
        #region comunicazioni web/telefono
        public static void SetEwebComm(BelmevioMap xMap, bool enabled)
        {
            // The same enabled state is written to two places, the communicator bit and a central
            // flag bit; GetEwebComm reads back only the communicator bit.
            xMap.GetSectionByName("COMMUNICATOR1").GetItemsByItemsParamID("Communicator0001").First().CurrentBitValue = enabled;
            xMap.GetSectionByName("CENTRAL PARAMETERS FLG").GetItemsByItemsParamID("Cent_Flags0019").First().CurrentBitValue = enabled;
        }
        public static bool GetEwebComm(BelmevioMap xMap , int nCentrale = -1)
        {
            MapSection section = xMap.GetSectionByName("COMMUNICATOR1");
            // -1 is the default and means read the item's current bit; any other value reads the
            // bit stored for that central.
            if (nCentrale == -1)
                return section.GetItemsByItemsParamID("Communicator0001").First().CurrentBitValue;
            return section.GetItemsByItemsParamID("Communicator0001").First().GetCurrentBitValueAtCentrale(nCentrale);
        }
        public static void SetXGSMComm(BelmevioMap xMap, bool enabled)
        {
            // Like SetEwebComm, this keeps the communicator bit Communicator0002 and the central
            // flag Cent_Flags0017 in step.
            xMap.GetSectionByName("COMMUNICATOR1").GetItemsByItemsParamID("Communicator0002").First().CurrentBitValue = enabled;
            xMap.GetSectionByName("CENTRAL PARAMETERS FLG").GetItemsByItemsParamID("Cent_Flags0017").First().CurrentBitValue = enabled;
        }

        /// <summary>
        /// Reads the same Communicator0002 bit that SetXGSMComm writes, with the same -1 rule for
        /// choosing the current bit or a given central.
        /// </summary>
        public static bool GetXGSM485Comm(BelmevioMap xMap, int nCentrale = -1)
        {
            MapSection section = xMap.GetSectionByName("COMMUNICATOR1");
            if (nCentrale == -1)
                return section.GetItemsByItemsParamID("Communicator0002").First().CurrentBitValue;
            return section.GetItemsByItemsParamID("Communicator0002").First().GetCurrentBitValueAtCentrale(nCentrale);
        }

        #endregion

        #region zone e punti
        public static Dictionary<int, Dictionary<string, MapItem>> GetActivePointsByID(BelmevioMap xMap, int nLoop)
        {
            // The section name ends with the loop number, e.g. nLoop 1 gives "POINTS-L1".
            MapSection section = xMap.GetSectionByName("POINTS-L" + nLoop );
            // Keeps only entries whose PPar0127 bit is set; keys stay the point numbers. An entry
            // without PPar0127 makes the indexer throw KeyNotFoundException.
            Dictionary<int, Dictionary<string, MapItem>> activePoints = section.GetItemsByRepeatedParamID().Where(e => e.Value["PPar0127"].CurrentBitValue).ToDictionary(e => e.Key, e => e.Value);
            return activePoints;
        }
        public static Dictionary<int, Dictionary<string, MapItem>> GetActivePointsNoZoneByID(BelmevioMap xMap, int nLoop)
        {
            MapSection section = xMap.GetSectionByName("POINTS-L" + nLoop);
            // On top of the active filter, keeps only points whose PPar0248 value, the zone number
            // GetPointsByZone compares against, is 0.
            Dictionary<int, Dictionary<string, MapItem>> activePoints = section.GetItemsByRepeatedParamID().Where(e => e.Value["PPar0127"].CurrentBitValue).Where(e=>e.Value["PPar0248"].GetItemIntValue() == 0).ToDictionary(e => e.Key, e => e.Value);
            return activePoints;
        }
        public static int GetNumPointsByZone(BelmevioMap xMap, int nz, int nLoop)
        {
            Dictionary<int, Dictionary<string, MapItem>> pointsInZone = GetPointsByZone(xMap, nz, nLoop);
            // Counts active points on the loop that belong to zone nz.
            return pointsInZone.Keys.Count();
        }
        public static Dictionary<int, Dictionary<string, MapItem>> GetPointsByZone(BelmevioMap xMap, int nz, int nLoop)
        {
            var activePoints = GetActivePointsByID(xMap, nLoop);
            // Keeps active points whose PPar0248 equals nz, e.g. nz 5 keeps only points whose zone
            // value is 5.
            Dictionary<int, Dictionary<string, MapItem>> pointsInZone = activePoints.Where(e => e.Value["PPar0248"].GetItemIntValue() == nz).ToDictionary(e => e.Key, e => e.Value);
            return pointsInZone;
        }
        /// <summary>
        ///  restituisce un dizionario di zone attive per la presente centrale
        /// </summary>
        public static Dictionary<int, Dictionary<string, MapItem>> GetActiveZone(BelmevioMap xMap)
        {
            MapSection section = xMap.GetSectionByName("ZONE");
            // Filters on the ZonePar0118 bit over the whole ZONE section, with no loop range
            // applied, unlike IsActiveZone and SetActiveZone.
            Dictionary<int, Dictionary<string, MapItem>> activeZone = section.GetItemsByRepeatedParamID().Where(e => e.Value["ZonePar0118"].CurrentBitValue).ToDictionary(e => e.Key, e => e.Value);
            return activeZone;
        }
        /// <summary>
        /// restituisce un booleano che indica se una zona è attiva o no 
        /// </summary>
        public static bool IsActiveZone(BelmevioMap xMap, int nZona, int nLoop)
        {
            // Loop 2 covers zones 50 to 100 and any other loop 1 to 49, e.g. nZona 60 on nLoop 1
            // returns false without touching the map.
            int startZone = GetStartZoneByLoop(nLoop);
            int endZone = GetEndZoneByLoop(nLoop);
            if (nZona < startZone || nZona > endZone)
                return false;
            MapSection section = xMap.GetSectionByName("ZONE");
            // The null-conditional operators only cover a null section or entry; a zone number
            // with no dictionary key throws KeyNotFoundException, and a null item makes the next
            // line throw.
            MapItem bit = section?.GetItemsByRepeatedParamID()[nZona]?["ZonePar0118"];
            return bit.CurrentBitValue;
        }
        /// <summary>
        /// setta la zone nZona come attiva o inattiva sul loop nLoop e settando value=true o value=false
        /// </summary>
        public static bool SetActiveZone(BelmevioMap xMap, int nZona, int nLoop, bool value)
        {
            // The same loop range test as IsActiveZone: an out-of-range zone returns false and
            // nothing is written.
            int startZone = GetStartZoneByLoop(nLoop);
            int endZone = GetEndZoneByLoop(nLoop);
            if (nZona < startZone || nZona > endZone)
                return false;
            MapSection section = xMap.GetSectionByName("ZONE");
            MapItem bitItem = section?.GetItemsByRepeatedParamID()[nZona]?["ZonePar0118"];
            bitItem.CurrentBitValue = value;
            // True means only that the zone passed the range test and the bit was written.
            return true;
        }
        /// <summary>
        /// restituice un array di zone non attive ma che hanno punti attivi sul loop
        /// </summary>
        public static int[] GetInaActiveZoneWithActivePoints(BelmevioMap xMap , int nLoop)
        {
            MapSection section = xMap.GetSectionByName("ZONE");
            // Zone numbers whose ZonePar0118 bit is clear; this covers every zone in the section,
            // so the loop is not used to narrow them.
            var inactive = section.GetItemsByRepeatedParamID().Where(e => !e.Value["ZonePar0118"].CurrentBitValue).Select(e => e.Key).ToArray();
            List<int> zonesWithActivePoints = new List<int>();
            var activePoints = GetActivePointsByID(xMap, nLoop);
            // Each active point's zone is added once, in order of first appearance, and only when
            // that zone is inactive. Example: points in zones 3, 3 and 7 with zone 3 inactive and
            // zone 7 active give [3].
            foreach(var point in activePoints.Values)
            {
                var pointZone = point["PPar0248"].GetItemIntValue();
                if(inactive.Contains(pointZone) && zonesWithActivePoints.Contains(pointZone) == false)
                {
                    zonesWithActivePoints.Add(pointZone);
                }
            }
            int[] result = zonesWithActivePoints.ToArray();
            return result;
        }
        /// <summary>
        /// Abilita le zone che hanno punti programmati, se non sono abilitate
        /// </summary>
        public static void EnableZoneByActivePoints(BelmevioMap xMap)
        {
            // Only loops 1 and 2 are scanned.
            var inActiveZone1 = GetInaActiveZoneWithActivePoints(xMap, 1);
            var inActiveZone2 = GetInaActiveZoneWithActivePoints(xMap, 2);
            foreach(int nZone in inActiveZone1)
            {
                // SetActiveZone range-checks against the loop and its result is ignored, so a zone
                // outside the loop's range stays disabled, e.g. a loop 1 point in zone 60.
                SetActiveZone(xMap, nZone, 1,true);
            }
            foreach (int nZone in inActiveZone2)
            {
                SetActiveZone(xMap, nZone, 2, true);
            }
        }


        public static MapItem GetPointParamByParamID(BelmevioMap xmap, int nLoop, int nPoint, string paramID) 
        {
            string sectionName = "POINTS-L" + nLoop;
            MapSection section = xmap?.GetSectionByName(sectionName);
            // Returns null when xmap or the section is null; a missing point number or parameter
            // ID throws KeyNotFoundException from the indexer.
            MapItem item = section?.GetItemsByRepeatedParamID()[nPoint]?[paramID];
            return item;
        }

        public static MapItem GetPointString(BelmevioMap xmap, int nLoop, int nPoint)
        {
            // The name has a space before the L, e.g. loop 2 gives "STRINGS_POINTS L2".
            var secName = "STRINGS_POINTS L" + nLoop;
            // Loop 1 reads PointString0000 and any other loop reads PointString0001.
            var paramID = nLoop == 1 ? "PointString0000" : "PointString0001";
            var section = xmap?.GetSectionByName(secName);
            var result =  section?.GetItemsByRepeatedParamID()[nPoint]?[paramID];
            return result;
        }
        public static string GetPointStringAsString(BelmevioMap xmap, int nLoop, int nPoint)
        {
            var secName = "STRINGS_POINTS L" + nLoop;
            var paramID = nLoop == 1 ? "PointString0000" : "PointString0001";
            var section = xmap?.GetSectionByName(secName);
            var item = section?.GetItemsByRepeatedParamID()[nPoint]?[paramID];
            // The item's bitmap bytes are turned into text by BITMAP8; unlike the zone and central
            // names, the result is not trimmed.
            var bits = item.Bitmap.ToByteArray();
            return BITMAP8.GetAsciiString(bits, false);
        }

        public static void CopyPointParams(BelmevioMap xmap, int nLoop, int nPointSource, int nPointDst)
        {
            // Source items are read once; each destination item is then found again by the same
            // key, so the destination point must have every parameter the source has or the lookup
            // throws.
            Dictionary<string , MapItem> items = xmap?.GetSectionByName("POINTS-L" + nLoop)?.GetItemsByRepeatedParamID()[nPointSource];
            foreach(string key in items.Keys)
            {
                // Values are copied as integers through GetItemIntValue and SetItemIntValue, one
                // parameter at a time.
                GetPointParamByParamID(xmap, nLoop, nPointDst, key).SetItemIntValue(items[key].GetItemIntValue());
            }
        }

        #endregion

        #region zone

        public static MapItem GetZoneString(BelmevioMap xmap, int nZone)
        {
            // Zone names live in STRINGS_ZONE keyed by zone number, each under ZoneString0000.
            MapItem item = xmap?.GetSectionByName("STRINGS_ZONE")?.GetItemsByRepeatedParamID()[nZone]?["ZoneString0000"];
            return item;
        }

        public static string GetZoneStringAsString(BelmevioMap xmap , int nZone , string strDefault = "")
        {
            MapItem item = xmap?.GetSectionByName("STRINGS_ZONE")?.GetItemsByRepeatedParamID()[nZone]?["ZoneString0000"];
            var bits = item.Bitmap.ToByteArray();
            // Trimming turns an all-space name into an empty string.
            string result =  BITMAP8.GetAsciiString(bits, false).Trim();
            // A blank name gives strDefault, e.g. "   " trims to "" and the default is returned.
            if (result == "") result = strDefault;
            return result;
        }

        #endregion

        #region nome centrale

        public static MapItem GetCentralString(BelmevioMap xmap)
        {
            // The single item holds the names of all centrals in its MultiBitmap;
            // GetCentralStringAsString picks one of them.
            MapItem item = xmap?.GetSectionByName("STRINGS_CENTRAL")?.GetItemsByItemsParamID("CentralString0000").First();
            return item;
        }

        public static string GetCentralStringAsString(BelmevioMap xmap, int nCentrale)
        {
            MapItem item = xmap?.GetSectionByName("STRINGS_CENTRAL")?.GetItemsByItemsParamID("CentralString0000").First();
            // Only the bitmap of central nCentrale is decoded, then trimmed.
            var bits = item.MultiBitmap.GetBitMapAt(nCentrale).ToByteArray();
            string result = BITMAP8.GetAsciiString(bits,false).Trim();
            return result;
        }
        public static void SetCentralStringAsString(BelmevioMap xmap, int nCentrale , string nomeCentrale)
        {
            MapItem item = xmap?.GetSectionByName("STRINGS_CENTRAL")?.GetItemsByItemsParamID("CentralString0000").First();
            // Read-modify-write: the central's current bytes form the buffer, so its length comes
            // from the existing bitmap.
            var bits = item.MultiBitmap.GetBitMapAt(nCentrale).ToByteArray();
            BITMAP8.SetAsciiString(bits, nomeCentrale, false);
            // The buffer is loaded back from offset 0, which carries the new name into the map
            // whatever ToByteArray returned.
            item.MultiBitmap.GetBitMapAt(nCentrale).FromByteArray(bits, 0);
        }
        #endregion

        #region codici centrale

        public static MapItem GetCentralCode(BelmevioMap xmap , int nCode)
        {
            // Codes are spaced 32 parameter numbers apart from 264, e.g. nCode 0 gives 264 and
            // nCode 2 gives 328.
            int paramID = 264 + (nCode * 32);
            // The literal 0 plus the number gives a four-digit ID such as "CenParam0328" while
            // paramID stays between 100 and 999, which is nCode 0 to 22.
            MapItem codeParamItem = XMapUtils.GetMapItemBySectionItemParamID(xmap , "CENTRAL PARAMETERS", $"CenParam0{paramID}");
            return codeParamItem;
        }
        #endregion

        #region info system

        /// <summary>
        /// restituisce il parametro di INFO_SYSTEM per il parametro specificato
        /// </summary>
        public static MapItem GetSystemInfoByParamID(BelmevioMap xmap, string paramID)
        {
            // The prefix check ties the ID to the SYSTEM_INFO section; any other prefix throws a
            // plain Exception before the map is read.
            if(paramID.StartsWith("Identify") == false)
                throw new Exception("Prefisso parametro errato per GetSystemInfo " + paramID);
            MapItem item = XMapUtils.GetMapItemBySectionItemParamID(xmap, "SYSTEM_INFO" , paramID);
            return item;
        }
        #endregion

        #region categorie
        public static MapItem GetCentralParamByParamID(BelmevioMap xmap, string paramID)
        {
            // Rejects IDs from other families before the lookup; after it, a null map or section
            // gives null and a missing item makes First throw.
            if (paramID.StartsWith("CenParam") == false)
                throw new Exception("Prefisso parametro errato per GetCentralParamByParamID " + paramID);
            MapSection section = xmap?.GetSectionByName("CENTRAL PARAMETERS");
            List<MapItem> items = section?.GetItemsByItemsParamID(paramID);
            MapItem item = items?.First();
            return item;
        }

        public static MapItem GetCentralFlagByParamID(BelmevioMap xmap, string paramID)
        {
            // Used by SetCentralInNetwork and GetCentralInNetwork, whose Cent_Flags0016 ID passes
            // this check.
            if (paramID.StartsWith("Cent_Flags") == false)
                throw new Exception("Prefisso parametro errato per GetCentralFlagByParamID " + paramID);
            MapSection section = xmap?.GetSectionByName("CENTRAL PARAMETERS FLG");
            List<MapItem> items = section?.GetItemsByItemsParamID(paramID);
            MapItem item = items?.First();
            return item;
        }

        public static MapItem GetCommunicatorParamByParamID(BelmevioMap xmap, int nComm , string paramID)
        {
            // Communicator numbers run from 1 to 3 and map to sections COMMUNICATOR1 to
            // COMMUNICATOR3.
            if (nComm > 3 || nComm < 1)
                throw new Exception("numero comunicatore errato per  GetCommunicatorParamByParamID: " + nComm);
            // The ID must start with "Communicator" plus nComm, except that communicator 1 also
            // accepts "Communicator0", as in "Communicator0001"; with nComm 2, "Communicator0002"
            // throws.
            if (paramID.StartsWith("Communicator" + nComm) == false && (nComm != 1 || paramID.StartsWith("Communicator0") == false))
                throw new Exception("Prefisso parametro errato per GetCommunicatorParamByParamID" + nComm);
            MapSection section = xmap?.GetSectionByName($"COMMUNICATOR{nComm}");
            List<MapItem> items = section?.GetItemsByItemsParamID(paramID);
            MapItem item = items?.First();
            return item;
        }

        public static MapItem GetXGsmParamByParamID(BelmevioMap xmap, int nTel, string paramID)
        {
            if (paramID.StartsWith("Communicator2_") == false)
                throw new Exception("Prefisso parametro errato per GetXGsmParamByParamID");
            MapSection section = xmap?.GetSectionByName("COMMUNICATOR2");
            // nTel is an entry number in the repeated COMMUNICATOR2 entries; the prefix must
            // include the underscore, "Communicator2_".
            MapItem item = section?.GetItemsByRepeatedParamID()[nTel]?[paramID];
            return item;
        }

        public static MapItem GetZoneParamByParamID(BelmevioMap xmap, int nZona, string paramID)
        {
            if (paramID.StartsWith("ZonePar") == false)
                throw new Exception("Prefisso parametro errato per GetZoneParamByParamID");
            MapSection section = xmap?.GetSectionByName("ZONE");
            // No zone range check is made here, so any zone key present in the section is
            // reachable.
            MapItem item = section?.GetItemsByRepeatedParamID()[nZona]?[paramID];
            return item;
        }

        public static MapItem GetTimerParamByParamID(BelmevioMap xmap, int nTimer, string paramID)
        {
            if (paramID.StartsWith("Timers") == false)
                throw new Exception("Prefisso parametro errato per GetTimerParamByParamID");
            MapSection section = xmap?.GetSectionByName("TIM-ACT");
            // Timer parameters live in TIM-ACT keyed by timer number.
            MapItem item = section?.GetItemsByRepeatedParamID()[nTimer]?[paramID];
            return item;
        }

        public static MapItem GetTimerEventParamByParamID(BelmevioMap xmap, int nTimer, string paramID)
        {
            if (paramID.StartsWith("TIMEvn") == false)
                throw new Exception("Prefisso parametro errato per GetTimerEventParamByParamID");
            // Uses the same timer numbering as GetTimerParamByParamID but reads the TIM-EVN
            // section.
            MapSection section = xmap?.GetSectionByName("TIM-EVN");
            MapItem item = section?.GetItemsByRepeatedParamID()[nTimer]?[paramID];
            return item;
        }

        public static MapItem GetSectorINParamByParamID(BelmevioMap xmap, int nSectorIN, string paramID)
        {
            if (paramID.StartsWith("SectIn") == false)
                throw new Exception("Prefisso parametro errato per GetSectorINParamByParamID");
            MapSection section = xmap?.GetSectionByName("SECTORS_IN_DEFINITIONS");
            MapItem item = section?.GetItemsByRepeatedParamID()[nSectorIN]?[paramID];
            return item;
        }

        public static MapItem GetSectorOutOutParamByParamID(BelmevioMap xmap, int nSectorOut, string paramID)
        {
            if (paramID.StartsWith("SectOut") == false)
                throw new Exception("Prefisso parametro errato per GetSectorOutOutParamByParamID");
            // The prefix "SectOut" also matches IDs starting with "SectOutE", so the section name,
            // not the prefix, tells this lookup apart from GetSectorOutEvtParamByParamID.
            MapSection section = xmap?.GetSectionByName("SECTORS_OUT_OUT");
            MapItem item = section?.GetItemsByRepeatedParamID()[nSectorOut]?[paramID];
            return item;
        }

        public static MapItem GetSectorOutEvtParamByParamID(BelmevioMap xmap, int nSectorOut, string paramID)
        {
            if (paramID.StartsWith("SectOutE") == false)
                throw new Exception("Prefisso parametro errato per GetSectorOutEvtParamByParamID");
            MapSection section = xmap?.GetSectionByName("SECTORS_OUT_EVENTS_GEN");
            // Sector outputs share one index across SECTORS_OUT_OUT, SECTORS_OUT_EVENTS_GEN and
            // SECTORS_OUT_ACTIONS lookups.
            MapItem item = section?.GetItemsByRepeatedParamID()[nSectorOut]?[paramID];
            return item;
        }

        public static MapItem GetSectorOutActParamByParamID(BelmevioMap xmap, int nSectorOut, string paramID)
        {
            if (paramID.StartsWith("SectActions") == false)
                throw new Exception("Prefisso parametro errato per GetSectorOutActParamByParamID");
            MapSection section = xmap?.GetSectionByName("SECTORS_OUT_ACTIONS");
            MapItem item = section?.GetItemsByRepeatedParamID()[nSectorOut]?[paramID];
            return item;
        }

        public static MapItem GetRulesParamByParamID(BelmevioMap xmap, int nRule, string paramID)
        {
            if (paramID.StartsWith("SectRule") == false)
                throw new Exception("Prefisso parametro errato per GetRulesParamByParamID");
            MapSection section = xmap?.GetSectionByName("SECTORS_RULES");
            MapItem item = section?.GetItemsByRepeatedParamID()[nRule]?[paramID];
            return item;
        }
        #endregion

        /// <summary>
        /// Shared single-item lookup: a null map or section gives null, and an ID with no items
        /// makes First throw InvalidOperationException.
        /// </summary>
        public static MapItem GetMapItemBySectionItemParamID(BelmevioMap xmap , string sectionName , string paramID)
        {
            MapSection section = xmap?.GetSectionByName(sectionName);
            List<MapItem> items = section?.GetItemsByItemsParamID(paramID);
            MapItem item = items?.First();
            return item;
        }


        public static int GetStartZoneByLoop(int nLoop)
        {
            int startZone = 1;
            // Only loop 2 starts at 50; any other value, including 1 or an out-of-range number,
            // starts at 1.
            if (nLoop == 2)
                startZone = 50;
            return startZone;
        }

        public static int GetEndZoneByLoop(int nLoop)
        {
            int endZone = 49;
            // Loop 2 ends at 100 and any other value at 49, so the two loops' zone ranges do not
            // overlap.
            if (nLoop == 2)
                endZone = 100;
            return endZone;
        }


        #region comandi di sistema

        /// <summary>
        /// The numeric values are the codes written to cmd0000, and GetAckComandItem also uses them
        /// to pick the MODBUS item.
        /// </summary>
        public enum ComandType { HW_RESET = 0x01 , CLEAR_L1 = 0x02 , CLEAR_L2 = 0x03 , LOOP_LEARN = 0x0B  , LOOP_AUTOADD = 0x0C , RENUM_CEN = 0x05 }
        public static MapItem[] GetComandItem(BelmevioMap xmap, ComandType cmd, params byte[] otherParams)
        {
            List<MapItem> items = new List<MapItem>();
            MapItem item0 = xmap?.GetSectionByName("COMMAND")?.GetItemsByItemsParamID("cmd0000").First();
            // The command code is written into the map item itself; the returned array points at
            // the same items.
            item0.SetItemIntValue((int)cmd);
            items.Add(item0);
            // Each extra byte goes to the item 8 bits further on, e.g. the first to "cmd0008" and
            // the second to "cmd0016".
            int off = 0;
            foreach (var b in otherParams)
            {
                off += 8;
                var key = "cmd" + off.ToString().PadLeft(4, '0');
                MapItem it = xmap?.GetSectionByName("COMMAND")?.GetItemsByItemsParamID(key).First();
                it.SetItemIntValue(b);
                items.Add(it);
            }
            // Order is the command item first, then one item per argument byte in the order given.
            return items.ToArray();
        }

        public static MapItem GetAckComandItem(BelmevioMap xmap, ComandType cmd)
        {
            // The key is the command code padded to four digits, e.g. LOOP_LEARN (11) gives
            // "modbus0011" and HW_RESET gives "modbus0001".
            var key = "modbus" + ((int)cmd).ToString().PadLeft(4, '0');
            MapItem it = xmap?.GetSectionByName("MODBUS")?.GetItemsByItemsParamID(key).First();
            return it;
        }

        #endregion
    }
}
