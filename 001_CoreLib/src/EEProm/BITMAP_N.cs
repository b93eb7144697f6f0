using System;
using System.Text;

namespace CoreLib.EEProm {
	/// <summary>
	/// Each bit takes one whole byte holding 0 or 1. Index 0 is the least significant bit.
	/// </summary>
	public class BITMAP_N:IByteArray {
		/// <summary>
		/// Array per mantenere dati
		/// non deve avere dimensione minore a 32 bit!
		/// </summary>
		private byte[] bitmap;
		/// <summary>
		/// Dimensione array
		/// </summary>
		private int nbit;

		/// <summary>
		/// Nome variabile
		/// </summary>
		private string nome = "";
		/// <summary>
		/// Descrizione opzionale della variabile
		/// può essere usata per la serializzazione nel formato EDS XML
		/// </summary>
		private string descrizione = "";

		/// <summary>
		/// Stays -1 until Address is set.
		/// </summary>
		private long address = -1;
		/// <summary>
		/// Costruttore
		/// </summary>
		/// <param name="nbit">Dimensione array</param>
		public BITMAP_N(int nbit) {
			bitmap = new byte[nbit];
			this.nbit = nbit;
		}
		/// <summary>
		/// Costruttore
		/// </summary>
		public BITMAP_N(int nbit,string nome) {
			bitmap = new byte[nbit];
			this.nome = nome;
			this.nbit = nbit;
		}
		/// <summary>
		/// Costruttore
		/// </summary>
		public BITMAP_N(int nbit, string nome,string descrizione) {
			bitmap = new byte[nbit];
			this.nome = nome;
			this.descrizione = descrizione;
			this.nbit = nbit;
		}

		/// <summary>
		/// Indirizzo dove verrà salvata la variabile
		/// </summary>
		public long Address {
			get {
				return address;
			}
			set {
				address = value;
			}
		}
		/// <summary>
		/// Nome variabile
		/// </summary>
		public string Nome {
			get {
				return nome;
			}
			set {
				nome = value;
			}
		}
		public string Descrizione {
			get {
				// A blank or whitespace-only description falls back to the name.
				if (descrizione.Trim() != "")
					return descrizione;
				else
					return nome;
			}
			set {
				descrizione = value;
			}
		}

		/// <summary>
		/// Restituisce il bit meno significativo
		/// </summary>
		public int GetLSBLocation() {
			// Returns the index of the lowest set bit, or -1 when every bit is zero.
			for (int a = 0;a < bitmap.Length;a++)
				if (bitmap[a] == 1)
					return a;
			return -1;
		}

		/// <summary>
		/// Restituisce il bit + significativo
		/// </summary>
		public int GetMSBLocation() {
			for (int a = bitmap.Length - 1;a >= 0;a--)
				if (bitmap[a] == 1)
					return a;
			return -1;
		}

