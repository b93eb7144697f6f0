/*
 * Checks the EEProm layout rules. Fields appended in order get consecutive addresses and
 * little-endian bytes. The tests also cover file and base64 round trips, per-segment and
 * whole-image CRCs, reading a struct from bytes, and sensor records. ModelImage and Record define
 * a 15-byte image shared by the tests.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CoreLib.EEProm;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A panel model's image as a caller writes one: a version byte, a 16-bit key, 8 zone bytes and a
    /// three-field record; sensors come in 3-byte records.
    /// </summary>
    public class ModelImage : EEProm
    {
        /// <summary>
        /// Addresses: Version 0, Key 1–2, Zones 3–10, Record 11–14.
        /// </summary>
        public BITMAP8 Version = new BITMAP8("VERSION", "");
        public BITMAP16 Key = new BITMAP16("KEY", "");
        public BITMAP8[] Zones = BITMAP8.GetBitmap8Array("ZONE", 8);
        public Record Record = new Record();

        public ModelImage()
        {
            // The Append order fixes every address, so reordering these calls shifts all later
            // fields and the expected byte array.
            Append(Version, Key);
            Append(Zones);
            Append(Record);
        }

        public override void InitDatiSensori()
        {
            SetDatiSensori(new Dictionary<int, byte[]>());
        }

        public override Dictionary<int, byte[]> DecodeDatiSensoriFromByteArray(byte[] datiSensori)
        {
            // Splits the bytes into 3-byte records keyed by index. Integer division drops a
            // trailing partial record, so 7 bytes give 2 records.
            return Enumerable.Range(0, datiSensori.Length / 3).ToDictionary(i => i, i => datiSensori.Skip(i * 3).Take(3).ToArray());
        }
    }

    public class Record : GenericStruct
    {
        public BITMAP8 Kind = new BITMAP8("KIND", "");
        public BITMAP16 Value = new BITMAP16("VALUE", "");
        public BITMAP8 Flags = new BITMAP8("FLAGS", "");

        public Record()
        {
            // The Add order lays out Kind, Value and Flags, which is the order FromByteArray reads
            // them.
            Add(Kind, Value, Flags);
        }
    }

    public class EEPromTests
    {
        [Fact]
        public void ImageBytesFileBase64AndCrcs()
        {
            ModelImage image = new ModelImage();
            image.Version.IntValue = 7;
            image.Key.IntValue = 0x1234;
            image.Zones[7].IntValue = 0xAA;
            image.Record.Value.IntValue = 0x0506;
            Assert.Equal(15, image.ByteCount);
            Assert.Equal(11, image.Record.Kind.Address);
            // 16-bit fields are little-endian: 0x1234 is stored as 34,12 and 0x0506 as 06,05 at
            // addresses 12–13.
            Assert.Equal(new byte[] { 7, 0x34, 0x12, 0, 0, 0, 0, 0, 0, 0, 0xAA, 0, 6, 5, 0 }, image.ToByteArray());

            string file = Path.GetTempFileName();
            Assert.True(image.SaveToFile(file));
            ModelImage loaded = new ModelImage();
            Assert.True(loaded.LoadFromFile(file));
            Assert.Equal(0x0506, loaded.Record.Value.IntValue);
            ModelImage decoded = new ModelImage();
            Assert.True(decoded.FromBase64String(image.ToBase64String()));
            Assert.Equal(0xAA, decoded.Zones[7].IntValue);
            // Invalid base64 gives false instead of throwing.
            Assert.False(decoded.FromBase64String("not base64!"));

            // 15 bytes in 5-byte segments make 3 segments. Segment 2 covers bytes 10–14, hence the
            // CRC over (10, 5).
            Assert.Equal(3, image.NumeroSegmenti(5));
            Dictionary<ushort, ushort> segments = image.GetSegmentInfo(5);
            Assert.Equal(new ushort[] { 0, 1, 2 }, segments.Keys);
            Assert.Equal(EEProm.GetCRC(image.ToByteArray(), 10, 5), segments[2]);
            Assert.Equal(EEProm.GetCRC(image.ToByteArray(), 0, 15), image.GetGCRC());
        }

        [Fact]
        public void StructReadsItsFieldsInOrder()
        {
            Record record = new Record();
            // The return value is the number of bytes consumed, 4 for this record.
            Assert.Equal(4, record.FromByteArray(new byte[] { 9, 0x22, 0x11, 0x5A }, 0));
            Assert.Equal(9, record.Kind.IntValue);
            Assert.Equal(0x1122, record.Value.IntValue);
            Assert.Equal(0x5A, record.Flags.IntValue);
        }

        [Fact]
        public void SensorData()
        {
            ModelImage image = new ModelImage();
            image.SetDatiSensoriAsArray(new byte[] { 1, 2, 3, 0xFF, 5, 6 });
            // A 0xFF sensor byte is read back as 0.
            Assert.Equal(new byte[] { 1, 2, 3, 0, 5, 6 }, image.GetDatiSensoriAsArray());
            image.SetDatiSensoriRaptorAsArray(new byte[] { 0xFF, 1, 2 });
            Assert.Equal(new byte[] { 0, 1, 2 }, image.GetDatiSensoriRaptor()[0]);
            image.InitDatiSensori();
            Assert.Empty(image.GetDatiSensori());
        }
    }
}
