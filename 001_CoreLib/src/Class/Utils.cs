/*
 * Static helpers: a '#'- and ':'-delimited text form for int-to-bytes dictionaries, small JSON
 * fragment builders, and pixel-level grayscale and resize for bitmaps. Nested types cover combo
 * items, a two-key hashtable, bitmask flags over BITMAP_N and packing two 4-bit values into one
 * byte. Only DHash and FlagContainer keep data, and FlagContainer changes the bitmap it was given.
 */
using System;
using System.Collections.Generic;
using QSoft;
using System.Drawing;

namespace CoreLib.Class
{
    public enum LogLevel
    {
        DEBUG,
        INFO,
        ERROR
    }

    public enum LogSource
    {
        APP,
        MAPREADER,
        SENSOR,
        CONNECTION
    }

    public class Utils
    {
        #region Serializzazione e de di objList con 
        /// <summary>
        /// Writes entries as key:base64 joined by '#', e.g. {1:[0x01,0x02]} gives 1:AQI=. Base64
        /// never contains '#' or ':', so the separators stay unambiguous. A null dictionary gives
        /// an empty string.
        /// </summary>
        public static string DictIntByteArrayToString(Dictionary<int, byte[]> data)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            if (data != null)
            {
                foreach (int key in data.Keys)
                {
                    if (sb.Length > 0) sb.Append("#");
                    sb.Append(key + ":" + Convert.ToBase64String(data[key]));
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Pieces without exactly one ':' are skipped, so an empty string yields an empty
        /// dictionary. Any exception (null input, non-numeric key, bad Base64, repeated key) clears
        /// what was parsed, so the caller gets an empty dictionary rather than a partial one.
        /// </summary>
        public static Dictionary<int, byte[]> DictIntByteArrayFromString(string str)
        {
            Dictionary<int, byte[]> ret = new Dictionary<int, byte[]>();

            try
            {
                string[] dizionari = str.Split('#');
                foreach (string item in dizionari)
                {
                    string[] dati = item.Split(':');
                    if (dati.Length == 2)
                    {
                        ret.Add(int.Parse(dati[0]), Convert.FromBase64String(dati[1]));
                    }
                }
            }
            catch
            {
                ret.Clear();
            }
            return ret;
        }
        #endregion

        #region Utilty funzioni JSON
        public static string ToJSonString(string key, string value)
        {
            // A trailing space follows the closing quote. Control characters are not escaped.
            return "\"" + SafeJSonString(key) + "\": \"" + SafeJSonString(value) + "\" ";
        }

        /// <summary>
        /// The number is written unquoted and without the trailing space that ToJSonString adds,
        /// e.g. ("n", 5) gives "n": 5.
        /// </summary>
        public static string ToJSonInt(string key, int value)
        {
            return "\"" + SafeJSonString(key) + "\": " + value;
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped, so the backslashes added for quotes
        /// are not doubled again. Brackets and braces are removed rather than escaped, e.g. a"b{c}
        /// becomes a\"bc. A null argument throws.
        /// </summary>
        public static string SafeJSonString(string str)
        {
            return str.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("[","").Replace("]","").Replace("{","").Replace("}","");
        }
        #endregion

        #region Conversioni e modifiche alle Immagini e Texturre
        /// <summary>
        /// Each pixel becomes the gray 0.3R + 0.59G + 0.11B truncated to int, e.g. (200,100,50)
        /// gives 124, and the source alpha is dropped. With useTransparent, every pixel matching
        /// the result's top-left gray becomes transparent. The source bitmap is left unchanged.
        /// </summary>
        public static Bitmap ImgToGrayScale(Bitmap image, bool useTransparent = true)
        {
            if (image == null) return null;
            Bitmap bitmap = new Bitmap(image.Width, image.Height);

            for (int i = 0; i < bitmap.Height; i++)
            {
                for (int j = 0; j < bitmap.Width; j++)
                {
                    Color c = image.GetPixel(j, i);
                    int cc = (int)(c.R * 0.3 + c.G * 0.59 + c.B * 0.11);

                    bitmap.SetPixel(j, i, Color.FromArgb(cc, cc, cc));
                }

            }
            if (useTransparent)
            {
                bitmap.MakeTransparent(bitmap.GetPixel(0, 0));
            }
            return bitmap;
        }

        /// <summary>
        /// Stretches the whole source to width by height without keeping the aspect ratio. The
        /// caller owns the returned bitmap. Zero or negative sizes make the Bitmap constructor
        /// throw.
        /// </summary>
        public static Bitmap ResizeBitmap(Bitmap bmp, int width, int height)
        {
            if (bmp == null) return null;
            Bitmap result = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(result))
                g.DrawImage(bmp, 0, 0, width, height);
            return result;
        }
        #endregion

        #region CmbItem
        public class CmbItem {
            //chiave è la chiave che andrà messa nella combo
            //valore è il valore da mostrare nella tendina
            public object chiave;
            public string valore;

            public CmbItem(object chiave, string valore)
            {
                this.chiave = chiave;
                this.valore = valore;
            }

            public override string ToString()
            {
                return valore;
            }
        }
        #endregion

        #region DHash
        /// <summary>
        /// The outer Hashtable maps key_main to an inner Hashtable keyed by key_sub.
        /// </summary>
        public class DHash
        {
            private System.Collections.Hashtable ht_main;

            public DHash()
            {
                ht_main = new System.Collections.Hashtable();
            }

            /// <summary>
            /// The inner table is created on the first use of key_main, and a value already stored
            /// for the same pair is overwritten rather than throwing.
            /// </summary>
            public void Add(object key_main, object key_sub, object value)
            {
                System.Collections.Hashtable ht_sub;
                if (ht_main.Contains(key_main))
                    ht_sub = (System.Collections.Hashtable)ht_main[key_main];
                else
                {
                    ht_sub = new System.Collections.Hashtable();
                    ht_main.Add(key_main, ht_sub);
                }
                //Controllo se va creata
                if (ht_sub.Contains(key_sub))
                    ht_sub[key_sub] = value;
                else
                {
                    ht_sub.Add(key_sub, value);
                }
            }

            /// <summary>
            /// Returns null when either key is absent, which cannot be told apart from a stored
            /// null.
            /// </summary>
            public object Get(object key_main, object key_sub)
            {
                if (ht_main.Contains(key_main))
                {
                    System.Collections.Hashtable ht = (System.Collections.Hashtable)ht_main[key_main];
                    if (ht.Contains(key_sub))
                        return ht[key_sub];
                }
                return null;
            }
        }
        #endregion

        #region FlagContainer
        public class FlagContainer
        {
            public CoreLib.EEProm.BITMAP_N bitmap;
            public CoreLib.EEProm.BITMAP_N flag;
            public string descrizione;

            public FlagContainer(CoreLib.EEProm.BITMAP_N bitmap, CoreLib.EEProm.BITMAP_N flag, string descrizione)
            {
                this.bitmap = bitmap;
                this.flag = flag;
                this.descrizione = descrizione;
            }

            /// <summary>
            /// ORs flag into bitmap and writes the result back with CopyFrom; UnSet does the same
            /// with bitmap AND NOT flag.
            /// </summary>
            public void Set()
            {
                bitmap.CopyFrom(bitmap.GetOR(flag));
            }

            public void Zero()
            {
                bitmap.SetZERO();
            }

            public void UnSet()
            {
                bitmap.CopyFrom(bitmap.GetAND(flag.GetNOT()));
            }

            public bool Uguale()
            {
                return bitmap == flag;
            }

            /// <summary>
            /// Returns true if bitmap shares any set bit with flag, e.g. flag 0x04 and bitmap 0x05.
            /// It returns false if they share none and flag has a nonzero byte, e.g. bitmap 0x01.
            /// An all-zero flag gives true.
            /// </summary>
            public bool Get()
            {
                CoreLib.EEProm.BITMAP_N a = bitmap.GetAND(flag);
                foreach (byte item in a.ToByteArray())
                    if (item > 0) return true;
                foreach (byte item in flag.ToByteArray())
                    if (item > 0) return false;
                return true;
            }

            public override string ToString()
            {
                return descrizione;
            }
        }
        #endregion

        #region Gestione NIBBLE
        public class NIBBLE
        {
			/// <summary>
			/// Values above 15 are replaced (a by 0, b by 15). Then a goes to the high nibble and b
			/// to the low one, e.g. (3, 10) gives 0x3A = 58.
			/// </summary>
			public static byte SetNibble(byte a, byte b)
			{
				if (a < 0 || a > 15) a = 0;
				if (b < 0 || b > 15) b = 15;
				return (byte)((a << 4) + b);
			}

			/// <summary>
			/// Reverses SetNibble: 58 splits into a = 3 and b = 10.
			/// </summary>
			public static void GetNibble(byte nibble, out byte a, out byte b)
			{
				a = (byte)(nibble >> 4);
				b = (byte)(nibble & 15);
			}
        }
        #endregion
    }
}