		/// <summary>
		/// Setta il bit in posizione n
		/// </summary>
		public bool SetAt(int n,bool value) {
			// An out-of-range index returns false instead of throwing.
			if (n >= 0 && n < nbit) {
				bitmap[n] = Convert.ToByte(value);
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Restituivce il bit in posizione n
		/// </summary>
		public bool GetAt(int n) {
			if (n >= 0 && n < nbit)
				return bitmap[n]==1;
			else
				return false;
		}

		/// <summary>
		/// Setta il bit in posizione n
		/// </summary>
		public bool SetBITAt(int n, BIT value) {
			if (n >= 0 && n < nbit) {
				bitmap[n] = Convert.ToByte(value.Value);
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Restituivce il bit in posizione n
		/// </summary>
		public BIT GetBITAt(int n) {
			if (n >= 0 && n < nbit)
				return new BIT(bitmap[n] == 1);
			else
				return new BIT(false);
		}

		/// <summary>
		/// Azzera tutto l'array
		/// </summary>
		public void SetZERO() {
			for (int a = 0;a < bitmap.Length;a++)
				bitmap[a] = 0;
		}

		/// <summary>
		/// Setta tutto l'array a 1
		/// </summary>
		public void SetONE() {
			for (int a = 0;a < bitmap.Length;a++)
				bitmap[a] = 1;
		}

		/// <summary>
		/// Restituisce o imposta il valore int di questo oggetto
		/// </summary>
		public int IntValue {
			get {
				return ToInt();
			}
			set {
				FromInt(value);
			}
		}

		/// <summary>
		/// Restituisce o imposta il valore long di questo oggetto
		/// </summary>
		public long LongValue {
			get {
				return ToLong();
			}
			set {
				FromLong(value);
			}
		}

		/// <summary>
		/// Restituisce o imposta il valore unsigned long di questo oggetto
		/// </summary>
		public ulong ULongValue {
			get {
				return ToULong();
			}
			set {
				FromULong(value);
			}
		}

		/// <summary>
		/// Restituisce l'operazione di NOT logica di questo oggetto corrente
		/// </summary>
		public BITMAP_N GetNOT() {
			BITMAP_N n = new BITMAP_N(nbit);
			n.CopyFrom(this);
			for (int a = 0;a < nbit;a++)
				n.bitmap[a] = (byte)(1 - n.bitmap[a]);
			return n;
		}

		/// <summary>
		/// Restituisce l'operazione di AND logica tra l'oggetto n e questo oggetto corrente
		/// </summary>
		public BITMAP_N GetAND(BITMAP_N n) {
			// The result takes this object's width. Positions beyond n's length are cleared.
			BITMAP_N o = new BITMAP_N(nbit);
			o.CopyFrom(n);
			for (int a = 0;a < bitmap.Length;a++) {
				if (a < n.bitmap.Length)
					o.bitmap[a] = (byte)(bitmap[a] * n.bitmap[a]);
				else
					o.bitmap[a] = 0;
			}
			return o;
		}

		/// <summary>
		/// Restituisce l'operazione di AND logica tra il valore n e questo oggetto corrente
		/// </summary>
		public BITMAP_N GetAND(int n) {
			BITMAP_N o = new BITMAP_N(nbit);
			o.IntValue = n;
			return GetAND(o);
		}

		/// <summary>
		/// Restituisce l'operazione di AND logica tra il valore n e questo oggetto corrente
		/// </summary>
		public BITMAP_N GetAND(ulong n) {
			BITMAP_N o = new BITMAP_N(nbit);
			o.ULongValue = n;
			return GetAND(o);
		}

		/// <summary>
		/// Restituisce l'operazione di OR logica tra l'oggetto n e questo oggetto corrente
		/// </summary>
		public BITMAP_N GetOR(BITMAP_N n) {
			BITMAP_N o = new BITMAP_N(nbit);
			o.CopyFrom(n);
			for (int a = 0;a < bitmap.Length;a++) {
				if (a < n.bitmap.Length) {
					// A sum of 2 means both bits were set, so it is clamped back to 1.
					o.bitmap[a] = (byte)(bitmap[a] + n.bitmap[a]);
					if (o.bitmap[a] > 1)
						o.bitmap[a] = 1;
				}
				else
					o.bitmap[a] = bitmap[a];
			}
			return o;
		}

		/// <summary>
		/// Restituisce l'operazione di OR logica tra il valore n e questo oggetto corrente
		/// </summary>
		public BITMAP_N GetOR(int n) {
			BITMAP_N o = new BITMAP_N(nbit);
			o.IntValue = n;
			return GetOR(o);
		}

		/// <summary>
		/// Copia i dati da un altro BITMAP_N
		/// </summary>
		public void CopyFrom(BITMAP_N n) {
			for (int a = 0;a < bitmap.Length;a++) {
				if (a < n.bitmap.Length)
					bitmap[a] = n.bitmap[a];
				else
					bitmap[a] = 0;
			}
		}

		/// <summary>
		/// Restituisce un int corrispondente all'oggetto
		/// </summary>
		public int ToInt() {
			// Widths above 32 return 0 rather than a truncated value.
			if (nbit > 32)
				return 0;
			else {
				int r = 0;
				for (int a = 0;a < nbit;a++)
					r += (int)(bitmap[a] * Math.Pow(2,a));
				return r;
			}
		}

		/// <summary>
		/// Restituisce un long corrispondente all'oggetto
		/// </summary>
		public long ToLong() {
			if (nbit > 64)
				return 0;
			else {
				long r = 0;
				// The top bit is the sign. For a negative value, the inverted bits give the
				// magnitude minus one. For example, with 8 bits, 11111110 inverts to 1, so the
				// result is -(1+1) = -2.
				if (bitmap[nbit - 1] == 1) {
					for (int a = 0;a < nbit;a++)
						r += (long)((1 - bitmap[a]) * Math.Pow(2,a));
					return -(r + 1);
				}
				else {
					for (int a = 0;a < nbit;a++)
						r += (long)(bitmap[a] * Math.Pow(2,a));
					return r;
				}
			}
		}

		/// <summary>
		/// Restituisce un unsigned long corrispondente all'oggetto
		/// </summary>
		public ulong ToULong() {
			if (nbit > 64)
				return 0;
			else {
				ulong r = 0;
				for (int a = 0;a < nbit;a++)
					r += (ulong)(bitmap[a] * Math.Pow(2,a));
				return r;
			}
		}

		/// <summary>
		/// Converte un int preso in input nella rappresentazione data da questo oggetto
		/// </summary>
		public BITMAP_N FromInt(int valore) {
			if (valore < 0)
				return FromLong(valore);
			for (int a = 0;a < nbit;a++) {
				bitmap[a] = (byte)(valore % 2);
				valore = valore / 2;
			}
			return this;
		}

		/// <summary>
		/// Converte un long preso in input nella rappresentazione data da questo oggetto
		/// </summary>
		public BITMAP_N FromLong(long valore) {
			if (valore < 0) {
				for (int a = 0;a < nbit;a++) {
					// Writes the complement of the magnitude's bits. Division truncates toward
					// zero, so after the magnitude runs out every remaining bit becomes 1.
					bitmap[a] = (byte)(1 - (-valore % 2));
					valore = valore / 2;
				}
				// Adds one through ToULong/FromULong to finish the two's complement. For -2 with 8
				// bits, the loop leaves 11111101 (253) and the increment gives 11111110 (254).
				ULongValue++;
			}
			else {
				for (int a = 0;a < nbit;a++) {
					bitmap[a] = (byte)(valore % 2);
					valore = valore / 2;
				}
			}
			return this;
		}

		/// <summary>
		/// Converte un unsigned long preso in input nella rappresentazione data da questo oggetto
		/// </summary>
		public BITMAP_N FromULong(ulong valore) {
			for (int a = 0;a < nbit;a++) {
				bitmap[a] = (byte)(valore % 2);
				valore = valore / 2;
			}
			return this;
		}

		/// <summary>
		/// Imposta gli 8 bit in posizione n-esima di questo oggetto con i bit del byte passato come parametro
		/// </summary>
		public bool SetByteAt(byte b,int n) {
			int start = n * 8;
			int a = start;
			// Bit j of b goes to position n*8+j. Positions beyond the array are skipped.
			for (;a < bitmap.Length && a - start >= 0 && a - start < 8;a++) {
				bitmap[a] = Convert.ToByte((b & ((1 << (a - start)))) != 0);
			}
			// True only if all 8 bits fell inside the array.
			return (a - start == 8);
		}

		/// <summary>
		/// Restituisce il byte corrispondente ai bit di questo oggetto
		/// </summary>
		public byte GetByteAt(int n) {
			int start = n * 8;
			byte b = 0;
			for (int a = start;a < bitmap.Length && a - start >= 0 && a - start < 8;a++) {
				b += Convert.ToByte(bitmap[a] << (byte)(a - start));
			}
			return b;
		}

		/// <summary>
		/// Imposta a 1 i bit presenti nei parametri
		/// </summary>
		public BITMAP_N SetFlagBIT(params int[] one_position) {
			// Clears everything first, so only the listed positions end up set. Out-of-range
			// positions are ignored.
			SetZERO();
			for (int a = 0;a < one_position.Length;a++) {
				int pos = one_position[a];
				if (pos >= 0 && pos < bitmap.Length)
					bitmap[pos] = 1;
			}
			return this;
		}

		public override string ToString() {
			StringBuilder sb = new StringBuilder();
			// Each pass inserts at the front, so the most significant byte comes first. For
			// example, 16 bits holding 0x0102 give "1-2".
			for (int n = 0;n < ByteCount;n++) {
				if (sb.Length > 0)
					sb.Insert(0,"-");
				sb.Insert(0, GetByteAt(n).ToString());
			}
			return sb.ToString();
		}

		public override bool Equals(object obj) {
			if (obj is BITMAP_N) {
				BITMAP_N a = (BITMAP_N)obj;
				return Equals(a);
			}
			else
				return false;
		}

		/// <summary>
		/// Only the width and the bit values count. Name, description and address are ignored.
		/// </summary>
		public bool Equals(BITMAP_N n) {
			if ((object)n == null)
				return false;
			else if (nbit == n.nbit) {
				for (int a = 0;a < nbit;a++)
					if (bitmap[a] != (n.bitmap[a]))
						return false;
				return true;
			}
			else
				return false;
		}

		public static bool operator ==(BITMAP_N a,BITMAP_N b) {
			if (Object.ReferenceEquals(a,null) && Object.ReferenceEquals(b,null))
				return true;
			// If only a is null, a.Equals throws and the catch turns that into false. If only b is
			// null, Equals(BITMAP_N) returns false.
			try {
				return a.Equals(b);
			}
			catch {
				return false;
			}
		}

		public static bool operator !=(BITMAP_N a,BITMAP_N b) {
			return !(a == b);
		}


		public byte[] ToByteArray() {
			int bytecount = ByteCount;
			byte[] n = new byte[bytecount];
			for (int a = 0;a < bytecount;a++)
				n[a] = GetByteAt(a);
			return n;
		}

		/// <summary>
		/// The array holds this instance itself, so changes through it affect this object.
		/// </summary>
		public BITMAP_N[] ToBitMapArray() {
			BITMAP_N[] b = new BITMAP_N[1];
			b[0] = this;
			return b;
		}

		/// <summary>
		/// riempie array di bit di questa classe con dati presi da un array di byte
		/// </summary>
		public int FromByteArray(byte[] array,int start_pos) {
			int byte_len = ByteCount;
			for (int a = 0;a < byte_len;a++) {
				// Bytes past the end of the source array are treated as zero. The return value is
				// always ByteCount.
				if (start_pos + a < array.Length)
					SetByteAt(array[a + start_pos],a);
				else
					SetByteAt(0,a);
			}
			return byte_len;
		}

		/// <summary>
		/// riempie array di bit di questa classe con dati presi da un array di byte
		/// </summary>
		public int FromByteArray(byte[] array,int start_pos,int byte_len) {
			int array_byte_len = ByteCount;
			// Only the first byte_len bytes are written, and the rest keep their old bits. The
			// return value is ByteCount, not the number of bytes written.
			for (int a = 0;a < array_byte_len  && a < byte_len;a++) {
				if (start_pos + a < array.Length)
					SetByteAt(array[a + start_pos],a);
				else
					SetByteAt(0,a);
			}
			return array_byte_len;
		}

		public int ByteCount {
			get {
				// Truncates. With nbit = 12 the count is 1, so bits 8 to 11 never appear in
				// ToByteArray, ToString or the base64 text.
				return nbit / 8;
			}
		}

		public string ToEncodedString() {
			return Convert.ToBase64String(ToByteArray());
		}

		public int FromEncodedString(string base64) {
			// Text that is not valid base64 makes Convert.FromBase64String throw a
			// FormatException.
			byte[] data = Convert.FromBase64String(base64);
			return FromByteArray(data,0);
		}
	}
}
