using System;
using CoreLib.Class;


namespace CoreLib.EEProm
{
    #region Interfacce
    public interface IByteArray
    {
        /// <summary>
        /// Codifica the object nella forma di BYTE array 
        /// </summary>
        byte[] ToByteArray();

        /// <summary>
        /// Returns the same content as ToByteArray, but as bitmaps.
        /// </summary>
        BITMAP_N[] ToBitMapArray();

        /// <summary>
        /// Decodifica Byte Array all'interno dell'oggetto 
        /// </summary>
        int FromByteArray(byte[] array, int start_pos);

        /// <summary>
        /// Restituisce il Numero di byte occupati dalla classe al momento della codifca in byteArray
        /// </summary>
        int ByteCount { get; }
    }
    #endregion
}
