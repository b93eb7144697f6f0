/*
 * Models a non-volatile byte image as an ordered list of field bitmaps that a derived class
 * registers through the Append overloads, each placing the next bitmap at the current end of the
 * image. ToByteArray writes the bitmaps in that order, and FromByteArray, LoadFromFile and
 * FromBase64String refill them in the same order, so the order of Append calls fixes the layout.
 * CRCs are computed on the serialized bytes. Touch and sensor data live apart from the bitmaps, in
 * dictionaries keyed by index, and decoding them is left to the derived class.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using CoreLib.Connections;


namespace CoreLib.EEProm
{
   /// <summary>
   /// Classe che identifica una EEprom,
   /// una zona di memoria non volatile composta da byte
   /// </summary>
    public abstract class EEProm : IByteArray
    {
        private ArrayList bitmap_list ;

        protected EEProm()
        {
            this.bitmap_list = new ArrayList();
        }

        /// <summary>
        /// Flattens each item into its bitmaps, gives each an Address equal to the running byte
        /// count, then advances that count. Bitmaps of 2 and 4 bytes appended to an empty image get
        /// addresses 0 and 2, and ByteCount becomes 6.
        /// </summary>
        protected void Append(params IByteArray[] genericIByteArray_array)
        {

            foreach (IByteArray g in genericIByteArray_array)
            {
                foreach (BITMAP_N b in g.ToBitMapArray())
                {
                    b.Address = this.byte_loaded;
                    this.byte_loaded += b.ByteCount;
                    this.bitmap_list.Add(b);
                }
            }
        }

        /// <summary>
        /// Foreach over a rectangular array varies the last index fastest, so a [2,3] matrix is
        /// laid out row by row.
        /// </summary>
        protected void Append(IByteArray[,] genericIByteArray_matrix)
        {
            foreach (IByteArray g in genericIByteArray_matrix)
                foreach (BITMAP_N b in g.ToBitMapArray())
                {
                    b.Address = this.byte_loaded;
                    this.byte_loaded += b.ByteCount;
                    this.bitmap_list.Add(b);
                }
        }

        protected void Append(IByteArray[][] genericIByteArray_matrix)
        {
            for (int i = 0; i < genericIByteArray_matrix.Length; i++)
            {
                for (int j = 0; j < genericIByteArray_matrix[i].Length; j++)
                {
                    foreach (BITMAP_N b in genericIByteArray_matrix[i][j].ToBitMapArray())
                    {
                        b.Address = this.byte_loaded;
                        this.byte_loaded += b.ByteCount;
                        this.bitmap_list.Add(b);
                    }
                }
            }
        }


        /// <summary>
        /// Calcola il CRC a 16 per ogni blocco
        /// </summary>
        /// <returns>Indice blocco | CRC</returns>
        public Dictionary<UInt16, UInt16> GetSegmentInfo(int segment_size)
        {
            // Keys are segment numbers, and each value is the CRC of the bytes starting at offset
            // key × segment_size. With 600 bytes and segment_size 256, the offsets are 0, 256 and
            // 512, giving keys 0, 1 and 2. A size of zero or less gives an empty dictionary.
            Dictionary<UInt16, UInt16> dict = new Dictionary<ushort, ushort>();
            byte[] buffer = this.ToByteArray(); 

            if (segment_size > 0)
            { 
                for (int i = 0; i < buffer.Length; i += segment_size)
                    dict.Add((ushort)(i / segment_size) , GetCRC(buffer, i, segment_size));
            }
            return dict;
        }

        /// <summary>
        /// Ceiling division of ByteCount by segment_size. For 600 bytes and size 256, 600/256 = 2,
        /// and since 2 × 256 = 512 is below 600 the result is 3. A size of zero or less gives 0.
        /// </summary>
        public int NumeroSegmenti(int segment_size)
        {
            int numero_segmenti = 0;
            if (segment_size > 0)
            {
                numero_segmenti = this.ByteCount / segment_size;
                if (numero_segmenti * segment_size < this.ByteCount)
                    numero_segmenti++;
            }
            return numero_segmenti;
        }

        /// <summary>
        /// Salva il contenuto dell'eeprom su file binario
        /// </summary>
        /// <param name="fileName">Nome compreso di path</param>
        /// <returns></returns>
        public bool SaveToFile(string fileName)
        {
            try
            {
                // FileMode.Create overwrites an existing file, and any exception makes the method
                // return false.
                using (FileStream fs = new FileStream(fileName, FileMode.Create))
                {
                    byte[] buffer = this.ToByteArray();
                    fs.Write(buffer, 0, buffer.Length);
                    fs.Close();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// carica il contenuto dell'eeprom da un file binario
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool LoadFromFile(string fileName)
        {
            try
            {
                ArrayList buffList = new ArrayList();
                // Reads the whole file one byte at a time until ReadByte returns -1, then decodes
                // the bytes into the bitmaps from offset 0.
                using (FileStream fs = new FileStream(fileName, FileMode.Open))
                {
                    int r = 0;
                    while ((r = fs.ReadByte()) >= 0)
                    {
                        buffList.Add(Convert.ToByte(r));
                    }
                    fs.Close();
                }
                byte[] buffer = (byte[])buffList.ToArray(typeof(byte));
                this.FromByteArray(buffer, 0);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public string ToBase64String()
        {
            return Convert.ToBase64String(this.ToByteArray());
        }

        public bool FromBase64String(string b64)
        {
            try
            {
                // Invalid Base64 raises FormatException, which the catch turns into false, as it
                // does for any decoding failure.
                byte[] bytes = Convert.FromBase64String(b64);
                FromByteArray(bytes, 0);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public void SetDatiTouch(Dictionary<int, byte[]> data)
        {
            dati_touch = data;
        }

        public Dictionary<int, byte[]> GetDatiTouch()
        {
            // Created on first read, and again after a null was set, so this getter never returns
            // null.
            if (dati_touch == null)
                dati_touch = new Dictionary<int, byte[]>();
            return dati_touch;
        }


        public void SetDatiSensori(Dictionary<int, byte[]> data)
        {
            // Stores the caller's dictionary itself, not a copy, so later changes through either
            // reference are shared.
            dati_sensori = data;
        }


        public Dictionary<int, byte[]> GetDatiSensori()
        {
            if (dati_sensori == null)
                dati_sensori = new Dictionary<int, byte[]>();
            return dati_sensori;
        }

        public  void SetDatiSensoriRaptor(Dictionary<int, byte[]> data)
        {
            // Rewrites every 0xFF in the caller's arrays to 0x00 in place before storing the
            // dictionary, so the caller's data changes too; data must not be null.
            foreach (int idx in data.Keys)
            {
                for (int i = 0; i < data[idx].Length; i++)
                {
                    if (data[idx][i] == 0xFF)
                        data[idx][i] = 0x00;
                }
            }
            dati_sensori_raptor = data;
        }


        public Dictionary<int, byte[]> GetDatiSensoriRaptor()
        {
            // Unlike the other getters there is no lazy creation, so this returns null until a
            // dictionary has been set.
            return dati_sensori_raptor;
        }


        public byte[] GetDatiSensoriRaptorAsArray()
        {
            return GetDatiSensoriAsArray(dati_sensori_raptor);
        }

        public byte[] GetDatiSensoriAsArray()
        {
            return GetDatiSensoriAsArray(GetDatiSensori());
        }

        public byte[] GetDatiSensoriAsArray(Dictionary<int, byte[]> data)
        {
            List<byte> datiSensoriAsByteList = new List<byte>();
            if (data != null)
            {
                // Keys are sorted ascending, so the output order does not depend on dictionary
                // enumeration. For {2: [0xFF, 5], 1: [7]} the result is [7, 0, 5], since each 0xFF
                // becomes 0. A null dictionary gives an empty array.
                List<int> keys = new List<int>();
                foreach (int idx in data.Keys)
                    keys.Add(idx);
                keys.Sort();

                foreach (int idx in keys)
                {
                    foreach (byte b in data[idx])
                    {
                        datiSensoriAsByteList.Add(b == 0xff ? (byte)0 : b);
                    }
                }
            }
            return datiSensoriAsByteList.ToArray();
        }

        public void SetDatiSensoriAsArray(byte[] data)
        {
            Dictionary<int, byte[]> dati = DecodeDatiSensoriFromByteArray(data);
            SetDatiSensori(dati);
        }

        public void SetDatiSensoriRaptorAsArray(byte[] data)
        {
            // Goes through SetDatiSensoriRaptor, so 0xFF bytes in the decoded arrays are zeroed as
            // well.
            Dictionary<int, byte[]> dati = DecodeDatiSensoriFromByteArray(data);
            SetDatiSensoriRaptor(dati);
        }

        public abstract void InitDatiSensori();
        public abstract Dictionary<int, byte[]>  DecodeDatiSensoriFromByteArray(byte[] datiSensori);

        public UInt16 GetGCRC()
        {
            // CRC over the whole serialized image, using ByteCount as the length.
            return EEProm.GetCRC(this.ToByteArray(), 0, this.ByteCount);
        }

        public static UInt16 GetCRC(byte[] data, int start, int len)
        {
            return PacchettoA4.GetA4CRC(data, start, len);
        }

        #region IByteArray Members


        public byte[] ToByteArray()
        {
            ArrayList buffList = new ArrayList();
            foreach (BITMAP_N b in this.bitmap_list)
            {
                foreach (byte i in b.ToByteArray())
                    buffList.Add(i);
            }
            return (byte[])buffList.ToArray(typeof(byte));
        }

        /// <summary>
        /// Returns a new array holding the same bitmap objects, so changing an element changes this
        /// image.
        /// </summary>
        public BITMAP_N[] ToBitMapArray()
        {
            ArrayList buffList = new ArrayList();
            foreach (BITMAP_N b in this.bitmap_list)
                buffList.Add(b);
            return (BITMAP_N[])buffList.ToArray(typeof(BITMAP_N));
        }

       

        /// <summary>
        /// Reads each bitmap in order from start_pos, resets its Address to where it was read, and
        /// advances by the bytes it consumed. ByteCount is left equal to the final offset, so a
        /// non-zero start_pos is counted in it. Returns the offset after the last bitmap.
        /// </summary>
        public int FromByteArray(byte[] array, int start_pos)
        {
            foreach (BITMAP_N b in this.bitmap_list)
            {
                b.Address = start_pos;
                start_pos += b.FromByteArray(array, start_pos);
                this.byte_loaded = start_pos;
            }
            return start_pos;
        }

      

        #endregion

        protected const int ADDR_SENS_START = 133120;
        protected const int SENS_PACK_LEN = 24;

        protected const int ADDR_SENS_XTREAM_START = 90944;
        protected const int SENS_XTREAM_PACK_LEN = 48;

        protected const int SENS_CAPTURE_PACK_LEN = 48;

        private int byte_loaded = 0;

        public int ByteCount
        {
            get
            {
                return this.byte_loaded;
            }
        }

        public int __TIPO_CONTRALE = 0;
        public int __VERSIONE_EEPROM = 0;
        public string __DESCRIZIONE_CENTRALE = ""; 
        public string __DESCRIZIONE = "";
        public string __DATA_ULTIMA_MODIFICA = "";
        public string __DATA_ULTIMA_PROGRAMMAZIONE = "";
        public bool __IS_WIXARD = false;
       
        Dictionary<int, byte[]> dati_touch;
        Dictionary<int, byte[]> dati_sensori;
        Dictionary<int, byte[]> dati_sensori_raptor;
    }
}
