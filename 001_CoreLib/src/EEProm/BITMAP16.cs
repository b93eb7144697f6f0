/*
 * Defines a 16-bit BITMAP_N with static factories that build named groups of new instances, each
 * with an empty description. An array element i is named nome.[i] and a matrix element [i, j] is
 * named nome.[i].[j]. The matrix is a rectangular [n, m] array, so nome "R" with n 2 and m 3 gives
 * six objects, the last named "R.[1].[2]".
 */
using QSoft;

namespace CoreLib.EEProm
{
    public class BITMAP16 : BITMAP_N
    {
        public BITMAP16()
            : base(16)
        { }

        public BITMAP16(string nome, string descrizione)
            : base(16, nome, descrizione)
        { }

        #region static methods
        /// <summary>
        /// An n of 0 returns an empty array.
        /// </summary>
        public static BITMAP16[] GetBitmap16Array(string nome, int n)
        {
            BITMAP16[] bitmaps = new BITMAP16[n];
            for (int i = 0; i < n; i++)
                bitmaps[i] = new BITMAP16(nome + ".[" + i + "]", "");
            return bitmaps;
        }
        public static BITMAP16[,] GetBitmap16Matrix(string nome, int n, int m)
        {
            BITMAP16[,] bitmaps = new BITMAP16[n, m];
            for (int i = 0; i < n; i++)
                for (int j = 0; j < m; j++)
                    bitmaps[i, j] = new BITMAP16(nome + ".[" + i + "].[" + j + "]", "");
            return bitmaps;
        }
        #endregion
    }
}
