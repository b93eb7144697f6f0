/*
 * Binds a toggle switch either to a whole boolean MapItem or to one bit of it, chosen by
 * nBitinByte, where -1 means no bit. SetItem(mItem, nBit) stores the bit before handing over to
 * the base SetItem, so the label name and tooltip ID built from it use the right index. Refresh
 * and InitBitValue read the bit into the switch. A checked change writes it back through
 * SetItemBitValue and raises OnValueChanged, while clicks and focus raise OnItemSelected.
 */
using CoreLib.Class;
using CoreLib.IniMap;
using System;
using System.Windows.Forms;

namespace xControls.mapCtrl
{
    /// <summary>
    /// 开关控件类
    /// 使用方法：实例化后，赋值nBitinByte，SetItem
    /// </summary>
    public partial class xMapToggleControl : xMapControl
    {
        private MetroFramework.Controls.MetroToggle toggle;
        int nBitinByte = -1;//Only Used when region type is ByteBitValue, 一个字节中的位，只在当前位类型为ByteBitValue时才有效

        #region 构造函数

        /// <summary>
        /// Default constructor, SetItem(MapItem) must be call later
        /// </summary>
        public xMapToggleControl()
        {
            InitializeComponent();
            label.Width += 60;
            label.BringToFront();
            toggle.Style = SkinUtils.TOGGLE_STYLE;
        }
        /// <summary>
        /// She Item needed initialize
        /// </summary>
        /// <param name="mItem"></param>
        public xMapToggleControl(MapItem mItem)
        {
            InitializeComponent();
            label.Width += 60;
            label.BringToFront();
            toggle.Style = SkinUtils.TOGGLE_STYLE;
            SetItem(mItem);
        }
        /// <summary>
        /// Item with only Specified Bit Value is needed
        /// </summary>
        /// <param name="mItem"></param>
        /// <param name="nBit"></param>
        public xMapToggleControl(MapItem mItem, int nBit)
        {
            InitializeComponent();
            label.Width += 60;
            label.BringToFront();
            toggle.Style = SkinUtils.TOGGLE_STYLE;
            SetItem(mItem, nBit);
        }
        #endregion

        #region 位项操作

        /// <summary>
        /// 设置标签名称
        /// </summary>
        protected override void SetLabelName()
        {
            // For example Code "P01" with bit 3 gives the label name "P01_3"; with no bit the code
            // alone is used.
            if (nBitinByte < 0)//不是07的组合自定义类型，用的就是Code，07类型，用的是CodeBit
                label.Name = mItem.Code;
            else
                label.Name = mItem.Code + "_" + nBitinByte;

        }
        public xMapControl SetItem(MapItem mItem, int nBit)
        {
            // Set first, so nBitinByte already holds the bit when the base SetItem runs and any
            // override here reads it.
            nBitinByte = nBit;
            return SetItem(mItem);
        }

        #endregion

        #region Basic Operation
        protected override string GetToolTipLogicID()
        {
            // A whole item keeps its LogicId for the tooltip, while a bit item uses the same
            // Code_bit form as its label name.
            if (nBitinByte < 0)
                return mItem.LogicId;
            else
                return mItem.Code + "_" + nBitinByte;
        }
        protected override void InitItem()
        {
            InitBitValue();

            this.Refresh();
        }

        public override void Refresh()
        {
            toggle.Checked = mItem.GetItemBitValue(nBitinByte);

            base.Refresh();
        }

        public override xMapControl SetReadOnly()
        {
            toggle.Enabled = false;

            return this;
        }

        private void InitBitValue()
        {
            toggle.Checked = mItem.GetItemBitValue(nBitinByte);

            // Removing each handler before adding it leaves exactly one subscription even if
            // InitBitValue runs more than once.
            toggle.CheckedChanged -= Chk_CheckedChanged;
            toggle.CheckedChanged += Chk_CheckedChanged;

            toggle.Click -= Chk_SelectEvent;
            toggle.Click += Chk_SelectEvent;

            toggle.GotFocus -= Chk_SelectEvent;
            toggle.GotFocus += Chk_SelectEvent;
        }

        private void Chk_SelectEvent(object sender, EventArgs e)
        {
            OnItemSelected();
        }
        private void Chk_CheckedChanged(object sender, EventArgs e)
        {
            mItem.SetItemBitValue(nBitinByte, toggle.Checked);

            OnValueChanged();
        }
        #endregion

    }
}
