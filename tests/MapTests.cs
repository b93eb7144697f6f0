/*
 * Exercises the INI-driven parameter map: loading sections, items and their layout from a map
 * file, per-panel value storage, bit-field packing, the byte-level string encoders, and XML export
 * and import. Most tests build a fresh map from the sample file through Env.NewMap, so no values
 * carry over between them. The layout test instead writes its own temporary INI and checks the
 * loader's log. Items read and write values through their bitmaps, and the map's CurrentID picks
 * which panel's copy those calls touch.
 */
using System.IO;
using System.Linq;
using CoreLib.EEProm;
using CoreLib.IniMap;
using Xunit;

namespace Tests
{
    public class MapTests
    {
        [Fact]
        public void LoadsSectionsGroupsRepeatsAndAttributes()
        {
            BelmevioMap map = Env.NewMap();
            // The count of 24 covers real sections only; WIZARD below is VIRTUAL, so it can be
            // found by name but is left out of this list.
            Assert.Equal(24, map.GetRealSections().Count);
            Assert.Equal(MapSection.TMode.VIRTUAL, map.GetSectionByName("WIZARD").TypeMode);
            Assert.DoesNotContain(map.GetSectionByName("WIZARD"), map.GetRealSections());
            // An unknown section name gives null rather than throwing.
            Assert.Null(map.GetSectionByName("NONE"));

            MapSection central = map.GetSectionByName("CENTRAL PARAMETERS");
            Assert.Equal(new[] { "Generale", "Codici" }, central.Groups);
            Assert.Equal("Impianto", central.CategoryID);
            // The keys are indices into Groups, 0 for "Generale" and 1 for "Codici"; they are
            // sorted because the test does not rely on dictionary order.
            Assert.Equal(new[] { 0, 1 }, central.GetItemsByGroup().Keys.OrderBy(k => k));
            MapItem loops = central.GetItemsByItemsParamID("CenParam0016").Single();
            Assert.True(loops.RangeMode);
            Assert.Equal(1, loops.MinVal);
            Assert.Equal(2, loops.MaxVal);
            // A freshly loaded item holds 1, inside the range 1..2; LoadDefault brings this value
            // back in a later test.
            Assert.Equal(1, loops.GetItemIntValue());
            Assert.Equal(0.1m, central.GetItemsByItemsParamID("CenParam0024").Single().kFact);
            Assert.Equal(2, central.GetItemsByItemsParamID("CenParam0008").Single().CmbItems.Count);
            Assert.True(map.GetSectionByName("CENTRAL PARAMETERS FLG").GetItemsByItemsParamID("Cent_Flags0018").Single().FlagsMode);
            Assert.True(map.GetSectionByName("CENTRAL PARAMETERS FLG").GetItemsByItemsParamID("Cent_Flags0000").Single().Hidden);
            Assert.True(map.GetSectionByName("ZONE").Items.First(i => i.LogicId == "ZonePar0121").OcStyle);

            // A repeated DATA section lays each repeat after the last; a BIT one takes a bitmap per repeat.
            MapSection phones = map.GetSectionByName("COMMUNICATOR2");
            // The four repeats sit 10 bytes apart (0x16A − 0x160 = 10), so each repeat's frame
            // starts where the previous one ends.
            Assert.Equal(new long[] { 0x160, 0x16A, 0x174, 0x17E }, phones.Items.Where(i => i.LogicId == "Communicator2_0000").Select(i => i.Bitmap.Address));
            Assert.Equal(3, phones.GetItemsAtRepeat(3).Count);
            MapSection zones = map.GetSectionByName("ZONE");
            Assert.Equal(64, zones.GetItemsByRepeat().Count);
            // In the BIT section ZONE, repeat 5's bitmap is at base 0x300 plus 5, one address per
            // repeat.
            Assert.Equal(0x300 + 5, zones.GetItemsAtRepeat(5).First().Bitmap.Address);
            Assert.Equal(2, phones.GetItemsAtRepeat(3)[2].CmbItems.Count);
        }

        [Fact]
        public void AliasSectionSharesItsMastersBits()
        {
            BelmevioMap map = Env.NewMap();
            MapSection alias = map.GetSectionByName("CENTRAL FLAGS ALIAS");
            Assert.Equal(MapSection.TMode.ALIAS, alias.TypeMode);
            // The alias item writes its master's bit, which GetCentralInNetwork then reads through
            // the master section.
            alias.GetItemsByItemsParamID("AliasFlag0016").Single().CurrentBitValue = true;
            Assert.True(XMapUtils.GetCentralInNetwork(map));
        }

