/*
 * Maps a MetroThemeStyle to fixed paint colors for foreground, border and background states. Each
 * method checks only for Dark and sends every other theme value to its else branch, so any added
 * theme gets the second color. No state is kept, so calls can come in any order.
 */
using System.Drawing;
using System.Windows.Forms;
using MetroFramework;
using MetroFramework.Controls;

namespace MetroFramework.Controls
{
    public static class MetroPaintNumericUpDown
    {
        /// <summary>
        /// Every FromArgb call here uses the three-argument form, so alpha is always 255 and each
        /// color is opaque.
        /// </summary>
        public static Color ForeColorNormal(MetroThemeStyle theme)
        {
            if (theme == MetroThemeStyle.Dark)
                return Color.FromArgb(0xCC, 0xCC, 0xCC);
            else
                return Color.FromArgb(0x00, 0x00, 0x00);
        }

        public static Color ForeColorDisabled(MetroThemeStyle theme)
        {
            if (theme == MetroThemeStyle.Dark)
                return Color.FromArgb(0x6D, 0x6D, 0x6D);
            else
                return Color.FromArgb(0x9B, 0x9B, 0x9B);
        }

        public static Color BorderColorNormal(MetroThemeStyle theme)
        {
            if (theme == MetroThemeStyle.Dark)
                return Color.FromArgb(0x44, 0x44, 0x44);
            else
                return Color.FromArgb(0xCC, 0xCC, 0xCC);
        }

        /// <summary>
        /// Black under Dark and White otherwise, as named colors rather than FromArgb values.
        /// </summary>
        public static Color BorderColorHot(MetroThemeStyle theme)
        {
            if (theme == MetroThemeStyle.Dark)
                return Color.Black;
            else
                return Color.White;
        }

        public static Color BackColorNormal(MetroThemeStyle theme)
        {
            if (theme == MetroThemeStyle.Dark)
                return Color.FromArgb(0x22, 0x22, 0x22);
            else
                return Color.FromArgb(0xEE, 0xEE, 0xEE);
        }

        /// <summary>
        /// In both branches each channel sits further from the midpoint than BackColorNormal's:
        /// 0x11 against 0x22 under Dark, and 0xFF against 0xEE otherwise.
        /// </summary>
        public static Color BackColorAlternate(MetroThemeStyle theme)
        {
            if (theme == MetroThemeStyle.Dark)
                return Color.FromArgb(0x11, 0x11, 0x11);
            else
                return Color.FromArgb(0xFF, 0xFF, 0xFF);
        }
    }
}
