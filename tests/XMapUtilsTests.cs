/*
 * Exercises the XMapUtils helpers on a map from Env.NewMap, built anew in each test. Setters are
 * checked by reading values back, and lookups by parameter ID are checked by the item's LogicId or
 * bitmap address. IDs from the wrong group or index must throw. In the zone test, point parameters
 * are written first, zones are then enabled from them, and only after that are zone states
 * asserted.
 */
using System;
using System.Linq;
using CoreLib.IniMap;
using Xunit;

namespace Tests
{
    public class XMapUtilsTests
    {
        [Fact]
        public void PanelSettingsByDomain()
        {
            BelmevioMap map = Env.NewMap();
            // SetNumeroLoop takes an extra 0 argument, while GetNumeroLoop reads back only the
            // value 2.
            XMapUtils.SetNumeroLoop(map, 0, 2);
            Assert.Equal(2, XMapUtils.GetNumeroLoop(map));
            XMapUtils.SetCentralInNetwork(map, true);
            Assert.True(XMapUtils.GetCentralInNetwork(map));
            XMapUtils.SetEwebComm(map, true);
            XMapUtils.SetXGSMComm(map, true);
            // SetXGSMComm takes no index, yet its value is expected to show up through
            // GetXGSM485Comm at index 0.
            Assert.True(XMapUtils.GetEwebComm(map) && XMapUtils.GetXGSM485Comm(map, 0));
            Assert.True(XMapUtils.GetCentralFlagByParamID(map, "Cent_Flags0019").CurrentBitValue);
            // Repeated lookups of one ID must return the same instance, so writes made through a
            // returned item change the map itself.
            Assert.Same(XMapUtils.GetCommunicatorParamByParamID(map, 1, "Communicator0001"), XMapUtils.GetCommunicatorParamByParamID(map, 1, "Communicator0001"));
            Assert.NotNull(XMapUtils.GetCommunicatorParamByParamID(map, 3, "Communicator3_0000"));
            // The XGsm lookup at index 1 accepts a Communicator2_ ID, so its index does not match
            // the communicator lookup's index, which must be 3 for Communicator3_.
            Assert.Equal(0x16A, XMapUtils.GetXGsmParamByParamID(map, 1, "Communicator2_0000").Bitmap.Address);

            XMapUtils.SetCentralStringAsString(map, 2, "MAGAZZINO");
            Assert.Equal("MAGAZZINO", XMapUtils.GetCentralStringAsString(map, 2));
            // An index that was never set reads back as an empty string, not null.
            Assert.Equal("", XMapUtils.GetCentralStringAsString(map, 0));
            Assert.Equal("CenParam0296", XMapUtils.GetCentralCode(map, 1).LogicId);
            Assert.Equal(0x0002, XMapUtils.GetSystemInfoByParamID(map, "Identify0002").Bitmap.Address);
            Assert.Equal("Timers0002", XMapUtils.GetTimerParamByParamID(map, 3, "Timers0002").LogicId);
            Assert.NotNull(XMapUtils.GetTimerEventParamByParamID(map, 3, "TIMEvn0001"));
            Assert.NotNull(XMapUtils.GetSectorINParamByParamID(map, 1, "SectIn0002"));
            Assert.NotNull(XMapUtils.GetSectorOutOutParamByParamID(map, 1, "SectOut0000"));
            Assert.NotNull(XMapUtils.GetSectorOutEvtParamByParamID(map, 1, "SectOutE0000"));
            Assert.NotNull(XMapUtils.GetSectorOutActParamByParamID(map, 1, "SectActions0000"));
            Assert.NotNull(XMapUtils.GetRulesParamByParamID(map, 1, "SectRule0002"));
        }

        [Fact]
        public void ParamIdsOfAnotherDomainAreRefused()
        {
            BelmevioMap map = Env.NewMap();
            // Assert.Throws<Exception> passes only for exactly Exception, not for a subclass, and
            // fails if the lookup returns null instead of throwing.
            Assert.Throws<Exception>(() => XMapUtils.GetSystemInfoByParamID(map, "CenParam0016"));
            Assert.Throws<Exception>(() => XMapUtils.GetCentralParamByParamID(map, "Identify0002"));
            Assert.Throws<Exception>(() => XMapUtils.GetCommunicatorParamByParamID(map, 4, "Communicator4_0000"));
            Assert.Throws<Exception>(() => XMapUtils.GetCommunicatorParamByParamID(map, 2, "Communicator3_0000"));
            Assert.Throws<Exception>(() => XMapUtils.GetSectorOutEvtParamByParamID(map, 1, "SectOut0000"));
        }

