/*
 * Builds and parses the panel's frames with PacchettoBelmeVio and PacchettoA4, and checks the
 * status FromByteArray reports for malformed input. Expected frames are written as dash-separated
 * hex text.
 */
using System;
using System.Linq;
using CoreLib.Connections;
using Xunit;

namespace Tests
{
    public class FrameTests
    {
        /// <summary>
        /// Turns text such as "0A-FF" into {0x0A, 0xFF}. A part that is not hex makes
        /// Convert.ToByte throw.
        /// </summary>
        private static byte[] Bytes(string hex)
        {
            return hex.Split('-').Select(b => Convert.ToByte(b, 16)).ToArray();
        }

        [Fact]
        public void BuildsAndParsesFrames()
        {
            PacchettoBelmeVio request = new PacchettoBelmeVio(3, 0x012345, (byte)16);
            // Panel 3 is the first byte, and 01-23-45-10 carries address 0x012345 and count 16.
            // The parser hands back those same four bytes as Data.
            Assert.Equal("03-16-64-05-38-01-23-45-10", BitConverter.ToString(request.ToByteArray(false)));
            ReciveStatus st;
            PacchettoA4 parsed = PacchettoA4.FromByteArray(0, request.ToByteArray(), out st);
            Assert.Equal(ReciveStatus.OK, st);
            Assert.Equal(PacchettoA4.CmdCode.READ_BELMEVIO, parsed.Cmd);
            Assert.Equal(new byte[] { 0x01, 0x23, 0x45, 16 }, parsed.Data);

            PacchettoBelmeVio write = new PacchettoBelmeVio(new PacchettoBelmeVio(0, 0x0A60, new byte[] { 9, 8 }));
            Assert.Equal(PacchettoA4.CmdCode.WRITE_BELMEVIO, write.Cmd);
            Assert.Equal(0x0A60, write.StartAddress);
            Assert.Equal(new byte[] { 9, 8 }, write.Data);
            // Len is 4 more than the 2 data bytes.
            Assert.Equal(6, write.Len);

            // A slot reply as the panel sends it, CRC included.
            PacchettoBelmeVio slot = PacchettoBelmeVio.FromByteArray(Bytes("00-16-00-0C-08-04-10-20-07-07-00-08-08-08-00-00-1F-80"), out st);
            Assert.Equal(ReciveStatus.OK, st);
            Assert.Equal(0x041020, slot.StartAddress);
            // The frame's last two bytes, 1F-80, are the CRC of its first 16 bytes. Byte 3 (0C =
            // 12) counts the bytes between the header and the CRC.
            Assert.Equal(0x1F80, PacchettoA4.GetA4CRC(Bytes("00-16-00-0C-08-04-10-20-07-07-00-08-08-08-00-00"), 0, 16));
            // An 80-byte chunk yields a Len of MAX_DATA_LEN + 1.
            Assert.Equal(PacchettoA4.MAX_DATA_LEN + 1, new PacchettoA4(1, PacchettoA4.CmdCode.BChunk, new byte[80]).Len);
        }

        [Fact]
        public void BadFramesAreRefused()
        {
            ReciveStatus st;
            Assert.Equal(PacchettoA4.CmdCode.NULL, PacchettoA4.FromByteArray(7, new byte[] { 0, 0x16, 0x30, 1, 0x10, 0 }, out st).Cmd);
            Assert.Equal(ReciveStatus.BAD_DATA, st);

            byte[] ack = PacchettoA4.ACK(5).ToByteArray();
            byte[] wrongLen = (byte[])ack.Clone();
            // Byte 3 is the length, so changing it to 2 makes the frame inconsistent and gives
            // BAD_DATA.
            wrongLen[3] = 2;
            PacchettoA4.FromByteArray(7, wrongLen, out st);
            Assert.Equal(ReciveStatus.BAD_DATA, st);

            byte[] wrongCrc = (byte[])ack.Clone();
            wrongCrc[6] ^= 0xFF;
            PacchettoA4 refused = PacchettoA4.FromByteArray(7, wrongCrc, out st);
            Assert.Equal(ReciveStatus.CRC_ERROR, st);
            // Even a refused frame keeps the destination passed as the first argument.
            Assert.Equal(7, refused.Dst);

            // PacchettoBelmeVio keeps the frame it could not check, for the caller to look at.
            byte[] chunk = PacchettoA4.BChunk(0, 0x10, new byte[] { 1, 2 }, 0, 2).ToByteArray();
            chunk[chunk.Length - 1] ^= 0xFF;
            // The data is still returned despite the damaged last byte.
            Assert.Equal(new byte[] { 1, 2 }, PacchettoBelmeVio.FromByteArray(chunk, out st).Data);
            Assert.Equal(ReciveStatus.CRC_ERROR, st);
        }
    }
}
