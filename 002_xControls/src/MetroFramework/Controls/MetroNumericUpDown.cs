/*
 * A NumericUpDown that follows a Metro theme: ApplyThemeColors sets its back and fore colours from
 * the theme, the alternate flag and the enabled state, and runs again whenever one of those
 * changes. The mouse handlers keep a hover flag and invalidate the control, so OnPaint draws a
 * one-pixel border over the base painting, in the hot colour while the pointer is over the
 * control.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MetroFramework.Components;

namespace MetroFramework.Controls
{
    /// <summary>
    /// A NumericUpDown that takes its colours from MetroPaintNumericUpDown for its Theme. Back and
    /// fore colours are applied when the theme, the alternate flag or the enabled state changes, so
    /// a BackColor set afterwards (an out-of-range mark, say) still shows.
    /// </summary>
    public class MetroNumericUpDown : NumericUpDown
    {
        /// <summary>
        /// Light at start, so the constructor's first ApplyThemeColors gives the light colours
        /// before any Theme is set.
        /// </summary>
        private MetroThemeStyle theme = MetroThemeStyle.Light;
        private bool useAlternateColors;
        private bool isHovered;

        public MetroNumericUpDown()
        {
            ApplyThemeColors();
        }

        public bool CustomDrawButtons { get; set; }
        public MetroLabelSize FontSize { get; set; }
        public MetroLabelWeight FontWeight { get; set; }
        public MetroColorStyle Style { get; set; }
        public MetroStyleManager StyleManager { get; set; }
        public bool UseStyleColors { get; set; }

        public MetroThemeStyle Theme
        {
            get { return theme; }
            set
            {
                theme = value;
                ApplyThemeColors();
            }
        }

        public bool UseAlternateColors
        {
            get { return useAlternateColors; }
            set
            {
                useAlternateColors = value;
                ApplyThemeColors();
            }
        }

        private void ApplyThemeColors()
        {
            // For example, a disabled control with Theme Dark and UseAlternateColors true gets
            // BackColorAlternate(Dark) and ForeColorDisabled(Dark).
            BackColor = useAlternateColors ? MetroPaintNumericUpDown.BackColorAlternate(theme) : MetroPaintNumericUpDown.BackColorNormal(theme);
            ForeColor = Enabled ? MetroPaintNumericUpDown.ForeColorNormal(theme) : MetroPaintNumericUpDown.ForeColorDisabled(theme);
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            // Enabled already holds its new value when this runs, so the fore colour switches
            // between normal and disabled.
            ApplyThemeColors();
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            isHovered = true;
            // Invalidate makes OnPaint redraw the border in the hot colour, and the normal colour
            // again on leave.
            Invalidate();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            isHovered = false;
            Invalidate();
            base.OnMouseLeave(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The base painting comes first, so the border is drawn on top of it.
            base.OnPaint(e);
            Color border = isHovered ? MetroPaintNumericUpDown.BorderColorHot(theme) : MetroPaintNumericUpDown.BorderColorNormal(theme);
            using (Pen pen = new Pen(border))
            {
                // The rectangle is Width - 1 by Height - 1 because a one-pixel pen covers one
                // pixel more than the given size: a 120-wide control gets its border on x 0 to
                // 119.
                e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
            }
        }
    }
}