        [Fact]
        public void ZonesAndPoints()
        {
            BelmevioMap map = Env.NewMap();
            foreach (int p in new[] { 1, 2 })
            {
                // The assertions below treat PPar0127 as the point's active bit and PPar0248 as
                // its zone number.
                XMapUtils.GetPointParamByParamID(map, 1, p, "PPar0127").CurrentBitValue = true;
                XMapUtils.GetPointParamByParamID(map, 1, p, "PPar0248").SetItemIntValue(3);
            }
            XMapUtils.GetPointParamByParamID(map, 1, 4, "PPar0127").CurrentBitValue = true;
            XMapUtils.GetPointParamByParamID(map, 2, 0, "PPar0127").CurrentBitValue = true;
            XMapUtils.GetPointParamByParamID(map, 2, 0, "PPar0248").SetItemIntValue(55);
            // Keys come in ascending point order, and point 0 of loop 2 is not counted for loop 1.
            Assert.Equal(new[] { 1, 2, 4 }, XMapUtils.GetActivePointsByID(map, 1).Keys);
            // Point 4 is active but its PPar0248 was never written, so it is the only point with
            // no zone.
            Assert.Equal(new[] { 4 }, XMapUtils.GetActivePointsNoZoneByID(map, 1).Keys);
            Assert.Equal(2, XMapUtils.GetNumPointsByZone(map, 3, 1));

            // Point 4 has no zone: zone 0, never enabled, as it lies outside loop 1's zones.
            Assert.Equal(new[] { 3, 0 }, XMapUtils.GetInaActiveZoneWithActivePoints(map, 1));
            // One call covers every loop: zone 55 becomes active on loop 2 but not on loop 1.
            XMapUtils.EnableZoneByActivePoints(map);
            Assert.True(XMapUtils.IsActiveZone(map, 3, 1));
            Assert.True(XMapUtils.IsActiveZone(map, 55, 2));
            Assert.False(XMapUtils.IsActiveZone(map, 55, 1));
            // Zone 60 on loop 1 is refused, so only zone 3 on loop 1 and zone 55 on loop 2 count
            // as active.
            Assert.False(XMapUtils.SetActiveZone(map, 60, 1, true));
            Assert.Equal(2, XMapUtils.GetActiveZone(map).Count);

            // The three name bytes are written at offset 0, and the reader returns "PIR" with no
            // trailing fill.
            XMapUtils.GetPointString(map, 2, 1).Bitmap.FromByteArray(new byte[] { (byte)'P', (byte)'I', (byte)'R' }, 0);
            Assert.Equal("PIR", XMapUtils.GetPointStringAsString(map, 2, 1));
            Assert.Equal("PointString0000", XMapUtils.GetPointString(map, 1, 0).LogicId);
            // Zone 9 has no stored name, so the supplied text is returned.
            Assert.Equal("Zona", XMapUtils.GetZoneStringAsString(map, 9, "Zona"));
            // Copies point 1 of loop 1 onto point 6, both the zone value and the active bit.
            XMapUtils.CopyPointParams(map, 1, 1, 6);
            Assert.Equal(3, XMapUtils.GetPointParamByParamID(map, 1, 6, "PPar0248").GetItemIntValue());
            Assert.True(XMapUtils.GetPointParamByParamID(map, 1, 6, "PPar0127").CurrentBitValue);
        }

        [Fact]
        public void CommandItemsCarryCodeAndParameters()
        {
            BelmevioMap map = Env.NewMap();
            // The command code comes first, followed by 7 and 9 in order, with item IDs stepping
            // by 8.
            MapItem[] items = XMapUtils.GetComandItem(map, XMapUtils.ComandType.LOOP_LEARN, 7, 9);
            Assert.Equal(new[] { "cmd0000", "cmd0008", "cmd0016" }, items.Select(i => i.LogicId));
            Assert.Equal(new[] { 0x0B, 7, 9 }, items.Select(i => i.GetItemIntValue()));
            Assert.Equal("modbus0011", XMapUtils.GetAckComandItem(map, XMapUtils.ComandType.LOOP_LEARN).LogicId);
        }
    }
}
