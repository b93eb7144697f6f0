/*
 * Gathers field bitmaps from items, single arrays, rectangular matrices and jagged matrices into
 * one flat list and treats that list as a structure. Bytes are written and read in list order, and
 * the size is the sum of the bitmaps' sizes. Unlike EEProm, it never assigns addresses. The naming
 * methods rewrite every field's name to add a parent prefix or fill in array or matrix index
 * placeholders.
 */
using System.Collections;
using CoreLib.Connections;

namespace CoreLib.EEProm
{

    public abstract class GenericStruct : IByteArray
    {

        /// <summary>
        /// Stores the items' bitmap objects themselves, so this structure and the items share them.
        /// </summary>
        public void Add(params IByteArray[] items)
        {
            foreach (IByteArray ibitarray in items)
            {
                foreach(BITMAP_N b in ibitarray.ToBitMapArray())
                    this.fields_list.Add(b);
            }
        }

        public void Add(IByteArray[,] matrix_items)
        {
            foreach (IByteArray ibitarray_r in matrix_items)
            {
                foreach (BITMAP_N c in ibitarray_r.ToBitMapArray())
                   this.fields_list.Add(c);
            }
        }

        public void Add(IByteArray[][] matrix_items)
        {
            for (int i = 0; i < matrix_items.Length; i++)
            {
                for (int j = 0; j < matrix_items[i].Length; j++)
                    foreach (BITMAP_N b in matrix_items[i][j].ToBitMapArray())
                        this.fields_list.Add(b);
            }
        }



        #region IByteArray Members

        public byte[] ToByteArray()
        {
            ArrayList buffList = new ArrayList();
            foreach (BITMAP_N b in this.fields_list)
            {
                foreach (byte i in b.ToByteArray())
                    buffList.Add(i);
            }           
            return (byte[]) buffList.ToArray(typeof(byte));
        }

        public BITMAP_N[] ToBitMapArray()
        {
            ArrayList buffList = new ArrayList();
            foreach (IByteArray item in this.fields_list)
                buffList.AddRange(item.ToBitMapArray());
            return (BITMAP_N[]) buffList.ToArray(typeof(BITMAP_N));
        }


		/// <summary>
		/// Each bitmap consumes its bytes from the running offset. The return value is the offset
		/// after the last field, not the number of bytes read.
		/// </summary>
		public int FromByteArray(byte[] array, int start_pos)
        {
            foreach (BITMAP_N item in this.fields_list)
            {
                start_pos += item.FromByteArray(array, start_pos);
            }
            return start_pos;
        }

        #endregion

		#region
        public int ByteCount
        {
            get
            {
                int count = 0;
                foreach (BITMAP_N b in this.fields_list)
                    count += b.ByteCount;
                return count;
            }
        }

		#endregion
        public void SetPrefix(string prefix)
        {
            // Prepends on every call, so calling twice with "A" turns "x" into "A.A.x".
            foreach (BITMAP_N b in this.fields_list)
                b.Nome = prefix + "." + b.Nome;
        }

        public void SetArrayIndexInName(int array_index)
        {
            foreach (BITMAP_N b in this.fields_list)
                b.Nome = b.Nome.Replace(".[n].", ".[" + array_index + "].");
        }

        public void SetMatrixIndexInName(int r, int c)
        {
            foreach (BITMAP_N b in this.fields_list)
                b.Nome = b.Nome.Replace(".[r].", ".[" + r + "]." ).Replace(".[c].", ".[" + c + "].");
        }

        /// <summary>
        /// Initialized at declaration, so Add already works inside derived constructors.
        /// </summary>
        private ArrayList fields_list = new ArrayList();
    }//end GenericStruct

}
