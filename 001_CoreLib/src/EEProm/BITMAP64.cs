/*
 * Defines a 64-bit BITMAP_N plus static factories for named groups. Each element is a new instance
 * with an empty description, named nome.[i] in an array or nome.[i].[j] in a rectangular [n, m]
 * matrix. Because the matrix is rectangular, an m of 0 yields n by 0 elements and no objects are
 * created.
 */
using QSoft;
using static CoreLib.Class.Utils;

namespace CoreLib.EEProm
{
    public class BITMAP64 : BITMAP_N
    {
        public BITMAP64()
            : base(64)
        { }

        public BITMAP64(string nome, string descrizione)
            : base(64, nome, descrizione)
        { }

        #region static methods
        public static BITMAP64[] GetBitmap64Array(string nome, int n)
        {
            BITMAP64[] bitmaps = new BITMAP64[n];
            for (int i = 0; i < n; i++)
                bitmaps[i] = new BITMAP64(nome + ".[" + i + "]", "");
            return bitmaps;
        }
        public static BITMAP64[,] GetBitmap64Matrix(string nome, int n, int m)
        {
            BITMAP64[,] bitmaps = new BITMAP64[n, m];
            for (int i = 0; i < n; i++)
                for (int j = 0; j < m; j++)
                    bitmaps[i, j] = new BITMAP64(nome + ".[" + i + "].[" + j + "]", "");
            return bitmaps;
        }
        #endregion
    }
}
