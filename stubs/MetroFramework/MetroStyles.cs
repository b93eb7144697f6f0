// Stand-in for the MetroFramework theme library, which no registry serves: the style enums and fonts
// that this repo's controls name, written from their callers.
using System.Drawing;

namespace MetroFramework
{
    public enum MetroColorStyle
    {
        Default,
        Silver,
        Red
    }

    public enum MetroThemeStyle
    {
        Default,
        Light,
        Dark
    }

    public enum MetroLabelSize
    {
        Small,
        Medium
    }

    public enum MetroLabelWeight
    {
        Light,
        Regular
    }

    public static class MetroFonts
    {
        public static Font Button
        {
            get { return new Font("Segoe UI", 11f, FontStyle.Bold, GraphicsUnit.Pixel); }
        }
    }
}
