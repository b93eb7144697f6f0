using CoreLib.Connections;
using Xunit;

namespace Tests
{
    public class FrameTests
    {
        [Fact]
        public void ReadRequestRoundTripsThroughBytes()
        {
            PacchettoBelmeVio request = new PacchettoBelmeVio(3, 0x012345, (byte)16);
            ReciveStatus st;
            PacchettoA4 parsed = PacchettoA4.FromByteArray(0, request.ToByteArray(), out st);
            Assert.Equal(ReciveStatus.OK, st);
            Assert.Equal(PacchettoA4.CmdCode.READ_BELMEVIO, parsed.Cmd);
            Assert.Equal(new byte[] { 0x01, 0x23, 0x45, 16 }, parsed.Data);
        }
    }
}
