// Stand-in for the QSoft library's QConvert, which no registry serves: written from this repo's callers.
namespace QSoft
{
    public static class QConvert
    {
        /// <summary>
        /// The int that the value holds: an int as it is, a string trimmed and read as decimal; 0 for
        /// null or anything else.
        /// </summary>
        public static int GetIntOrZero(object value)
        {
            if (value is int) return (int)value;
            int result;
            if (value != null && int.TryParse(value.ToString().Trim(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out result))
                return result;
            return 0;
        }
    }
}
