/*
 * Builds, serializes and parses framed packets laid out as destination, sync, source, length,
 * command, payload and two CRC bytes. Factory methods assemble payloads and pass them to the main
 * constructor, which copies and truncates the data and computes the CRC. ToByteArray recomputes
 * the CRC before emitting a frame, and FromByteArray reverses it, checking length and CRC before
 * returning a packet. SetCRC and CheckCRC run _crc_calc over the frame without its CRC bytes, and
 * GetA4CRC applies the same step to any byte range.
 */
using System;

namespace CoreLib.Connections
{
    public class PacchettoA4
    {
        /// <summary>
        /// Leaves syn, src and cmd at zero and len at 0. With len 0 the CRC-free frame would be 4
        /// bytes, below the 5-byte header, so ToByteArray returns an empty array and the CRC comes
        /// out 0. FromByteArray starts from this and then overwrites every field.
        /// </summary>
        public PacchettoA4(byte dst)
        {
            this.dst = dst;
            this.len = 0;
            this.data = null;
            SetCRC();
        }

        /// <summary>
        /// Several names share a value: each ASK_/GET_ pair, BChunk with WRITE_BELMEVIO (0x08), and
        /// ReqRead with READ_BELMEVIO (0x38). A command cast from a received byte therefore cannot
        /// tell those names apart.
        /// </summary>
        public enum CmdCode : byte
        {
            // dati comuni alle versioni
            NULL = 0x00,
            ASK = 0x61,
            ACK = 0x10,
            NACK = 0x11,
            ReqBCRC = 0x05,
            ReqGCRC = 0x01,
            DataBCRC = 0x06,
            DataGCRC = 0x02,
            BChunk = 0x08,
            EndOp = 0x54,
            DataInfo = 0x0f,
            DataInfoPC = 0x1f,
            ReqALL = 0x12,
            ReqRead = 0x38,
            WRITE_BELMEVIO = 0x08,
            READ_BELMEVIO = 0x38,
            CmdBYE = 0x99,
            Req_CBACK = 0x03,
            Cmd_UserArea = 0x15,
            Cmd_No_Ovr_Area = 0x16,
            LOGIN = 0x51,
            LOGOUT = 0x52,
            CHANGE_SETT = 0x53,

            // FIRE
            ASK_ZONE_EST = 0x2e,
            GET_ZONE_EST = 0x2e,
            ASK_SETTORI_EST = 0x2d,
            GET_SETTORI_EST = 0x2d,
            ASK_USCITE_EST = 0x29,
            GET_USCITE_EST = 0x29,
            ASK_SISTEMA_EST = 0x80,
            GET_SISTEMA_EST = 0x80,

            SET_ESCLUSIONE_ZONA = 0x44,
            SET_STATO_SETT = 0x45,
            SET_STATO_OC = 0x46,

            ASK_MEMORY_DUMP = 0x89,
            GET_MEMORY_DUMP = 0x89,

            // Multim
            CC_CMD = 0x70,
            CC_DAT = 0x71,
            CC_DAT_PERS = 0x72,
            CC_DAT_PERS_DIR = 0x73,
            CC_DAT_READ_F = 0x74,
            CC_DAT_READ_P = 0x75,

            ASK_SCALE = 0xA0,
            GET_SCALE = 0xA0,
            ASK_SCALE2 = 0xC9,
            GET_SCALE2 = 0xC9,

            SET_DATE_TIME = 0xC1,

            ASK_DATE_TIME = 0xC5,
            GET_DATE_TIME = 0xC5,

            ASK_SIGNAL = 0xA1,
            GET_SIGNAL = 0xA1,

            ASK_LEVEL = 0xA2,
            GET_LEVEL = 0xA2,

            SET_LEVEL = 0xC0,

            SET_CONFIG_SERB = 0xCC,
            SET_ACCOUNT = 0xCD,

            ASK_TP = 0xA5,
            GET_TP = 0xA5,

            ASK_TEMP = 0xA6,
            GET_TEMP = 0xA6,

            ASK_COMP = 0xA7,
            GET_COMP = 0xA7,

            ASK_STATUS = 0xA9,

            ASK_VALUE = 0xC8,
            GET_VALUE = 0xC8,

            ASK_TYPE = 0xAA,
            GET_TYPE = 0xAA,

            ASK_OUTPUTS = 0xA8,
            GET_OUTPUTS = 0xA8,

            ASK_PWSP = 0xAB,
            GET_PWSP = 0xAB,

