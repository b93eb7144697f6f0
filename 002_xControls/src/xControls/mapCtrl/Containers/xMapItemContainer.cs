/*
 * Builds a scrollable vertical stack of editor controls from an array of MapItem entries, choosing
 * each editor type with getCtrlFromItem. Each child's ItemSelected and ValueChanged events are
 * re-raised by this container, so a form only needs to subscribe here. Created controls are also
 * kept in a list so RefreshAll can redraw them together.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using CoreLib.IniMap;
using MetroFramework.Controls;

namespace xControls.mapCtrl.Containers
{
    public class xMapItemContainer : MetroUserControl
    {
        #region -----[ Event ]-----

        public delegate void ItemSelectedEventHandler(object sender, EventArgs e);
        [Category("Action"), Description("Fires when the item is selected")]
        public event ItemSelectedEventHandler ItemSelected;

        public delegate void ValueChangedEventHandler(object sender, EventArgs e);
        [Category("Action"), Description("Fires when the value is changed")]
        public event ValueChangedEventHandler ValueChanged;

        #endregion

        /// <summary>
        /// Holds only the editors created by AddMapItems, in creation order; RefreshAll walks this
        /// list.
        /// </summary>
        private List<xMapControl> lstCtrl = new List<xMapControl>();

        #region -----[ Costruttore ]-----

        public xMapItemContainer()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();

            this.Name = "xMapItemContainer";
            this.Padding = new Padding(1);
            this.Size = new System.Drawing.Size(300, 100);

            this.ResumeLayout(false);
        }

        public xMapItemContainer(MapItem[] mItems)
        {
            InitializeComponent();
            // Items added here are editable, because isReadOnly keeps its default of false.
            AddMapItems(mItems);
        }

        #endregion

        #region -----[ Metodi pubblici ]-----

        public void AddMapItems(MapItem[] mItems, bool isReadOnly = false)
        {
            this.SuspendLayout();
            // Lets the user scroll when the stacked editors are taller than the container.
            this.AutoScroll = true;

            Padding pad = new Padding(0);
            // Running top offset for stacking. For example, visible controls 25 and 30 pixels high
            // are placed at tops 0 and 25, and itop ends at 55.
            int itop = 0;
            foreach (MapItem mItem in mItems)
            {
                // Hidden items get no editor and take no vertical space in the stack.
                if (!mItem.Hidden)
                {
                    xMapControl ctrlInt = getCtrlFromItem(mItem);
                    ctrlInt.SetReadOnly(isReadOnly);

                    // Each editor starts as wide as the container. Anchoring to both left and
                    // right keeps it stretched when the container is resized.
                    ctrlInt.Width = this.Width;
                    ctrlInt.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                    ctrlInt.Margin = pad;
                    ctrlInt.Top = itop;
                    itop += ctrlInt.Height;

                    this.Controls.Add(ctrlInt);

                    lstCtrl.Add(ctrlInt);
                }
            }

            this.ResumeLayout();
        }

        public void RefreshAll()
        {
            foreach (xMapControl ctrl in lstCtrl)
            {
                ctrl.Refresh(); 
            }
        }

        #endregion
               
        #region -----[ Metodi protetti ]-----

        /// <summary>
        /// Order matters: RangeMode wins over FlagsMode, and FlagsMode over ComboMode. A BIT-sized
        /// item with none of these modes still gets a toggle. Anything else falls back to a text
        /// editor.
        /// </summary>
        protected xMapControl getCtrlFromItem(MapItem mItem)
        {
            xMapControl ctrl;

            if (mItem.RangeMode) ctrl = new xMapNumericControl(mItem);
            else if (mItem.FlagsMode) ctrl = new xMapToggleControl(mItem);
            else if (mItem.ComboMode) ctrl = new xMapComboControl(mItem);
            else if (mItem.ItemSize == MapItem.ItemSizeType.BIT) ctrl = new xMapToggleControl(mItem);
            else ctrl = new xMapTextControl(mItem);

            // Both subscriptions use the ValueChangedEventHandler delegate type, since the two
            // events share the same (sender, EventArgs) signature.
            ctrl.ItemSelected += new xMapControl.ValueChangedEventHandler(CtrlInt_ItemSelected);
            ctrl.ValueChanged += new xMapControl.ValueChangedEventHandler(CtrlInt_ValueChanged);

            return ctrl;
        }

        protected void CtrlInt_ItemSelected(object sender, EventArgs e)
        {
            // The child control is passed through as sender, so subscribers can tell which editor
            // raised the event. Nothing happens when no one has subscribed.
            if (ItemSelected != null) ItemSelected(sender, e);
        }

        protected void CtrlInt_ValueChanged(object sender, EventArgs e)
        {
            if (ValueChanged != null) ValueChanged(sender, e);
        }
        #endregion                

    }
}
