using CoreLib.Class;
using CoreLib.IniMap;
using System;
using System.Windows.Forms;

namespace xControls.mapCtrl
{
    /// <summary>
    /// 复选框控件类
    /// 使用方法：实例化后，赋值nBitinByte，SetItem
    /// </summary>
    public partial class xMapCheckControl : xMapControl
    {
        private MetroFramework.Controls.MetroCheckBox chk;
        int nBitinByte = -1;//Only Used when region type is ByteBitValue, 一个字节中的位，只在当前位类型为ByteBitValue时才有效
        private bool disableEvent = false;

        #region 构造函数

        /// <summary>
        /// Default constructor, SetItem(MapItem) must be call later
        /// </summary>
        public xMapCheckControl()
        {
            InitializeComponent();
            label.Width += 60;
            label.BringToFront();
            chk.Style = SkinUtils.TOGGLE_STYLE;
        }
        /// <summary>
        /// She Item needed initialize
        /// </summary>
        /// <param name="mItem"></param>
        public xMapCheckControl(MapItem mItem)
        {
            InitializeComponent();
            label.Width += 60;
            label.BringToFront();
            chk.Style = SkinUtils.TOGGLE_STYLE;
            SetItem(mItem);
        }
        /// <summary>
        /// Item with only Specified Bit Value is needed
        /// </summary>
        /// <param name="mItem"></param>
        /// <param name="nBit"></param>
        public xMapCheckControl(MapItem mItem, int nBit)
        {
            InitializeComponent();
            label.Width += 60;
            label.BringToFront();
            chk.Style = SkinUtils.TOGGLE_STYLE;
            SetItem(mItem, nBit);
        }
        #endregion

        #region 位项操作

        /// <summary>
        /// 设置标签名称
        /// </summary>
        protected override void SetLabelName()
        {
            // A negative bit means the whole item, so the label takes Code; otherwise it takes
            // Code plus the bit, e.g. bit 3 gives "<Code>_3".
            if (nBitinByte < 0)//不是07的组合自定义类型，用的就是Code，07类型，用的是CodeBit
                label.Name = mItem.Code;
            else
                label.Name = mItem.Code + "_" + nBitinByte;

        }
        public xMapControl SetItem(MapItem mItem, int nBit)
        {
            // Must be set before SetItem(mItem), because SetLabelName, Refresh and the change
            // handler all read nBitinByte.
            nBitinByte = nBit;
            return SetItem(mItem);
        }

        #endregion

        #region Basic Operation

        protected override void InitItem()
        {
            InitBitValue();

            this.Refresh();
        }

        public override void Refresh()
        {
            // Setting Checked raises CheckedChanged when the value differs; disableEvent keeps that
            // load from being taken for a user's change.
            disableEvent = true;
            chk.Checked = mItem.GetItemBitValue(nBitinByte);
            disableEvent = false;

            base.Refresh();
        }

        public override xMapControl SetReadOnly()
        {
            chk.Enabled = false;

            return this;
        }

        private void InitBitValue()
        {
            chk.Checked = mItem.CurrentBitValue;

            // Removing before adding keeps a single handler for each event if InitItem runs again.
            chk.CheckedChanged -= Chk_CheckedChanged;
            chk.CheckedChanged += Chk_CheckedChanged;

            chk.Click -= Chk_SelectEvent;
            chk.Click += Chk_SelectEvent;

            chk.GotFocus -= Chk_SelectEvent;
            chk.GotFocus += Chk_SelectEvent;
        }

        private void Chk_SelectEvent(object sender, EventArgs e)
        {
            OnItemSelected();
        }
        private void Chk_CheckedChanged(object sender, EventArgs e)
        {
            if (disableEvent) return;
            // The item is written before OnValueChanged so that listeners read the new bit.
            mItem.SetItemBitValue(nBitinByte, chk.Checked);

            OnValueChanged();
        }
        #endregion

    }
}
