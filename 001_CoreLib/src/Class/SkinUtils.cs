/*
 * Shared UI colours and toggle style; they are public static fields, so assignments change them
 * across the whole application.
 */
using System.Drawing;
using MetroFramework;

namespace CoreLib.Class
{
    public class SkinUtils
    {

        public static Color BTN_COLOR_SELECTED = Color.LightGray;
        public static Color BTN_COLOR_NORMAL = Color.White;
        public static Color XTREE_COLOR_SELECTED = Color.Yellow;
        public static MetroColorStyle TOGGLE_STYLE = MetroColorStyle.Red;

    }
}
