/*
 * Builds and parses packets for the WRITE_BELMEVIO and READ_BELMEVIO commands on top of
 * PacchettoA4. The first three data bytes hold a big-endian 24-bit address, which StartAddress
 * reads and Data strips. The write and read constructors fill data, set len to data length plus
 * one for the command byte and then call SetCRC. FromByteArray reads the layout dst, syn, src,
 * len, cmd, data, CRC high and CRC low, checks the length and the CRC, and reports the outcome
 * through ReciveStatus.
 */
using System;
using System.Text;
using CoreLib.CentraleLIB;


namespace CoreLib.Connections
{
    public class PacchettoBelmeVio:PacchettoA4
    {
        /// <summary>
        /// Hides the base DST_PC with 100, used here as the source address in the command
        /// constructors and as the base constructor argument.
        /// </summary>
        public new const byte DST_PC = 100;
        
        public int StartAddress
        {
            get
            {
                // Reads bytes 0 to 2 big-endian, e.g. 0x01, 0x02, 0x03 gives 0x010203 = 66051; -1
                // is returned when fewer than three bytes are present.
                if (data.Length > 2)
                    return (data[0] << 16) +
                        (data[1] << 8) +
                        data[2];
                else return -1;
            }
        }
        public byte[] Data
        {
            get
            {
                // Everything after the 3-byte address, as a copy; an empty array is returned when
                // no full address is present.
                if (data.Length > 2)
                {
                    byte[] return_data = new byte[data.Length - 3];
                    Array.Copy(data, 3, return_data, 0, return_data.Length);
                    return return_data;
                }
                else return new byte[0];
            }
        }
        public void SwapSrcDst()
        {
            byte tmp = src;
            src = dst;
            dst = tmp;
        }
        /// <summary>
        /// Crea un pacchetto vuoto
        /// </summary>
        public PacchettoBelmeVio()
            :base(DST_PC)
        {
            
        }
        public PacchettoBelmeVio(PacchettoA4 pusb)
            :base(DST_PC)
        {
            cmd = pusb.Cmd;
            data = pusb.Data;
            dst = pusb.Dst;
            len = pusb.Len;
            src = pusb.Src;
            // syn is always set to 0x16, whatever the source packet held.
            syn = 0x16;

        }

        /// <summary>
        /// Crea un pacchetto con comando WRITE_BELMEVIO
        /// </summary>
        /// <param name="dst"></param>
        /// <param name="address"></param>
        /// <param name="data"></param>
        public PacchettoBelmeVio(byte dst, int address, byte[] data)
            :base(dst,CmdCode.WRITE_BELMEVIO,new byte[0])
        {
            src = DST_PC;
            
            
            // Only the low 24 bits are kept, e.g. address 0x1234567 yields 0x23, 0x45 and 0x67,
            // and the top bits are dropped.
            byte part3 = (byte)((address & 0xFF0000) >> 16);
            byte part2 = (byte)((address & 0xFF00) >> 8);
            byte part1 = (byte)(address & 0xFF);

            this.data=new byte[data.Length+3];
            this.data[0] = part3;
            this.data[1] = part2;
            this.data[2] = part1;

            Array.Copy(data,0,this.data,3,data.Length);
            // Cast to byte, so the value wraps once the payload plus 4 exceeds 255; e.g. 10 data
            // bytes give 13 data bytes and len 14.
            len = (byte)(this.data.Length +1); //+1 per il comando
            // Called after data and len are set, since the CRC covers them.
            SetCRC();
        }
        /// <summary>
        /// Crea un pacchetto con comando di READ BELMEVIO
        /// </summary>
        /// <param name="dst"></param>
        /// <param name="address"></param>
        /// <param name="lenToRead"></param>
        public PacchettoBelmeVio(byte dst, int address, byte lenToRead)
            : base(dst, CmdCode.READ_BELMEVIO, new byte[0])
        {
            src = DST_PC;


            byte part3 = (byte)((address & 0xFF0000) >> 16);
            byte part2 = (byte)((address & 0xFF00) >> 8);
            byte part1 = (byte)(address & 0xFF);

            this.data = new byte[4];
            this.data[0] = part3;
            this.data[1] = part2;
            this.data[2] = part1;
            // Read requests carry the address plus a one-byte count, so data is 4 bytes and len is
            // 5.
            this.data[3] = lenToRead;

            len = (byte)(this.data.Length+1); //+1 per il comando
            SetCRC();
        }

        /// <summary>
        /// Restituisce le informazioni sul tipo di pacchetto
        /// </summary>
        /// <returns></returns>
        public string toDebugString()
        {
            StringBuilder sb= new StringBuilder();
            sb.AppendLine("Start Address: 0x"+StartAddress.ToString("X6"));
            sb.AppendLine("Data Len: 0x"+len.ToString("X4") +" [" + len + "]");
            sb.AppendLine("Data Total Len (addr + cmd + data) : 0x" + len.ToString("X4") + " [" + len + "]");
            sb.AppendLine("Hex value: "+BitConverter.ToString( this.ToByteArray() ));

            return sb.ToString();
        }


        /// <summary>
        /// Crea un istanza della classe Pacchetto a partire da un array di byte.
        /// Prima di creare l'istanza calcola il CRC per verificare che il pacchetto sia valido.
        /// Restituisce un pacchetto vuoto se il pacchetto non è valido
        /// </summary>
        /// <param name="pack"></param>
        /// <returns></returns>
        public static PacchettoBelmeVio FromByteArray(byte[] pack,out ReciveStatus reciveInfo)
        {
          

     
            
            // 7 bytes is the minimum: a 5-byte header (dst, syn, src, len, cmd) plus 2 CRC bytes.
            if (pack.Length < 7)
            {
                
                reciveInfo = ReciveStatus.BAD_DATA;
                return new PacchettoBelmeVio();
            }
            PacchettoBelmeVio p = new PacchettoBelmeVio();
            p.dst = pack[0];
            p.syn = pack[1];
            p.src = pack[2];
            p.len = pack[3];
            p.cmd = (CmdCode)pack[4];
            p.data = new byte[pack.Length - 7];
            // len must equal the data length plus the command byte, e.g. a 12-byte array has 5
            // data bytes and must declare len 6; on mismatch an empty packet is returned.
            if (p.len != p.data.Length + 1 || p.len < 0)
            {
                reciveInfo = ReciveStatus.BAD_DATA;
                return new PacchettoBelmeVio();
            }

            for (int dat = 0; dat < p.len - 1; dat++) p.data[dat] = pack[5 + dat];
            p.crc_h = pack[pack.Length - 2];
            p.crc_l = pack[pack.Length - 1];


            if (!p.CheckCRC())
            {
                reciveInfo =ReciveStatus.CRC_ERROR;
                // On a CRC mismatch the parsed packet is still returned, with CRC_ERROR, so the
                // caller can inspect it.
                return p;
            }

            reciveInfo = ReciveStatus.OK;
            return p;
            
        }
    }
}
