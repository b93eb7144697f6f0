/*
 * Attaches a language id, a column width and a hide flag to a property; only the id is required
 * and read back through LngId.
 */
using System;


namespace xControls.Class
{
    [AttributeUsage(AttributeTargets.Property)]
    public class xGridFieldAttribute : Attribute
    {
        private string lngId;
        public int ColWidth;
        public bool Hide = false;

        public xGridFieldAttribute(string lngId)
        {
            this.lngId = lngId;
        }

        public string LngId
        {
            get { return lngId; }
        }
    }
}
