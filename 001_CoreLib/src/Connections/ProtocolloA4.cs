using System;
using System.IO;
using System.Linq;

namespace CoreLib.Connections
{
    /// <summary>
    /// Carries A4 frames over a link to the panel dst.
    /// </summary>
    public class ProtocolloA4
    {
        private IConnectable link;
        private byte dst;

        public ProtocolloA4(IConnectable link)
            : this(link, 0)
        { }

        public ProtocolloA4(IConnectable link, byte dst)
        {
            this.link = link;
            this.dst = dst;
        }

        public bool isConnected()
        {
            return link.IsConnected;
        }

        public SendStatus InviaPacchettoBelmeVio(PacchettoBelmeVio p)
        {
            return Invia(p);
        }

        /// <summary>
        /// Reads one frame: the 5 header bytes (dst, syn, src, len, cmd), then len - 1 data bytes and
        /// the 2 CRC bytes. On failure it returns a NULL packet, never null.
        /// </summary>
        public PacchettoA4 RiceviPacchettoBelmeVio(out ReciveStatus st)
        {
            st = ReciveStatus.NOT_CONNECTED;
            try
            {
                if (isConnected())
                {
                    BinaryReader reader = link.ReciveStrem;
                    byte[] header = Leggi(reader, 5);
                    byte[] rest = Leggi(reader, header[3] - 1 + 2);
                    return PacchettoA4.FromByteArray(dst, header.Concat(rest).ToArray(), out st);
                }
            }
            catch (EndOfStreamException)
            {
                st = ReciveStatus.NOT_CONNECTED;
            }
            catch (Exception)
            {
                st = isConnected() ? ReciveStatus.RECIVE_TIMEOUT : ReciveStatus.NOT_CONNECTED;
            }
            return PacchettoA4.NULL(dst);
        }

        /// <summary>
        /// Sends CmdBYE to dst while the link is open, then disconnects the link.
        /// </summary>
        public void EndConnection()
        {
            if (isConnected())
                Invia(new PacchettoA4(dst, PacchettoA4.CmdCode.CmdBYE));
            link.Disconnect();
        }

        /// <summary>
        /// Opens the session for a call-back: ASK to dst, then the panel's DataInfo.
        /// </summary>
        public void StabilisciConnessioneRecall(int timeout)
        {
            link.ReciveTimeout = timeout;
            ReciveStatus st;
            if (Invia(new PacchettoA4(dst, PacchettoA4.CmdCode.ASK)) == SendStatus.OK)
                RiceviPacchettoBelmeVio(out st);
        }

        /// <summary>
        /// True only when the panel answers the call-back request with ACK.
        /// </summary>
        public bool RequestRecall()
        {
            ReciveStatus st;
            return Invia(new PacchettoA4(dst, PacchettoA4.CmdCode.Req_CBACK)) == SendStatus.OK
                && RiceviPacchettoBelmeVio(out st).Cmd == PacchettoA4.CmdCode.ACK && st == ReciveStatus.OK;
        }

        private SendStatus Invia(PacchettoA4 p)
        {
            if (!isConnected()) return SendStatus.NOT_CONNECTED;
            try
            {
                BinaryWriter writer = link.SendStrem;
                writer.Write(p.ToByteArray());
                writer.Flush();
                return SendStatus.OK;
            }
            catch (Exception)
            {
                return SendStatus.SEND_TIMEOUT;
            }
        }

        private static byte[] Leggi(BinaryReader reader, int count)
        {
            byte[] data = reader.ReadBytes(count);
            if (data.Length < count) throw new EndOfStreamException();
            return data;
        }
    }
}