        [Fact]
        public void LayoutErrorsSkipOnlyTheirSectionAndAreLogged()
        {
            Env.Init();
            string file = Path.GetTempFileName();
            // GOOD and LAST are well formed; GAP, WIDE and TAIL each break the layout, and the
            // DESCRIPTION line comes before any section header.
            File.WriteAllText(file, string.Join("\n",
                "DESCRIPTION=Orfana",
                "[GOOD]", "TYPE=DATA", "ADDR_BASE=0x10", "FRAME_LEN=2", "ITEM_0=A;a;GoodA;;U8", "ITEM_1=B;b;GoodB;;U8",
                "[GAP]", "TYPE=DATA", "ADDR_BASE=0x20", "FRAME_LEN=4", "ITEM_0=C;c;GapC;;U16", "ITEM_3=D;d;GapD;;U8",
                "[WIDE]", "TYPE=BIT", "ADDR_BASE=0x30", "FRAME_LEN=1", "ITEM_0=E;e;WideE;;4", "ITEM_4=F;f;WideF;;4", "ITEM_8=G;g;WideG;;1",
                "[LAST]", "TYPE=DATA", "ADDR_BASE=0x40", "FRAME_LEN=1", "ITEM_0=H;h;LastH;;U8",
                "[TAIL]", "TYPE=DATA", "ADDR_BASE=0x50", "FRAME_LEN=1", "ITEM_0=I;i;TailI;;U8", "ITEM_1=J;j;TailJ;;U8"));
            BelmevioMap map = new BelmevioMap(file);
            Assert.NotNull(map.GetSectionByName("GOOD"));
            // In GAP, the U16 at ITEM_0 fills bytes 0 and 1, so the next item must be ITEM_2;
            // ITEM_3 is logged with "Atteso = 2".
            Assert.Null(map.GetSectionByName("GAP"));
            // WIDE has a one-byte frame, which is 8 bits; E and F take bits 0 to 7, so ITEM_8 is
            // past the maximum.
            Assert.Null(map.GetSectionByName("WIDE"));
            // LAST still loads after two failed sections, so an error drops only its own section.
            Assert.NotNull(map.GetSectionByName("LAST"));
            // TAIL puts two U8 items into a FRAME_LEN of 1 and is dropped too.
            Assert.Null(map.GetSectionByName("TAIL"));
            string log = Env.ReadShared(Path.Combine(Env.LogFolder, "mapreader.log"));
            Assert.Contains("Item 3 non atteso. Atteso = 2", log);
            Assert.Contains("Item 8 fuori range. Atteso max 8", log);
            Assert.Contains("Sezione non definita per il parametro", log);
        }

        [Fact]
        public void ItemValuesFollowTheSelectedPanel()
        {
            BelmevioMap map = Env.NewMap();
            MapItem loops = XMapUtils.GetCentralParamByParamID(map, "CenParam0016");
            // Panel 5 has not been given the default, so it reads 0 while panel 0 keeps 1.
            map.CurrentID = 5;
            Assert.Equal(0, loops.GetItemIntValue());
            loops.SetItemIntValue(2);
            map.CurrentID = 0;
            Assert.Equal(1, loops.GetItemIntValue());
            // The value written while panel 5 was selected sits in panel 5's bitmap inside
            // MultiBitmap.
            Assert.Equal(2, loops.MultiBitmap.GetBitMapAt(5).IntValue);

            // A SYSTEM section is one copy shared by every panel.
            MapItem serial = XMapUtils.GetSystemInfoByParamID(map, "Identify0002");
            serial.SetItemIntValue(77);
            map.CurrentID = 3;
            Assert.Equal(77, serial.GetItemIntValue());
            // Its copy outlives the removal of panel 0 while another panel shares it.
            serial.MultiBitmap.GetBitMapAt(5);
            map.GetSectionByName("SYSTEM_INFO").removeNumeroCentrale(0);
            Assert.Equal(77, serial.GetItemIntValue());
        }

