namespace CoreLib.EEProm
{
    /// <summary>
    /// Factory for 16-bit bitmaps with at most one flag set. The underscored properties give
    /// unnamed bitmaps, and the methods with the same names take a name and a description. Bit
    /// indexes run from 0 to 15, with one member for each index.
    /// </summary>
    public class BITMAP16_FLAGS
    {
        /// <summary>
        /// Ritorana un BITMAP16_FLAGS senza alcun flag settato
        /// </summary>
        public static BITMAP16 _ZERO
        {
            get
            {
                // Each read builds a new instance, so a caller that changes the returned bitmap
                // does not change what later reads of _ZERO return.
                return (new BITMAP16());
            }
        }

        /// <summary>
        /// Ritorana un BITMAP16_FLAGS con il bit con indice 0 settato
        /// </summary>
        public static BITMAP16 _BIT0
        {
            get
            {
                // SetFlagBIT(0) is applied to a fresh bitmap and its result is cast back to
                // BITMAP16. Every _BITn property below follows this pattern with index n, and each
                // read again returns a new object.
                return (((BITMAP16)(new BITMAP16().SetFlagBIT(0))));
            }
        }

        /// <summary>
        /// Ritorana un BITMAP16_FLAGS con il bit con indice 1 settato
        /// </summary>
        public static BITMAP16 _BIT1
        {
            get
            {
                return (((BITMAP16)(new BITMAP16().SetFlagBIT(1))));
            }
        }

        /// <summary>
        /// Ritorana un BITMAP16_FLAGS con il bit con indice 2 settato
        /// </summary>
        public static BITMAP16 _BIT2
        {
            get
            {
                return (((BITMAP16)(new BITMAP16().SetFlagBIT(2))));
            }
        }

        /// <summary>
        /// Ritorana un BITMAP16_FLAGS con il bit con indice 3 settato
        /// </summary>
        public static BITMAP16 _BIT3
        {
            get
            {
                return (((BITMAP16)(new BITMAP16().SetFlagBIT(3))));
            }
        }

        /// <summary>
        /// Ritorana un BITMAP16_FLAGS con il bit con indice 4 settato
        /// </summary>
        public static BITMAP16 _BIT4
        {
            get
            {
                return (((BITMAP16)(new BITMAP16().SetFlagBIT(4))));
            }
        }

        /// <summary>
        /// Ritorana un BITMAP16_FLAGS con il bit con indice 5 settato
        /// </summary>
        public static BITMAP16 _BIT5
        {
            get
            {
                return (((BITMAP16)(new BITMAP16().SetFlagBIT(5))));
            }
        }

        /// <summary>
        /// Ritorana un BITMAP16_FLAGS con il bit con indice 6 settato
        /// </summary>
        public static BITMAP16 _BIT6
        {
            get
            {
                return (((BITMAP16)(new BITMAP16().SetFlagBIT(6))));
            }
        }

        /// <summary>
        /// Ritorana un BITMAP16_FLAGS con il bit con indice 7 settato
        /// </summary>
        public static BITMAP16 _BIT7
        {
            get
            {
                return (((BITMAP16)(new BITMAP16().SetFlagBIT(7))));
            }
        }

        /// <summary>
        /// Ritorana un BITMAP16_FLAGS con il bit con indice 8 settato
        /// </summary>
        public static BITMAP16 _BIT8
        {
            get
            {
                return (((BITMAP16)(new BITMAP16().SetFlagBIT(8))));
            }
        }

        /// <summary>
        /// Ritorana un BITMAP16_FLAGS con il bit con indice 9 settato
        /// </summary>
        public static BITMAP16 _BIT9
        {
            get
            {
                return (((BITMAP16)(new BITMAP16().SetFlagBIT(9))));
            }
        }

        /// <summary>
        /// Ritorana un BITMAP16_FLAGS con il bit con indice 10 settato
        /// </summary>
        public static BITMAP16 _BIT10
        {
            get
            {
                return (((BITMAP16)(new BITMAP16().SetFlagBIT(10))));
            }
        }

        /// <summary>
        /// Ritorana un BITMAP16_FLAGS con il bit con indice 11 settato
        /// </summary>
        public static BITMAP16 _BIT11
        {
            get
            {
                return (((BITMAP16)(new BITMAP16().SetFlagBIT(11))));
            }
        }

