/*
 * Defines an 8-bit BITMAP_N and static helpers that move strings in and out of fixed-length byte
 * fields. The fields can hold filtered character text, a four-byte dotted address, or digits
 * packed two per byte as nibbles. Readers take a byte array and return a string. Writers fill the
 * caller's array in place, never resize it, and pad any unused tail. The BITMAP8[] overloads work
 * through a scratch byte array and IntValue. Both text families route values of 128 and above
 * through the GreekToAscii and AsciiToGreek table pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using QSoft;
using static CoreLib.Class.Utils;

namespace CoreLib.EEProm
{
    public class BITMAP8 : BITMAP_N
    {
        public BITMAP8()
            : base(8)
        { }
        public BITMAP8(string nome, string descrizione)
            :base(8, nome, descrizione)
        { }

        #region static methods
        /// <summary>
        /// Builds n new instances named nome.[i] with empty descriptions. For example, nome "X"
        /// with n 3 gives "X.[0]", "X.[1]" and "X.[2]". An n of 0 returns an empty array.
        /// </summary>
        public static BITMAP8[] GetBitmap8Array(string nome, int n)
        {
            BITMAP8[] bitmaps = new BITMAP8[n];
            for (int i=0; i<n; i++)
                bitmaps[i] = new BITMAP8(nome + ".[" + i + "]", "");
            return bitmaps;
        }
        /// <summary>
        /// Unlike the 16, 32 and 64 versions, this returns a jagged array. All n rows of length m
        /// are allocated in a first pass and then filled, with element [i][j] named nome.[i].[j].
        /// </summary>
        public static BITMAP8[][] GetBitmap8Matrix(string nome, int n, int m)
        {
            BITMAP8[][] bitmaps = new BITMAP8[n][];
            for (int i = 0; i < n; i++)
                bitmaps[i] = new BITMAP8[m];

            for (int i=0; i<n; i++)
                for (int j=0; j<m; j++)
                    bitmaps[i][j] = new BITMAP8(nome + ".[" + i + "].[" + j + "]", "");
            return bitmaps;
        }
        public static string GetAsciiString(BITMAP8[] buff)
        {
            List<byte> bb = new List<byte>();
            foreach (BITMAP8 bit in buff)
            {
                // The cast keeps only the low byte of IntValue, and the bytes are then decoded
                // with the full filter rather than digits only.
                bb.Add((byte)bit.IntValue);
            }
            return GetAsciiString(bb.ToArray(), false);
        }
        /// <summary>
        /// Decodes left to right and stops at the first 0 byte, so the rest of the field is
        /// ignored. Bytes that pass no test are skipped rather than replaced, so the output can be
        /// shorter than the field. A null buff gives an empty string.
        /// </summary>
        public static string GetAsciiString(byte[] buff, bool only_num)
        {
            StringBuilder sb = new StringBuilder();
            if (buff != null)
            {
                int l = buff.Length;
                for (int i = 0; i < l; i++)
                {
                    int ch = buff[i];
                    if (ch == 0)
                        break;

                    if (only_num)
                    {
                        if(char.IsNumber((char)ch)) sb.Append((char)ch);
                    }
                    else if (ch >= 65 && ch <= 90 || ch >= 45 && ch <= 57 && ch != 47 || ch >= 95 && ch <= 122 && ch != 96
                            || ch == 0x8 || ch == 0x20 || ch == 0x40)
                    {
                        sb.Append((char)ch);
                    }
                    else if (ch >= 128)
                    {
                        // GreekToAscii returns -1 for unlisted codes, so such bytes add nothing.
                        int ch_greek = GreekToAscii(ch);
                        if (ch_greek > 0) sb.Append((char)ch_greek);
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Encodes into a scratch array of buff's length and then copies each byte into IntValue in
        /// order. The length of buff therefore caps the text, and unused elements end as 0. buff
        /// must not be null, because its Length is read before any check.
        /// </summary>
        public static void SetAsciiString(BITMAP8[] buff, string text)
        {
            byte[] bb = new byte[buff.Length];

            SetAsciiString(bb, text, false);

            int i = 0;
            foreach (BITMAP8 bit in buff)
                bit.IntValue = bb[i++];
        }

        /// <summary>
        /// Writes accepted characters from index 0 onward. Rejected characters are skipped, so
        /// later ones move up, and characters past the end are dropped. The remaining tail is
        /// zero-filled, which matches the 0 that GetAsciiString stops at. For example, "A/B" in a
        /// 4-byte buffer gives 'A', 'B', 0, 0, because 47 fails the filter.
        /// </summary>
        public static void SetAsciiString(byte[] buff, string text, bool only_num)
        {
            if (buff != null)
            {
                int i = 0;
                foreach (char k in text)
                {
                    if (buff.Length > i)
                    {
                        if (only_num)
                        {
                            if (Char.IsNumber(k))
                                buff[i++] = (byte)k;
                        }
                        else if (k >= 65 && k <= 90 || k >= 45 && k <= 57 && k != 47 || k >= 95 && k <= 122 && k != 96
                            || k == 0x8 || k == 0x20 || k == 0x40)
                        {
                            buff[i++] = (byte)k;
                        }
                        else if (k >= 128)
                        {
                            // AsciiToGreek returns -1 for an unmapped char, which is then skipped;
                            // results below 128 are stored as they are.
                            int k_greek = AsciiToGreek(k);
                            if (k_greek > 0) buff[i++] = (byte)k_greek;
                        }
                    }
                }
                while (i < buff.Length) buff[i++] = 0;
            }
        }

        /// <summary>
        /// Unlike GetAsciiString, this does not stop at 0: every byte is examined, and 0 bytes fail
        /// every test and are dropped. The printable test covers 0x21-0x7E plus 8 and space, a
        /// wider set than GetAsciiString keeps. With allow_quote false, the bytes 0x22 and 0x27 are
        /// also left out.
        /// </summary>
        public static string GetXWAsciiString(byte[] buff, bool only_num, bool allow_quote)
        {
            StringBuilder sb = new StringBuilder();
            if (buff != null)
            {
                int l = buff.Length;
                for (int i = 0; i < l; i++)
                {
                    int ch = buff[i];
                    if (only_num)
                    {
                        if (char.IsNumber((char)ch)) sb.Append((char)ch);
                    }
                    else if (ch >= 0x21 && ch <= 0x7e
                            || ch == 0x8 || ch == 0x20 || ch == 0x40)
                    {
                        if (allow_quote || (ch != 0x22 && ch != 0x27))
                        {
                            sb.Append((char)ch);
                        }
                    }
                    else if (ch >= 128)
                    {
                        int ch_greek = GreekToAscii(ch);
                        if (ch_greek > 0) sb.Append((char)ch_greek);
                    }
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Uses the same filter as GetXWAsciiString but pads the tail with 0x20 instead of 0. A
        /// short text therefore reads back with trailing spaces: "ab" in a 4-byte buffer becomes
        /// 'a', 'b', 0x20, 0x20 and returns as "ab  ".
        /// </summary>
        public static void SetXWAsciiString(byte[] buff, string text, bool only_num, bool allow_quote)
        {
            if (buff != null)
            {
                int i = 0;
                foreach (char k in text)
                {
                    if (buff.Length > i)
                    {
                        if (only_num)
                        {
                            if (Char.IsNumber(k))
                                buff[i++] = (byte)k;
                        }
                        else if (k >= 0x21 && k <= 0x7e || k == 0x8 || k == 0x20 || k == 0x40)
                        {
                            if (allow_quote || (k != 0x22 && k != 0x27)) 
                                buff[i++] = (byte)k;
                        }
                        else if (k >= 128)
                        {
                            int k_greek = AsciiToGreek(k);
                            if (k_greek > 0) buff[i++] = (byte)k_greek;
                        }
                    }
                }
                while (i < buff.Length) buff[i++] = 0x20;
            }
        }
        /// <summary>
        /// Formats the first four bytes in decimal, joined by dots, and ignores any bytes after
        /// them. Fewer than four bytes give an empty string. buff must not be null.
        /// </summary>
        public static string GetIP4AddressString(byte[] buff)
        {
            string s = "";
            if (buff.Length >= 4)
                for (int i=0; i<4; i++)
                {
                    if (i > 0) s += ".";
                    s += buff[i];
                }
            return s;
        }

        /// <summary>
        /// Needs exactly four dot-separated parts; otherwise it returns false and leaves buff
        /// unchanged. buff must hold at least 4 bytes. Each part goes through QConvert.GetIntOrZero
        /// and is cast to byte, so in the default unchecked context only its low 8 bits are stored.
        /// </summary>
        public static bool SetIP4AddressString(byte[] buff, string ip)
        {
            string[] a = ip.Split('.');
            if (a.Length == 4)
            {
                buff[0] = (byte)QConvert.GetIntOrZero(a[0]);
                buff[1] = (byte)QConvert.GetIntOrZero(a[1]);
                buff[2] = (byte)QConvert.GetIntOrZero(a[2]);
                buff[3] = (byte)QConvert.GetIntOrZero(a[3]);
                return true;
            }
            return false;
        }


        /// <summary>
        /// Emits two characters per byte, n1 then n2. Nibbles 0-9 become digits, 10 'P', 11 'W', 12
        /// '*', 13 '#', and 14 or 15 a space. For a non-null buff the string is therefore exactly
        /// twice buff's length, and the 'F' padding from SetNibbleTelefono reads back as spaces.
        /// </summary>
        public static string GetNibbleTelefono(byte[] buff)
        {
            StringBuilder sb = new StringBuilder();
            if (buff != null)
            {
                int l = buff.Length;
                for (int i = 0; i < l; i++)
                {
                    byte b = buff[i];
                    byte n1, n2;
                    NIBBLE.GetNibble(b, out n2, out n1);

                    if (n1 >= 0 && n1 <= 9) sb.Append((char)(n1 + '0'));
                    else if (n1 == 11) sb.Append('W');
                    else if (n1 == 10) sb.Append('P');
                    else if (n1 == 12) sb.Append('*');
                    else if (n1 == 13) sb.Append('#');
                    else sb.Append(' ');

                    if (n2 >= 0 && n2 <= 9) sb.Append((char)(n2 + '0'));
                    else if (n2 == 11) sb.Append('W');
                    else if (n2 == 10) sb.Append('P');
                    else if (n2 == 12) sb.Append('*');
                    else if (n2 == 13) sb.Append('#');
                    else sb.Append(' ');
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Pads the text with 'F' to twice the buffer length, and 'F' encodes nibble 15. For
        /// example, "12" in a 2-byte buffer becomes "12FF". The pairs are packed as SetNibble(n2,
        /// n1), with the first character in n1. 'P', 'W', '*' and '#' are read back as
        /// GetNibbleTelefono writes them; characters beyond the buffer are dropped.
        /// </summary>
        public static void SetNibbleTelefono(byte[] buff, string text)
        {
            if (buff != null)
            {
                int l = buff.Length * 2;
                // Only the trimmed text is padded. If it is already longer than two characters per
                // byte, PadRight adds nothing and the j < buff.Length bound drops the excess.
                text = text.Trim().PadRight(l, 'F');

                int j = 0;
                // A character that is neither a phone symbol nor uppercase 'F' (such as space, '-'
                // or lowercase 'f') is skipped. If it follows a first nibble, that nibble is
                // stored with n2 = 0. For example, "1-2" in a 1-byte buffer becomes SetNibble(0,
                // 1), and the '2' is dropped because j has reached buff.Length.
                for (int i = 0; i < text.Length && j < buff.Length; i++)
                    if (NibbleTelefono(text[i]) >= 0)
                    {
                        byte n1 = (byte)NibbleTelefono(text[i]);
                        byte n2 = 0;

                        // A pair is consumed only if the next character is a phone symbol or 'F';
                        // otherwise n2 stays 0 and that character is handled on the next pass.
                        if (i + 1 < text.Length && NibbleTelefono(text[i + 1]) >= 0)
                            n2 = (byte)NibbleTelefono(text[++i]);
                        else if ((i + 1 < text.Length) && text[i+1] == 'F')
                        {
                            n2 = 15;
                            i++;
                        }
                        buff[j++] = NIBBLE.SetNibble(n2, n1);
                    }
                    else if (text[i] == 'F')
                    {
                        byte n1 = 15;
                        byte n2 = 0;

                        if (i + 1 < text.Length && NibbleTelefono(text[i + 1]) >= 0)
                            n2 = (byte)NibbleTelefono(text[++i]);
                        else if (i + 1 < text.Length && text[i + 1] == 'F')
                        {
                            n2 = 15;
                            i++;
                        }
                        buff[j++] = NIBBLE.SetNibble(n2, n1);
                    }
            }
        }
        /// <summary>
        /// The nibble of a digit, or of 'P', 'W', '*' and '#' (10 to 13) as GetNibbleTelefono
        /// prints them; -1 for any other character.
        /// </summary>
        private static int NibbleTelefono(char c)
        {
            if (Char.IsNumber(c)) return c - '0';
            // Only uppercase 'P' and 'W' match, so lowercase letters give -1.
            int k = "PW*#".IndexOf(c);
            return k < 0 ? -1 : 10 + k;
        }
        /// <summary>
        /// Works like GetNibbleTelefono but prints only digits, 'P' (10) and 'W' (11). Nibbles
        /// 12-15 produce no character, so the 0xFF fill and the 15 that SetNibbleCode writes for
        /// '*' and '#' disappear, and the string can be shorter than twice buff's length.
        /// </summary>
        public static string GetNibbleCode(byte[] buff)
        {
            StringBuilder sb = new StringBuilder();
            if (buff != null)
            {
                int l = buff.Length;
                for (int i = 0; i < l; i++)
                {
                    byte b = buff[i];
                    byte n1, n2;
                    NIBBLE.GetNibble(b, out n2, out n1);

                    if (n1 >= 0 && n1 <= 9) sb.Append((char)(n1 + '0'));
                    if (n1 == 11) sb.Append('W');
                    if (n1 == 10) sb.Append('P');

                    if (n2 >= 0 && n2 <= 9) sb.Append((char)(n2 + '0'));
                    if (n2 == 11) sb.Append('W');
                    if (n2 == 10) sb.Append('P');
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// First sets every byte to 0xFF so unused nibbles read 15, then packs accepted characters
        /// two per byte, the first in n1. Accepted characters are digits, 'P'/'p', 'W'/'w', '*' and
        /// '#', with '*' and '#' both stored as 15. Any other character is skipped; if it follows a
        /// first nibble, n2 stays 0x0F. For example, "1-2" in a 2-byte buffer gives SetNibble(15,
        /// 1) and SetNibble(15, 2).
        /// </summary>
        public static void SetNibbleCode(byte[] buff, string text)
        {
            if (buff != null)
            {
                for (int i = 0; i < buff.Length; i++)
                    buff[i] = 0xff;

                int ix = 0;
                for (int i = 0; i < text.Length; i++)
                    if ( Char.IsNumber(text[i]) || text[i] == 'W' || text[i] == 'w' ||  text[i] == 'P' ||  text[i] == 'p' ||  text[i] == '*' || text[i] == '#')
                    {
                        byte n1 = 0x0F;
                             if (Char.IsNumber(text[i])) n1 = (byte)(text[i] - '0');
                        else if(text[i] == 'W' || text[i] == 'w') n1 = 11;
                        else if(text[i] == 'P' || text[i] == 'p') n1 = 10;
                        else if(text[i] == '*') n1 = 15;
                        else if (text[i] == '#') n1 = 15;
                        else if (Char.IsNumber(text[i])) n1 = (byte)(text[i] - '0');

                        byte n2 = 0x0F;
                        if (i + 1 < text.Length && (Char.IsNumber(text[i + 1]) || text[i + 1] == 'W' || text[i + 1] == 'w' || text[i + 1] == 'P' || text[i + 1] == 'p' || text[i+1] == '*'|| text[i+1] == '#'))
                        {
                            i++;
                                 if (Char.IsNumber(text[i])) n2 = (byte)(text[i] - '0');
                            else if (text[i] == 'W' || text[i] == 'w') n2 = 11;
                            else if (text[i] == 'P' || text[i] == 'p') n2 = 10;
                            else if (text[i] == '*') n2 = 15;
                            else if (text[i] == '#') n2 =15 ;
                        }

                        // Pairs that would need a byte past the end are still parsed but
                        // discarded.
                        if (ix < buff.Length)
                            buff[ix++] = NIBBLE.SetNibble(n2, n1);
                    }
            }

        }

        /// <summary>
        /// Maps a stored byte to a char value, returned as an int because Convert.ToChar's char
        /// widens back to int. Every byte not listed gives -1, including 219, which breaks out of
        /// the switch. Callers append only results above 0.
        /// </summary>
        public static int GreekToAscii(int c)
        {
            switch (c)
            {
                case 212: return (Convert.ToChar(915));
                case 213: return (Convert.ToChar(916));
                case 214: return (Convert.ToChar(920));
                case 215: return (Convert.ToChar(923));
                case 216: return (Convert.ToChar(926));
                case 217: return (Convert.ToChar(928));
                case 218: return (Convert.ToChar(931));
                case 220: return (Convert.ToChar(934));
                case 221: return (Convert.ToChar(936));
                case 222: return (Convert.ToChar(937));
                case 223: return (Convert.ToChar(945));
                case 224: return (Convert.ToChar(946));
                case 225: return (Convert.ToChar(947));
                case 226: return (Convert.ToChar(948));
                case 227: return (Convert.ToChar(949));
                case 228: return (Convert.ToChar(950));
                case 229: return (Convert.ToChar(951));
                case 230: return (Convert.ToChar(952));
                case 231: return (Convert.ToChar(953));
                case 232: return (Convert.ToChar(954));
                case 233: return (Convert.ToChar(955));
                case 234: return (Convert.ToChar(956));
                case 235: return (Convert.ToChar(957));
                case 236: return (Convert.ToChar(958));
                case 237: return (Convert.ToChar(960));
                case 238: return (Convert.ToChar(961));
                case 239: return (Convert.ToChar(963));
                case 240: return (Convert.ToChar(964));
                case 241: return (Convert.ToChar(965));
                case 174: return (Convert.ToChar(966));
                case 242: return (Convert.ToChar(967));
                case 243: return (Convert.ToChar(968));
                case 244: return (Convert.ToChar(969));
                case 219: break;
            }
            return -1;
        }
        /// <summary>
        /// Reverse lookup from a char value to a stored byte; unlisted chars give -1 and the
        /// writers skip them. Some results are below 128, and those bytes are read back by the
        /// printable-range tests rather than by GreekToAscii. Every other result is a byte that
        /// GreekToAscii maps back to the same char.
        /// </summary>
        public static int AsciiToGreek(int c)
        {
            switch (c)
            {
                case 913: return 65;
                case 914: return 66;
                case 915: return 212;
                case 916: return 213;
                case 917: return 69;
                case 918: return 90;
                case 919: return 72;
                case 920: return 214;
                case 921: return 73;
                case 922: return 75;
                case 923: return 215;
                case 924: return 77;
                case 925: return 78;
                case 926: return 216;
                case 927: return 79;
                case 928: return 217;
                case 929: return 80;
                case 931: return 218;
                case 932: return 84;
                case 933: return 89;
                case 934: return 220;
                case 935: return 88;
                case 936: return 221;
                case 937: return 222;
                case 945: return 223;
                case 946: return 224;
                case 947: return 225;
                case 948: return 226;
                case 949: return 227;
                case 950: return 228;
                case 951: return 229;
                case 952: return 230;
                case 953: return 231;
                case 954: return 232;
                case 955: return 233;
                case 956: return 234;
                case 957: return 235;
                case 958: return 236;
                case 959: return 111;
                case 960: return 237;
                case 961: return 238;
                case 963: return 239;
                case 964: return 240;
                case 965: return 241;
                case 966: return 174;
                case 967: return 242;
                case 968: return 243;
                case 969: return 244;
            }
            return -1;
        }
        #endregion
    }
}
