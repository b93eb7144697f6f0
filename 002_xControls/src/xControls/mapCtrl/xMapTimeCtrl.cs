/*
 * Edits a minute count held by a MapItem as an hours spinner and a minutes spinner. Refresh splits
 * the stored integer into the two spinners while disableEvent is set, and numUD_ValueChanged
 * recombines them and writes the total back, so only user edits reach the item and raise
 * OnValueChanged.
 */
using CoreLib.Class;
using CoreLib.IniMap;
using System;
using System.Windows.Forms;

namespace xControls.mapCtrl
{
    /// <summary>
    /// 时间控件类
    /// 使用方法：实例化后，SetItem
    /// </summary>
    public partial class xMapTimeCtrl : xMapControl
    {
        private MetroFramework.Controls.MetroNumericUpDown numM;
        private MetroFramework.Controls.MetroNumericUpDown numH;
        private ctrl.xLabel xlblMin;
        private ctrl.xLabel lblH;
        bool disableEvent = false;

        /// <summary>
        /// Default constructor, SetItem() must be call later
        /// </summary>
        public xMapTimeCtrl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// She Item needed initialize
        /// </summary>
        /// <param name="mItem"></param>
        public xMapTimeCtrl(MapItem mItem)
        {
            InitializeComponent();
            SetItem(mItem);
        }

        #region Basic Operation
        protected override void InitItem()
        {
            InitNumValue();

            this.Refresh();

            // The handlers are attached after the first Refresh, so the initial load of the
            // spinners does not write back to the item.
            numH.ValueChanged += numUD_ValueChanged;
            numM.ValueChanged += numUD_ValueChanged;
        }

        private void InitNumValue()
        {
            // Focus Event
            numH.GotFocus -= Num_SelectEvent;
            numH.GotFocus += Num_SelectEvent;
            numM.GotFocus -= Num_SelectEvent;
            numM.GotFocus += Num_SelectEvent;
        }

        private void Num_SelectEvent(object sender, EventArgs e)
        {
            OnItemSelected();
        }

        public override void Refresh()
        {
            disableEvent = true;

            int time = mItem.GetItemIntValue();

            int h = time / 60;
            int m = time % 60;

            // numH allows at most 23; for example 1500 stored minutes gives h = 25, which is shown
            // as 23, with m = 0.
            if (h > 23)
                h = 23;

            numH.Value = h;
            numM.Value = m;

            disableEvent = false;

            base.Refresh();
        }

        private void numUD_ValueChanged(object sender, EventArgs e)
        {
            if (disableEvent)
                return;
            int h = (int)numH.Value;
            int m = (int)numM.Value;

            // For example 2 h and 30 min gives 150, the same value Refresh would split back into 2
            // and 30.
            int totalMinutes = h * 60 + m;

            mItem.SetItemIntValue(totalMinutes);
            OnValueChanged();
        }
        #endregion
    }
}