        /// <summary>
        /// Ritorana un BITMAP16_FLAGS con il bit con indice 12 settato
        /// </summary>
        public static BITMAP16 _BIT12
        {
            get
            {
                return (((BITMAP16)(new BITMAP16().SetFlagBIT(12))));
            }
        }

        /// <summary>
        /// Ritorana un BITMAP16_FLAGS con il bit con indice 13 settato
        /// </summary>
        public static BITMAP16 _BIT13
        {
            get
            {
                return (((BITMAP16)(new BITMAP16().SetFlagBIT(13))));
            }
        }

        /// <summary>
        /// Ritorana un BITMAP16_FLAGS con il bit con indice 14 settato
        /// </summary>
        public static BITMAP16 _BIT14
        {
            get
            {
                return (((BITMAP16)(new BITMAP16().SetFlagBIT(14))));
            }
        }

        /// <summary>
        /// Ritorana un BITMAP16_FLAGS con il bit con indice 15 settato
        /// </summary>
        public static BITMAP16 _BIT15
        {
            get
            {
                // Index 15 is the last position a 16-bit value has, so no member exists beyond it.
                return (((BITMAP16)(new BITMAP16().SetFlagBIT(15))));
            }
        }

        /// <summary>
        /// Named bitmap with no flag set. nome and descrizione go straight to the BITMAP16
        /// constructor.
        /// </summary>
        public static BITMAP16 ZERO(string nome, string descrizione)
        {
            return new BITMAP16(nome, descrizione);
        }

        public static BITMAP16 BIT0(string nome, string descrizione)
        {
            // Same as _BIT0 but with a name and a description. The BITn methods below differ only
            // in the index passed to SetFlagBIT.
            return ((BITMAP16)(new BITMAP16(nome, descrizione).SetFlagBIT(0)));
        }


        public static BITMAP16 BIT1(string nome, string descrizione)
        {
            return ((BITMAP16)(new BITMAP16(nome, descrizione).SetFlagBIT(1)));
        }

        public static BITMAP16 BIT2(string nome, string descrizione)
        {
            return ((BITMAP16)(new BITMAP16(nome, descrizione).SetFlagBIT(2)));
        }

        public static BITMAP16 BIT3(string nome, string descrizione)
        {
            return ((BITMAP16)(new BITMAP16(nome, descrizione).SetFlagBIT(3)));
        }

        public static BITMAP16 BIT4(string nome, string descrizione)
        {
            return ((BITMAP16)(new BITMAP16(nome, descrizione).SetFlagBIT(4)));
        }

        public static BITMAP16 BIT5(string nome, string descrizione)
        {
            return ((BITMAP16)(new BITMAP16(nome, descrizione).SetFlagBIT(5)));
        }

        public static BITMAP16 BIT6(string nome, string descrizione)
        {
            return ((BITMAP16)(new BITMAP16(nome, descrizione).SetFlagBIT(6)));
        }

        public static BITMAP16 BIT7(string nome, string descrizione)
        {
            return ((BITMAP16)(new BITMAP16(nome, descrizione).SetFlagBIT(7)));
        }

        public static BITMAP16 BIT8(string nome, string descrizione)
        {
            return ((BITMAP16)(new BITMAP16(nome, descrizione).SetFlagBIT(8)));
        }

        public static BITMAP16 BIT9(string nome, string descrizione)
        {
            return ((BITMAP16)(new BITMAP16(nome, descrizione).SetFlagBIT(9)));
        }

        public static BITMAP16 BIT10(string nome, string descrizione)
        {
            return ((BITMAP16)(new BITMAP16(nome, descrizione).SetFlagBIT(10)));
        }

        public static BITMAP16 BIT11(string nome, string descrizione)
        {
            return ((BITMAP16)(new BITMAP16(nome, descrizione).SetFlagBIT(11)));
        }

        public static BITMAP16 BIT12(string nome, string descrizione)
        {
            return ((BITMAP16)(new BITMAP16(nome, descrizione).SetFlagBIT(12)));
        }

        public static BITMAP16 BIT13(string nome, string descrizione)
        {
            return ((BITMAP16)(new BITMAP16(nome, descrizione).SetFlagBIT(13)));
        }

        public static BITMAP16 BIT14(string nome, string descrizione)
        {
            return ((BITMAP16)(new BITMAP16(nome, descrizione).SetFlagBIT(14)));
        }

        public static BITMAP16 BIT15(string nome, string descrizione)
        {
            return ((BITMAP16)(new BITMAP16(nome, descrizione).SetFlagBIT(15)));
        }

    }//end BITMAP16_FLAGS

}
