/*
 * Defines a 32-bit BITMAP_N with static factories that fill arrays with newly built, named
 * instances whose descriptions are empty. Names follow the element position: nome.[i] for the
 * one-dimensional array and nome.[i].[j] for the rectangular [n, m] matrix. For example, nome "S"
 * with n 2 gives "S.[0]" and "S.[1]".
 */
using QSoft;

namespace CoreLib.EEProm
{
    public class BITMAP32 : BITMAP_N
    {
        public BITMAP32()
            : base(32)
        { }

        public BITMAP32(string nome, string descrizione)
            : base(32, nome, descrizione)
        { }

        #region static methods
        public static BITMAP32[] GetBitmap32Array(string nome, int n)
        {
            BITMAP32[] bitmaps = new BITMAP32[n];
            for (int i = 0; i < n; i++)
                bitmaps[i] = new BITMAP32(nome + ".[" + i + "]", "");
            return bitmaps;
        }
        public static BITMAP32[,] GetBitmap32Matrix(string nome, int n, int m)
        {
            BITMAP32[,] bitmaps = new BITMAP32[n, m];
            for (int i = 0; i < n; i++)
                for (int j = 0; j < m; j++)
                    bitmaps[i, j] = new BITMAP32(nome + ".[" + i + "].[" + j + "]", "");
            return bitmaps;
        }
        #endregion
    }
}
