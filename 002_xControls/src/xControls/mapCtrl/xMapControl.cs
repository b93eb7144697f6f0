/*
 * Base for controls that edit one MapItem: a label shows the item's translated name and a content
 * panel hosts the editor that a subclass adds. SetItem binds the item, prepares the label and its
 * tooltip, then calls the virtual InitItem for the subclass; binding the same item again only
 * refreshes. Subclasses write edits into mItem and call OnValueChanged, which marks the map
 * modified and raises ValueChanged. Pressing the label shows a tooltip for the item's logic id and
 * raises ItemSelected.
 */
using CoreLib.Class;
using CoreLib.IniMap;
using QSoft;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace xControls.mapCtrl
{
    public partial class xMapControl : MetroFramework.Controls.MetroUserControl, IDisposable
    {

        #region Public Event Handlers

        public delegate void IetmSelectedEventHandler(object sender, EventArgs e);

        public delegate void ValueChangedEventHandler(object sender, EventArgs e);

        [Category("Action")]
		[Description("Fires when the value is changed")]
		public event xMapControl.ValueChangedEventHandler ValueChanged;

        [Category("Action")]
        [Description("Fires when the item is selected")]
        public event xMapControl.ValueChangedEventHandler ItemSelected;

        #endregion

        #region Protected Members

        protected MapItem mItem;

        protected LanguageManager lngManager = LanguageManager.GetInstance();

        protected xControls.Class.LocalToolTipManager toolTip = new xControls.Class.LocalToolTipManager();

        /// <summary>
        /// Width saved on entering grid mode. Zero means grid mode was never entered, and
        /// SetGridMode(false) then leaves the layout untouched.
        /// </summary>
        private int oldWidth = 0;

        #endregion

        #region Private Members

        private DockStyle oldDockStyle = DockStyle.None;

        private bool lblHide = false;

        #endregion

        #region Public Properties

        [Description("Modo visualizzzione a griglia")]
        [Category("Layout")]
        public bool ViewModeGrid
        {
            // Reports grid mode from the layout alone: true once the label has been removed from
            // Controls while lblHide is false.
            get
            {
                return !Controls.Contains(label) && !lblHide;
            }
            set
            {
                SetGridMode(value);
            }
        }


        [Description("Testo della label")]
        [Category("MapInfo")]
        public string MapLabel
        {
            get
            {
                return label.Text;
            }
            set
            {
                label.Text = value;
            }
        }
        #endregion

        public xMapControl()
        {
            InitializeComponent();
            label.AutoEllipsis = true;
        }

        /// <summary>
        /// This hides Component.Dispose. The tool tip manager is disposed in Dispose(bool), so a
        /// parent form's disposal releases it too.
        /// </summary>
        public void Dispose()
        {
            base.Dispose();
        }
        protected virtual void SetLabelName()
        {
            label.Name = mItem.Code;
        }

        /// <summary>
        /// A null item throws. A new item takes its label text from TranslateMapItem. When that
        /// returns null, the label is renamed through the overridable SetLabelName and then
        /// translated as a control. The full text becomes a tooltip only when IsElipsisShown finds
        /// it too large. Passing the same item again skips all of this and only refreshes.
        /// </summary>
        public xMapControl SetItem(MapItem mItem)
        {
            if (mItem != null)
            {
                if (this.mItem != mItem)
                {
                    this.mItem = mItem;
                    string lbltext = lngManager.TranslateMapItem(mItem);
                    label.Text = lbltext;
                    if (lbltext == null)
                    {
                        SetLabelName();
                        lngManager.TranslateCtrl(label);
                    }

                    if (IsElipsisShown())
                    {
                        toolTip.SetToolTipNoTranslate(label, label.Text);
                    }
                    InitItem();
                }
                else
                {
                    Refresh();
                }
            }
            else
            {
                throw new Exception("Item non trovato");
            }
            return this;
        }

        public MapItem GetItem()
        {
            return mItem;
        }
        protected virtual void InitItem()
        {

        }

        /// <summary>
        /// Repaints, then calls Refresh(true), so a plain refresh never marks the map modified.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            Refresh(true);
        }

        /// <summary>
        /// Aggiorna il contrulo. Se disableChangeEvent è falso verra lanciato l'evento 
        /// xMapControl.ValueChanged, che normalmente fa scattare il flag xMapFile.Modified, da utilizzare per informare che il valore è stato cambiato nell'interfaccia grafica
        /// anche se non dall'utente.
        /// </summary>
        /// <param name="disableChangeEvent"></param>
        public void Refresh(bool disableChangeEvent)
        {
            if (!disableChangeEvent)
            {
                OnValueChanged();
            }
        }

        /// <summary>
        /// Modified is set before the event is raised, so handlers already see the map as changed.
        /// The sender is the MapItem, not this control.
        /// </summary>
        protected virtual void OnValueChanged()
        {
            mItem.XMap.Modified = true;
            if (ValueChanged != null)
                ValueChanged(mItem, new EventArgs());
        }

        protected virtual void OnItemSelected()
        {
            if (ItemSelected != null)
                ItemSelected(mItem, new EventArgs());
        }

        /// <summary>
        /// Disables the whole content panel; subclasses override this overload to disable only
        /// their inner editor.
        /// </summary>
        public virtual xMapControl SetReadOnly()
        {
            SetReadOnly(true);
            return this;
        }

        public virtual xMapControl SetReadOnly(bool isReadOnly)
        {
            pnlContent.Enabled = !isReadOnly;
            return this;
        }

        private void lblText_MouseLeave(object sender, EventArgs e)
        {
            toolTip.HideToolTip(this);
        }

        protected virtual string GetToolTipLogicID()
        {
            return mItem.LogicId;
        }

        /// <summary>
        /// Measures the text with word wrapping inside the label's size. The text counts as
        /// truncated when it is wider than the label minus 35 pixels or taller than the label; for
        /// example, a width of 167 gives a limit of 132.
        /// </summary>
        protected bool IsElipsisShown()
        {
            Size s = TextRenderer.MeasureText(label.Text, label.Font, label.Size, TextFormatFlags.WordBreak);
            return s.Width > (label.Size.Width - 35) || s.Height > label.Size.Height;
        }

        /// <summary>
        /// Entering grid mode removes the label, saves the width and docking, caps the width at 100
        /// when limitMaxSize is set (320 becomes 100), and lets the panel fill the control. Leaving
        /// restores only if oldWidth was set. Each entry overwrites the saved width.
        /// </summary>
        public xMapControl SetGridMode(bool gridMode = true, bool limitMaxSize = true)
        {
            if (gridMode)
            {
                Controls.Remove(label);
                oldWidth = Width;
                if (Width > 100 & limitMaxSize) Width = 100;
                oldDockStyle = pnlContent.Dock;
                pnlContent.Dock = DockStyle.Fill;               
            }
            else
            {
                if(oldWidth > 0)
                {
                    pnlContent.Dock = oldDockStyle;
                    Width = oldWidth;
                    if (!Controls.Contains(label)) Controls.Add(label);
                }
                
            }
            return this;
        }

        /// <summary>
        /// A left press in debug mode shows the debug tooltip, and every other press shows the
        /// normal one. Both need a bound item, and both raise ItemSelected.
        /// </summary>
        private void label_MouseDown(object sender, MouseEventArgs e)
        {
            if (lngManager.GetDebugMode() && e.Button == MouseButtons.Left)
            {

                if (mItem != null)
                {
                    string id = GetToolTipLogicID();
                    toolTip.ShowDebugToolTip(this, id);
                    OnItemSelected();
                }
            }
            else
            {
                if (mItem != null)
                {
                    string id = GetToolTipLogicID();
                    toolTip.ShowToolTip(this, id);
                    OnItemSelected();
                }
            }
        }

        private void lblText_Click(object sender, EventArgs e)
        {
            
        }

    }

}