            ASK_REC_LIST = 0xA3,
            GET_REC_LIST = 0xA3,

            ASK_RECORD = 0xA4,
            GET_RECORD = 0xA4,

            ASK_SAMPLE_LIST = 0xAC,
            GET_SAMPLE_LIST = 0xAC,

            ASK_SAMPLE = 0xAD,
            GET_SAMPLE = 0xAD,

            DELETE_SAMPLE = 0xC3,

            DELETE_LIBRARY = 0xCF,

            COPY_TO_SAMPLE = 0xC2,
            
            SET_ALARM_MODE = 0xCA,
            ASK_ALARM_MODE = 0xAE,
            GET_ALARM_MODE = 0xAE,

            ASK_CURRENT = 0xD8,
            GET_CURRENT = 0xD8,

            ASK_DEVICES_LIST = 0xD7,
            GET_DEVICES_LIST = 0xD7
        }

        public enum SubCmd : byte
        {
            // Controller Cloud
            _CC_CMD_ERASE_0_47 = 2,
            _CC_CMD_PAGEP = 1,
            _C_CMD_WRITE = 3,

            _CC_CMD_PERS_ERASE_48_63 = 0x11,
            _CC_CMD_PERS_GDIR = 0x21,
            _CC_CMD_PERS_SETUP = 0x12,
            _CC_CMD_PERS_STOP = 0x13,

            _CC_CMD_ERASE_F2 = 0x41,
            CC_CMD_WRITE_F2 = 0x42,

            _CC_CMD_ERASE_4M = 0x04,
            _CC_CMD_WRITE_4M = 0x05,

            // MULTIM

            _SET_ALARM_MODE_NORMAL_MODE = 0x00,
            _SET_ALARM_MODE_ALARM_IDENTIFY_MODE = 0xAA
        }

        /// <summary>
        /// Largest payload one packet carries, so len, which also counts the command byte, tops out
        /// at 57.
        /// </summary>
        public const byte MAX_DATA_LEN = 56;

        /// <summary>
        /// Fields follow frame order. Because len counts the command byte plus the payload, the
        /// payload holds len - 1 bytes and a full frame is len + 6 bytes.
        /// </summary>
        protected byte dst;
        protected byte syn;
        protected byte src;
        protected byte len;
        protected CmdCode cmd;
        protected byte[] data;
        protected byte crc_h;
        protected byte crc_l;

        /// <summary>
        /// Outgoing packets always get the fixed syn and src bytes. A payload over 56 bytes is cut
        /// to its first 56: 60 bytes in gives len 57, and the last 4 are dropped. The input is
        /// copied, so later caller changes don't reach the packet. Calling with no data gives an
        /// empty array and len 1, and null also gives len 1, both producing a 7-byte frame.
        /// </summary>
        public PacchettoA4(byte dst, CmdCode cmd, params byte[] data)
        {
            this.dst = dst;
            syn = 0x16;
            src = 0x30;
            if (data != null)
            {
                if (data.Length > MAX_DATA_LEN)
                    len = (MAX_DATA_LEN + 1);
                else

                    len = (byte)(data.Length + 1);

                this.data = new byte[len - 1];
                for (int c = 0; c < len - 1; c++)
                {
                    this.data[c] = data[c];
                }
            }
            else
            {
                this.len = 1;
                this.data = null;
            }
            this.cmd = cmd;

            SetCRC();
        }

        /// <summary>
        /// Caps len at 57 and runs the CRC over the frame without CRC bytes, so header and command
        /// are covered, not just the payload. The 16-bit result is split into crc_h and crc_l.
        /// </summary>
        protected void SetCRC()
        {
            if (len < 0) len = 0;
            if (len > 57) len = 57;

            ushort crc = 0x0000;
            byte[] data = ToByteArray(false);

            for (int i = 0; i < data.Length; i++)
                crc = _crc_calc(crc, data[i]);
            crc_h = (byte)(crc >> 8);
            crc_l = (byte)(crc & 0x0ff);
        }

        /// <summary>
        /// Repeats SetCRC's computation but compares against the stored bytes instead of
        /// overwriting them. FromByteArray depends on this to check a received frame.
        /// </summary>
        protected bool CheckCRC()
        {
            ushort crc = 0x0000;
            byte[] data = ToByteArray(false);
            for (int i = 0; i < data.Length; i++)
                crc = _crc_calc(crc, data[i]);
            byte calc_hi = (byte)(crc >> 8);
            byte calc_lo = (byte)(crc & 0x0ff);
            if (calc_hi == crc_h && calc_lo == crc_l)
                return true;
            return false;
        }