        [Fact]
        public void BitFieldsComboAndDefaultsWriteOnlyTheirBits()
        {
            BelmevioMap map = Env.NewMap();
            MapSection comm = map.GetSectionByName("COMMUNICATOR1");
            MapItem retry = comm.GetItemsByItemsParamID("Communicator1_0003").Single();
            MapItem proto = comm.GetItemsByItemsParamID("Communicator1_0006").Single();
            MapItem web = comm.GetItemsByItemsParamID("Communicator0001").Single();
            web.CurrentBitValue = true;
            // SetItemIntValue returns true only when the value changes; writing 5 again returns
            // false.
            Assert.True(retry.SetItemIntValue(5));
            Assert.False(retry.SetItemIntValue(5));
            proto.SetItemIntValue(2);
            Assert.Equal(5, retry.GetItemIntValue());
            Assert.Equal(2, proto.GetItemIntValue());
            Assert.True(web.GetItemBitValue(-1));
            // Worked value: 0x02 | 5 << 3 | 2 << 6 = 2 + 40 + 128 = 170. Web is bit 1, retry
            // starts at bit 3 and proto at bit 6, and each write kept the others' bits.
            Assert.Equal(0x02 | 5 << 3 | 2 << 6, retry.Bitmap.IntValue);
            Assert.Equal("ESTESO", proto.GetCmbItem().valore);
            // Setting bit 0 of the proto field turns 2 (binary 10) into 3 (binary 11).
            proto.SetItemBitValue(0, true);
            Assert.Equal(3, proto.GetItemIntValue());
            // 7 is the largest value in retry's three bits, bits 3 to 5, which lie between web and
            // proto.
            Assert.Equal(7, retry.MaxVal);

            // A negative value is stored as two's complement.
            MapItem shift = XMapUtils.GetRulesParamByParamID(map, 0, "SectRule0002");
            shift.SetItemIntValue(-300);
            // −300 in 16 bits is 65536 − 300 = 65236 = 0xFED4, stored low byte first.
            Assert.Equal(new byte[] { 0xD4, 0xFE }, shift.Bitmap.ToByteArray());

            MapItem loops = XMapUtils.GetCentralParamByParamID(map, "CenParam0016");
            loops.SetItemIntValue(2);
            loops.LoadDefault();
            Assert.Equal(1, loops.GetItemIntValue());
        }

        [Fact]
        public void Bitmap8StringEncodings()
        {
            byte[] ascii = new byte[6];
            BITMAP8.SetAsciiString(ascii, "Ab!c", false);
            // The '!' is dropped, and the byte after the last kept character is zero.
            Assert.Equal("Abc", BITMAP8.GetAsciiString(ascii, false));
            Assert.Equal(0, ascii[3]);

            byte[] xw = new byte[6];
            BITMAP8.SetXWAsciiString(xw, "a\"b", false, false);
            // The quote is dropped and the rest of the buffer is padded with 0x20; reading back
            // keeps that padding.
            Assert.Equal(new byte[] { (byte)'a', (byte)'b', 0x20, 0x20, 0x20, 0x20 }, xw);
            Assert.Equal("ab    ", BITMAP8.GetXWAsciiString(xw, false, false));

            byte[] ip = new byte[4];
            Assert.True(BITMAP8.SetIP4AddressString(ip, "192.168.1.10"));
            Assert.False(BITMAP8.SetIP4AddressString(ip, "1.2.3"));
            Assert.Equal("192.168.1.10", BITMAP8.GetIP4AddressString(ip));

            byte[] tel = new byte[3];
            BITMAP8.SetNibbleTelefono(tel, "0123");
            // The first digit goes in the low nibble: "01" becomes 0x10, "23" becomes 0x32, and
            // the unused byte stays 0xFF. Reading pads the result to six characters, two per byte.
            Assert.Equal(new byte[] { 0x10, 0x32, 0xFF }, tel);
            Assert.Equal("0123  ", BITMAP8.GetNibbleTelefono(tel));
            BITMAP8.SetNibbleTelefono(tel, "1P*#");
            Assert.Equal("1P*#  ", BITMAP8.GetNibbleTelefono(tel));
            BITMAP8.SetNibbleTelefono(tel, "01234567");
            // Eight digits are cut to the six that three bytes hold.
            Assert.Equal("012345", BITMAP8.GetNibbleTelefono(tel));

            byte[] code = new byte[3];
            BITMAP8.SetNibbleCode(code, "12P");
            // "12" becomes 0x21; P is stored as nibble 0xA with 0xF above it, and the last byte is
            // 0xFF. Unlike the phone number, the read stops there with no padding.
            Assert.Equal(new byte[] { 0x21, 0xFA, 0xFF }, code);
            Assert.Equal("12P", BITMAP8.GetNibbleCode(code));
        }

        [Fact]
        public void XmlExportImportsTheParameterValues()
        {
            BelmevioMap source = Env.NewMap();
            XMapUtils.SetCentralStringAsString(source, 0, "SEDE");
            XMapUtils.GetZoneParamByParamID(source, 7, "ZonePar0118").CurrentBitValue = true;
            XMapUtils.GetSystemInfoByParamID(source, "Identify0002").SetItemIntValue(55);
            var xml = source.MapReader.toXml();
            // The XML leaves out the system-info section, so the system value set above is not
            // exported.
            Assert.DoesNotContain("Informazioni di sistema", xml.OuterXml);

            BelmevioMap target = Env.NewMap();
            target.MapReader.fromXml(xml);
            Assert.Equal("SEDE", XMapUtils.GetCentralStringAsString(target, 0));
            Assert.True(XMapUtils.IsActiveZone(target, 7, 1));
            // The target keeps 0 because the system value never reached the XML.
            Assert.Equal(0, XMapUtils.GetSystemInfoByParamID(target, "Identify0002").GetItemIntValue());
        }
    }
}
