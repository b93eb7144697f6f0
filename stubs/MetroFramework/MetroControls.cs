// Stand-in for the MetroFramework theme library, which no registry serves: each control derives from
// the plain Windows Forms control that does its work and keeps the style properties that this repo's
// callers set (a set BackColor always shows, CustomBackground or not).
using System.Windows.Forms;

namespace MetroFramework.Controls
{
    public class MetroUserControl : UserControl
    {
    }

    public class MetroPanel : Panel
    {
        public bool HorizontalScrollbarBarColor { get; set; }
        public bool HorizontalScrollbarHighlightOnWheel { get; set; }
        public int HorizontalScrollbarSize { get; set; }
        public bool VerticalScrollbarBarColor { get; set; }
        public bool VerticalScrollbarHighlightOnWheel { get; set; }
        public int VerticalScrollbarSize { get; set; }
    }

    public class MetroLabel : Label
    {
        public MetroLabelSize FontSize { get; set; }
        public bool CustomBackground { get; set; }
    }

    public class MetroTextBox : TextBox
    {
        public bool CustomBackground { get; set; }
    }

    public class MetroButton : Button
    {
    }

    public class MetroTile : Button
    {
    }

    public class MetroLink : LinkLabel
    {
    }

    public class MetroToggle : CheckBox
    {
        public MetroColorStyle Style { get; set; }
    }

    public class MetroCheckBox : CheckBox
    {
        public MetroColorStyle Style { get; set; }
    }

    public class MetroComboBox : ComboBox
    {
        public MetroComboBox()
        {
            DropDownStyle = ComboBoxStyle.DropDownList;
        }
    }

    public class MetroTabControl : TabControl
    {
    }

    public class MetroTabPage : TabPage
    {
    }
}