        /// <summary>
        /// Indexes outside data are skipped instead of throwing: start -2 and len 4 over a 3-byte
        /// array process only indexes 0 and 1. With start 0 and len equal to frame length minus 2,
        /// it matches the CRC stored in that frame.
        /// </summary>
        public static ushort GetA4CRC(byte[] data, int start, int len)
        {
            ushort crc = 0;
            for (int i = start; i < start + len; i++)
            {
                if (i >= 0 && i < data.Length)
                    crc = _crc_calc(crc, data[i]);
            }
            return crc;
        }

        /// <summary>
        /// Folds one byte into the running value. A is the old high byte XOR the input byte, and
        /// shifted copies of A are mixed into the old low byte to form L, which becomes the new
        /// high byte. H, built from A alone, becomes the new low byte.
        /// </summary>
        private static ushort _crc_calc(ushort crc, byte dato)
        {
            byte L, H;
            byte A = (byte)((crc >> 8) ^ dato);

            L = (byte)(((crc & 0x0ff) ^ (A << 4)) ^ (A >> 3) ^ (A >> 7) ^ (A & 0xf0));
            H = (byte)(A ^ (A >> 4) ^ ((byte)(A << 5)) ^ ((byte)((A << 1) & 0xe0)));
            return (ushort)((L << 8) | H);
        }

        /// <summary>
        /// Full frame with CRC as hex pairs separated by hyphens. The CRC is recomputed as a side
        /// effect.
        /// </summary>
        public string  toDataByteString()
        {
            return BitConverter.ToString(ToByteArray());
        }


        #region classi

        public static PacchettoA4 NULL(byte dst)
        {
            return new PacchettoA4(dst, CmdCode.NULL, new byte[0]);
        }

        public static PacchettoA4 ACK(byte dst)
        {
            return new PacchettoA4(dst, CmdCode.ACK, new byte[0]);
        }

        public static PacchettoA4 NACK(byte dst)
        {
            return new PacchettoA4(dst, CmdCode.NACK, new byte[0]);
        }

        public static PacchettoA4 ReqBCRC(byte dst, byte iib)
        {
            return new PacchettoA4(dst, CmdCode.ReqBCRC, new byte[] { iib });
        }

        public static PacchettoA4 ReqALL(byte dst)
        {
            return new PacchettoA4(dst, CmdCode.ReqALL, new byte[0]);
        }

        /// <summary>
        /// Payload starts with a 3-byte big-endian address, then len bytes copied from data at
        /// start. Address 0x012345 gives 01 23 45, and bits above 23 are dropped. The constructor
        /// keeps 56 payload bytes, so at most 53 chunk bytes reach the frame, and data must hold
        /// start + len bytes.
        /// </summary>
        public static PacchettoA4 BChunk(byte dst, int address, byte[] data, int start, int len)
        {
            byte addr_h = (byte)((address & 0x0FF0000) >> 16);
            byte addr_h_l = (byte)((address & 0x0FF00) >> 8);
            byte addr_l = (byte)(address & 0x0FF);

            byte[] b_data = new byte[len + 3];
            b_data[0] = addr_h;
            b_data[1] = addr_h_l;
            b_data[2] = addr_l;
            for (int c = 0; c < len; c++)
                b_data[c + 3] = data[start + c];
            return new PacchettoA4(dst, CmdCode.BChunk, b_data);
        }

        /// <summary>
        /// Same 3-byte address encoding as BChunk. The requested length is capped at MAX_DATA_LEN,
        /// the most payload one packet carries.
        /// </summary>
        public static PacchettoA4 ReqRead(byte dst, int address, byte len)
        {
            byte addr_h = (byte)((address & 0x0FF0000) >> 16);
            byte addr_h_l = (byte)((address & 0x0FF00) >> 8);
            byte addr_l = (byte)(address & 0x0FF);
            if (len > MAX_DATA_LEN)
                len = MAX_DATA_LEN;

            return new PacchettoA4(dst, CmdCode.ReqRead, new byte[] { addr_h, addr_h_l, addr_l, len });
        }

        /// <summary>
        /// Builds a 36-byte payload: four bytes from version components of the executing assembly,
        /// each cast to byte so values over 255 wrap. Up to 32 auth_data bytes follow; a shorter
        /// array leaves trailing zeros, and bytes beyond 32 are ignored.
        /// </summary>
        public static PacchettoA4 DataInfoPC(byte dst, byte[] auth_data)

