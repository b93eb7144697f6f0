// Stand-in for the MetroFramework theme library, which no registry serves: its style components,
// written from this repo's callers.
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace MetroFramework.Components
{
    public class MetroStyleManager : Component
    {
    }

    /// <summary>
    /// Keeps, per control, whether the theme is to be applied to it.
    /// </summary>
    public class MetroStyleExtender : Component
    {
        private readonly Dictionary<Control, bool> applyTheme = new Dictionary<Control, bool>();

        public MetroStyleExtender(IContainer container)
        {
            container.Add(this);
        }

        public void SetApplyMetroTheme(Control control, bool value)
        {
            applyTheme[control] = value;
        }
    }
}
