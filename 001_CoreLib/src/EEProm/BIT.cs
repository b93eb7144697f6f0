/*
 * Holds one mutable boolean that can be read, overwritten through Value, or inverted in place by
 * Negate.
 */
namespace CoreLib.EEProm
{
    public class BIT
    {
        private bool valore;

        public BIT(bool valore)
        {
            this.valore = valore;
        }

        public bool Value{
            get { return this.valore; }
            set{ this.valore = value; }
        }
        #region public methods
        public void Negate()
        {
            this.valore = !this.valore;
        }
        #endregion
    }
}