        {
            System.Reflection.Assembly assembly;
            System.Reflection.AssemblyName assemblyName;

            assembly = System.Reflection.Assembly.GetExecutingAssembly();
            assemblyName = assembly.GetName();


            byte[] b_data = new byte[36]; // 4+ 32

            b_data[0] = (byte)assemblyName.Version.Major;   // Firware Version
            b_data[1] = (byte)assemblyName.Version.MajorRevision; // Firmware Release

            b_data[2] = (byte)assemblyName.Version.Minor; // Firmware Hiden fix
            b_data[3] = (byte)assemblyName.Version.MinorRevision; // NRQ NRB


            for (int c = 0; c < 32 && c < auth_data.Length; c++)
                b_data[c + 4] = auth_data[c];
            return new PacchettoA4(dst, CmdCode.DataInfoPC, b_data);
        }

        public byte Dst { get { return dst; } }

        public byte Src { get { return src; } }

        public CmdCode Cmd { get { return cmd; } }

        /// <summary>
        /// Returns the internal array itself, not a copy. It is null for packets built with null
        /// data.
        /// </summary>
        public byte[] Data { get { return data; } }

        public byte Len { get { return len; } }

        #endregion

        public byte[] ToByteArray()
        {
            return ToByteArray(true);
        }

        /// <summary>
        /// With CRC the frame is 5 header bytes, len - 1 payload bytes and 2 CRC bytes. Without CRC
        /// it is the form fed to the CRC calculation. For len 4 with 3 data bytes, that gives 9
        /// bytes with CRC and 7 without.
        /// </summary>
        public byte[] ToByteArray(bool includiCRC)
        {
            if (includiCRC)
                SetCRC();

            byte[] pack;
            if (includiCRC)
                pack = new byte[5 + 2 + len - 1];
            else
                pack = new byte[5 + len - 1];

            // Without CRC, len 0 gives 4 bytes, too short for the header, so an empty array is
            // returned.
            if (pack.Length >= 5)
            {
                pack[0] = dst;
                pack[1] = syn;
                pack[2] = src;
                pack[3] = len;
                pack[4] = (byte)cmd;
                // Payload bytes missing from data are written as zeros, so the frame always has
                // len - 1 payload bytes.
                for (int c = 0; c < len - 1; c++)
                {
                    if (data != null && data.Length > c)
                        pack[5 + c] = data[c];
                    else
                        pack[5 + c] = 0;
                }
                if (includiCRC)
                {
                    pack[pack.Length - 2] = crc_h;
                    pack[pack.Length - 1] = crc_l;
                }
            }
            else
                return new byte[0];
            return pack;
        }

        /// <summary>
        /// On any failure, returns a NULL packet addressed to the dst argument and sets reciveInfo.
        /// On success, the packet's dst comes from the frame's first byte, and the argument only
        /// seeds the temporary packet.
        /// </summary>
        public static PacchettoA4 FromByteArray(byte dst, byte[] pack, out ReciveStatus reciveInfo)
        {
            // Seven bytes is the minimum: a 5-byte header plus 2 CRC bytes with no payload.
            if (pack.Length < 7)
            {
                reciveInfo = ReciveStatus.BAD_DATA;
                return NULL(dst);
            }
            PacchettoA4 pn = new PacchettoA4(dst);
            pn.dst = pack[0];
            pn.syn = pack[1];
            pn.src = pack[2];
            pn.len = pack[3];
            pn.cmd = (CmdCode)pack[4];
            // Payload size comes from the array length minus header and CRC, and byte 3 must agree
            // with it. A 9-byte array leaves 2 payload bytes, so byte 3 must be 3.
            pn.data = new byte[pack.Length - 5 - 2];
            if (pn.len != (pn.data.Length + 1) || pn.len < 0)
            {
                reciveInfo = ReciveStatus.BAD_DATA;
                return NULL(dst);
            }

            for (int c = 0; c < pn.len - 1; c++)
                pn.data[c] = pack[5 + c];
            pn.crc_h = pack[pack.Length - 2];
            pn.crc_l = pack[pack.Length - 1];
            // The CRC is recomputed over the parsed header and payload and compared with the
            // frame's last two bytes; a mismatch is reported as CRC_ERROR.
            if (!pn.CheckCRC())
            {
                reciveInfo = ReciveStatus.CRC_ERROR;
                return NULL(dst);
            }

            reciveInfo = ReciveStatus.OK;
            return pn;
        }
    }



}
