/*
 * Supplies BITMAP8 presets: either a plain instance or one with SetFlagBIT applied to a single bit
 * from 0 to 7. Each preset comes in two forms, unnamed or built with a given name and description.
 */
namespace CoreLib.EEProm
{
    public class BITMAP8_FLAGS
    {
        /// <summary>
        /// Each underscore property builds a new object on every get, so a caller can change the
        /// result without affecting later reads or other callers.
        /// </summary>
        public static BITMAP8 _ZERO { get { return new BITMAP8(); } }
        /// <summary>
        /// The cast succeeds only if SetFlagBIT returns an object that is a BITMAP8, and every
        /// preset here relies on that.
        /// </summary>
        public static BITMAP8 _BIT0 { get { return (BITMAP8)(new BITMAP8().SetFlagBIT(0)); } }
        public static BITMAP8 _BIT1 { get { return (BITMAP8)(new BITMAP8().SetFlagBIT(1)); } }
        public static BITMAP8 _BIT2 { get { return (BITMAP8)(new BITMAP8().SetFlagBIT(2)); } }
        public static BITMAP8 _BIT3 { get { return (BITMAP8)(new BITMAP8().SetFlagBIT(3)); } }
        public static BITMAP8 _BIT4 { get { return (BITMAP8)(new BITMAP8().SetFlagBIT(4)); } }
        public static BITMAP8 _BIT5 { get { return (BITMAP8)(new BITMAP8().SetFlagBIT(5)); } }
        public static BITMAP8 _BIT6 { get { return (BITMAP8)(new BITMAP8().SetFlagBIT(6)); } }
        public static BITMAP8 _BIT7 { get { return (BITMAP8)(new BITMAP8().SetFlagBIT(7)); } }

        /// <summary>
        /// These named variants pass nome and descrizione to the constructor before the bit is set;
        /// ZERO applies no flag at all.
        /// </summary>
        public static BITMAP8 ZERO(string nome, string descrizione) { return new BITMAP8(nome, descrizione); }
        public static BITMAP8 BIT0(string nome, string descrizione) { return (BITMAP8)(new BITMAP8(nome, descrizione).SetFlagBIT(0)); }
        public static BITMAP8 BIT1(string nome, string descrizione) { return (BITMAP8)(new BITMAP8(nome, descrizione).SetFlagBIT(1)); }
        public static BITMAP8 BIT2(string nome, string descrizione) { return (BITMAP8)(new BITMAP8(nome, descrizione).SetFlagBIT(2)); }
        public static BITMAP8 BIT3(string nome, string descrizione) { return (BITMAP8)(new BITMAP8(nome, descrizione).SetFlagBIT(3)); }
        public static BITMAP8 BIT4(string nome, string descrizione) { return (BITMAP8)(new BITMAP8(nome, descrizione).SetFlagBIT(4)); }
        public static BITMAP8 BIT5(string nome, string descrizione) { return (BITMAP8)(new BITMAP8(nome, descrizione).SetFlagBIT(5)); }
        public static BITMAP8 BIT6(string nome, string descrizione) { return (BITMAP8)(new BITMAP8(nome, descrizione).SetFlagBIT(6)); }
        public static BITMAP8 BIT7(string nome, string descrizione) { return (BITMAP8)(new BITMAP8(nome, descrizione).SetFlagBIT(7)); }
    }
}
