/*
 * Shows a list of records as a table: each public property of the record type becomes a column,
 * headed by a translated link, and each record becomes a row. setData and Clear reset the table
 * and rebuild the header by reflection. AddRow then fills one row per record, placing
 * Control-valued properties in the cell as they are and showing other values in labels. A column
 * is dropped when its name was passed to hideColumn or its xGridFieldAttribute has Hide set, and
 * header and rows apply the same test so the columns line up. Clicking a cell highlights its row
 * and raises cellClickEvent with the record.
 */
using CoreLib.Class;
using MetroFramework;
using MetroFramework.Components;
using MetroFramework.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using xControls.Class;
using xControls.mapCtrl;

namespace xControls.ctrl
{
    public class xGrid : MetroUserControl
    {

        /// <summary>
        /// Subscribers receive the clicked row's record as sender, not the grid; with no subscriber
        /// a click neither highlights the row nor raises anything.
        /// </summary>
        [Category("Event"), Description("Fires on cell Label click")]
        public event LabelCellCLickEventHandler cellClickEvent;
        public delegate void LabelCellCLickEventHandler(Object sender, EventArgs e);

        public xGrid()
        {
            InitializeComponent();
            htPropNameToHide = new HashSet<String>();
            this.DoubleBuffered = true;
        }

        /// <summary>
        /// Next free table row: 0 means no header has been built yet, and 1 means only the header
        /// is in place.
        /// </summary>
        protected int rowIndex = 0;
        /// <summary>
        /// Property names whose columns are skipped; a change only affects headers and rows built
        /// afterwards, and Clear empties the set.
        /// </summary>
        private HashSet<String> htPropNameToHide;
        protected LanguageManager lngManager = LanguageManager.GetInstance();
        private Color SELECTED_COLOR = Color.LightGray;
        /// <summary>
        /// Color given back to the highlighted row's cells on deselect; it is taken from a cell
        /// only while it still holds Transparent.
        /// </summary>
        private Color lastBkgColor = Color.Transparent;
        /// <summary>
        /// A control in the currently highlighted row, used to find that row again.
        /// </summary>
        private Control lastCtrl = null;
        private TableLayoutPanel tbl;
        private MetroStyleExtender metroStyleExtender;
        private IContainer components = null;
        /// <summary>
        /// The header links and labels that the grid itself made, disposed when the table is
        /// cleared; the records' own controls are left to them.
        /// </summary>
        private List<Control> ownCtrls = new List<Control>();
        /// <summary>
        /// The blank label that setRows puts below the last row.
        /// </summary>
        private Label lblEnd;
        public void hideColumn(String propName)
        {
            htPropNameToHide.Add(propName);
        }
        public void showColumn(String propName)
        {
            if (htPropNameToHide.Contains(propName))
                htPropNameToHide.Remove(propName);
        }

        /// <summary>
        /// Detaches the table from this control and suspends the table's layout while it is
        /// rebuilt. It hides the base method, so the detaching only happens through an xGrid
        /// reference, and it must be paired with one of the ResumeLayout overloads below, which put
        /// the table back.
        /// </summary>
        public new void SuspendLayout()
        {
            if (this.Controls.Contains(tbl))
                this.Controls.Remove(tbl);
            tbl.SuspendLayout();
        }
        public new void ResumeLayout()
        {
            if (!this.Controls.Contains(tbl))
                this.Controls.Add(tbl);
            tbl.ResumeLayout();
        }
        public new void ResumeLayout(bool force)
        {
            if (!this.Controls.Contains(tbl))
                this.Controls.Add(tbl);
            tbl.ResumeLayout(force);
        }

        /// <summary>
        /// Resets the table to no header and no rows, and also forgets every hidden column name, so
        /// hideColumn has to be called again after it.
        /// </summary>
        public void Clear()
        {
            this.SuspendLayout();
            tbl.Controls.Clear();
            ownCtrls.ForEach(c => c.Dispose());
            ownCtrls.Clear();
            rowIndex = 0;
            tbl.RowCount = 2;
            tbl.ColumnCount = 0;
            tbl.ColumnStyles.Clear();
            tbl.RowStyles.Clear();
            htPropNameToHide.Clear();
            this.ResumeLayout();
        }
        /// <summary>
        /// Because Clear forgets hidden names first, this header shows every property not hidden by
        /// its attribute.
        /// </summary>
        public void Clear(Type t)
        {
            this.Clear();
            this.setHeader(t);
        }
        /// <summary>
        /// Rebuilds the whole table for the list. Unlike Clear it keeps the hidden column names, so
        /// hideColumn calls made beforehand still apply; the control stays hidden while rows are
        /// added and is shown again after a forced layout.
        /// </summary>
        public void setData<T>(List<T> data)
        {
            this.SuspendLayout();
            this.Visible = false;
            tbl.Controls.Clear();
            ownCtrls.ForEach(c => c.Dispose());
            ownCtrls.Clear();
            rowIndex = 0;

            tbl.RowCount = 2;
            tbl.ColumnCount = 0;
            tbl.ColumnStyles.Clear();
            tbl.RowStyles.Clear();

            setHeader(typeof(T));
            setRows<T>(data);
            this.ResumeLayout(true);
            this.Visible = true;
        }

        /// <summary>
        /// Scrolling belongs to the inner table, so the designer's AutoScroll = true on this
        /// control lands there too.
        /// </summary>
        public override bool AutoScroll { get => tbl.AutoScroll; set => tbl.AutoScroll = value; }

        /// <summary>
        /// Adds one header link per visible property in row 0 and exactly one column style for
        /// each, so ColumnStyles.Count ends up equal to the number of visible columns, which
        /// SelectRow and the color methods rely on.
        /// </summary>
        protected void setHeader(Type t)
        {
            int ind = 0;
            foreach (PropertyInfo pi in t.GetProperties())
            {
                bool hiddenByName = htPropNameToHide.Contains(pi.Name);
                var pAttr = (xGridFieldAttribute)System.Attribute.GetCustomAttribute(pi, typeof(xGridFieldAttribute));
                if (hiddenByName || (pAttr != null && pAttr.Hide))
                    continue;

                var button = new MetroLink();
                ownCtrls.Add(button);
                button.AutoSize = false;
                button.Dock = DockStyle.Fill;

                tbl.Controls.Add(button, ind, 0);
                if (pAttr == null)
                {
                    button.Text = lngManager.TranslateStatic("GRID_" + pi.Name);
                    tbl.ColumnStyles.Add(new ColumnStyle() { SizeType = SizeType.AutoSize });
                }
                else
                {
                    button.Text = lngManager.TranslateStatic(pAttr.LngId);

                    // ColWidth picks the sizing: a positive value is pixels, a negative value is a
                    // percentage of its magnitude (-25 gives 25 percent), and zero sizes the
                    // column to its content.
                    if (pAttr.ColWidth > 0)
                    {
                        tbl.ColumnStyles.Add(new ColumnStyle() { SizeType = SizeType.Absolute, Width = pAttr.ColWidth });
                    }

                    else if (pAttr.ColWidth < 0)
                    {
                        tbl.ColumnStyles.Add(new ColumnStyle() { SizeType = SizeType.Percent, Width = -pAttr.ColWidth });
                    }
                    else if (pAttr.ColWidth == 0)
                    {
                        tbl.ColumnStyles.Add(new ColumnStyle() { SizeType = SizeType.AutoSize });
                    }
                }
                ind++;
            }
            // The header row is 20 pixels high, and rowIndex moves to 1, the first data row.
            tbl.RowStyles.Add(new RowStyle(SizeType.Absolute, 20));
            rowIndex++;
        }
        /// <summary>
        /// Adds the rows without suspending layout for each one, since the caller already holds the
        /// suspension, then puts the blank end label in the row after the last record.
        /// </summary>
        protected void setRows<T>(List<T> data)
        {
            foreach (T dataRow in data)
            {
                AddRow<T>(dataRow, false);
            }
            var lbl = new Label();
            ownCtrls.Add(lbl);
            lblEnd = lbl;
            lbl.Text = "";
            tbl.Controls.Add(lbl, 0, rowIndex);
        }
        public void AddRow<T>(T dataRow)
        {
            AddRow<T>(dataRow, true);
        }
        /// <summary>
        /// Row styles are added one per row, so RowStyles.Count is rowIndex + 1 after the add below
        /// and RowStyles[rowIndex] is this row's style; the header has to be in place first for
        /// that to hold.
        /// </summary>
        private void AddRow<T>(T dataRow, bool suspendLayout)
        {
            if (suspendLayout)
                this.SuspendLayout();
            if (rowIndex == 0)
            {
                // For a first row on an empty grid, the header is built from the record's runtime
                // type, not from T. The designer's column and row styles go first.
                tbl.ColumnStyles.Clear();
                tbl.RowStyles.Clear();
                setHeader(dataRow.GetType());
            }
            // The blank label that closes the table moves below the new row.
            if (lblEnd != null && !lblEnd.IsDisposed) tbl.SetRow(lblEnd, rowIndex + 1);

            int ind = 0;
            tbl.RowStyles.Add(new RowStyle(SizeType.Absolute, 20));
            // Cells are placed by walking the runtime type's properties with the same hiding test
            // as setHeader, so they line up with the header only when that walk yields the same
            // visible properties.
            foreach (PropertyInfo pi in dataRow.GetType().GetProperties())
            {
                bool hiddenByName = htPropNameToHide.Contains(pi.Name);
                var value = pi.GetValue(dataRow, null);
                var pAttr = (xGridFieldAttribute)System.Attribute.GetCustomAttribute(pi, typeof(xGridFieldAttribute));
                if (hiddenByName || (pAttr != null && pAttr.Hide))
                    continue;
                // A control held by the record goes into the cell as it is and the row grows to 36
                // pixels; toggles keep their own size instead of filling the cell, and a selection
                // or click on the control reports the record through L_Click.
                if (value is xMapControl)
                {
                    tbl.RowStyles[rowIndex].Height = 36;
                    tbl.Controls.Add((xMapControl)value, ind++, rowIndex);
                    if (!(value is xMapToggleControl))
                    {
                        ((xMapControl)value).Dock = DockStyle.Fill;
                    }
                    ((xMapControl)value).ItemSelected += (sender, e) => L_Click(new DataObj { sender = (xMapControl)value, data = dataRow }, null);
                }
                else if (value is Control)
                {
                    tbl.RowStyles[rowIndex].Height = 36;
                    tbl.Controls.Add((Control)value, ind++, rowIndex);
                    if (!(value is MetroFramework.Controls.MetroToggle))
                    {
                        ((Control)value).Dock = DockStyle.Fill;
                    }
                    ((Control)value).Click += (sender, e) => L_Click(new DataObj { sender = (Control)value, data = dataRow }, null);
                }
                else
                {

                    // Any other value is shown as text in a label the grid owns; a null value
                    // leaves the label's text unset.
                    var lbl = new MetroLabel();
                    ownCtrls.Add(lbl);
                    lbl.AutoSize = false;
                    if (value != null)
                    {
                        lbl.Text = value.ToString();
                    }
                    lbl.Dock = DockStyle.Fill;

                    tbl.Controls.Add(lbl, ind++, rowIndex);
                    lbl.Click += (sender, e) => L_Click(new DataObj { sender = lbl, data = dataRow }, null);
                }
            }
            rowIndex++;
            if (suspendLayout)
                this.ResumeLayout();
        }
        /// <summary>
        /// sender here is the DataObj built in AddRow, carrying the clicked control and its record;
        /// the previous row is restored before the new one is highlighted, so only one row is
        /// marked.
        /// </summary>
        private void L_Click(Object sender, EventArgs e)
        {
            if (cellClickEvent != null)
            {
                var o = ((DataObj)sender).sender;
                if (lastCtrl != null)
                {
                    SelectRow(lastCtrl, false);
                }
                lastCtrl = o;
                SelectRow(o);
            }
            object record = ((DataObj)sender).data;
            cellClickEvent?.Invoke(record, e);
        }

        /// <summary>
        /// Colors every column of ctrl's row, so each cell in that row must hold a control. Worked
        /// case: with lastBkgColor still Transparent, the first cell's color, say White, is saved
        /// and every cell turns LightGray; deselecting later paints all of them White.
        /// </summary>
        private void SelectRow(Control ctrl, bool select = true)
        {
            var row = tbl.GetRow(ctrl);
            for (int i = 0; i < tbl.ColumnStyles.Count; i++)
            {
                var c = tbl.GetControlFromPosition(i, row);
                if (!select)
                    c.BackColor = lastBkgColor;
                else
                {
                    lastBkgColor = (lastBkgColor == Color.Transparent) ? c.BackColor : lastBkgColor;
                    // MetroLabel only paints BackColor when CustomBackground is set.
                    if (c is MetroLabel)
                        ((MetroLabel)c).CustomBackground = true;
                    c.BackColor = SELECTED_COLOR;
                }


                c.Refresh();
            }
        }
        /// <summary>
        /// nr is a table row, so 0 is the header and the first record is row 1.
        /// </summary>
        public void SetRowBackColor(int nr, Color col)
        {
            for (int j = 0; j < tbl.ColumnStyles.Count; j++)
            {
                SetCellBackColor(nr, j, col);
            }
        }
        /// <summary>
        /// Takes the row first and then the column, the reverse of GetControlFromPosition's order.
        /// </summary>
        public void SetCellBackColor(int nr, int nc, Color col)
        {
            var cellCtrl = tbl.GetControlFromPosition(nc, nr);
            if (cellCtrl is MetroLabel)
                ((MetroLabel)cellCtrl).CustomBackground = true;
            cellCtrl.BackColor = col;
            cellCtrl.Refresh();
        }
        /// <summary>
        /// Repaints each cell of row nr, with the header at row 0.
        /// </summary>
        public void RefreshRowControl(int nr)
        {
            for (int j = 0; j < tbl.ColumnStyles.Count; j++)
            {
                RefreshCellControl(nr, j);
            }
        }
        public void RefreshCellControl(int nr, int nc)
        {
            var cellCtrl = tbl.GetControlFromPosition(nc, nr);
            cellCtrl.Refresh();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The SuspendLayout and ResumeLayout calls here resolve to this class's
        /// own versions, which use tbl, so tbl is created before them. The three columns and four
        /// rows set here are placeholders that Clear, setData or a first AddRow on a new grid
        /// discard.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tbl = new System.Windows.Forms.TableLayoutPanel();
            this.metroStyleExtender = new MetroFramework.Components.MetroStyleExtender(this.components);
            this.SuspendLayout();
            // 
            // tbl
            // 
            this.metroStyleExtender.SetApplyMetroTheme(this.tbl, true);
            this.tbl.AutoScroll = true;
            this.tbl.BackColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.tbl.CellBorderStyle = System.Windows.Forms.TableLayoutPanelCellBorderStyle.Single;
            this.tbl.ColumnCount = 3;
            this.tbl.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33332F));
            this.tbl.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33334F));
            this.tbl.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33334F));
            this.tbl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tbl.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.tbl.Location = new System.Drawing.Point(0, 0);
            this.tbl.Margin = new System.Windows.Forms.Padding(0);
            this.tbl.Name = "tbl";
            this.tbl.Padding = new System.Windows.Forms.Padding(0, 0, 18, 0);
            this.tbl.RowCount = 4;
            this.tbl.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tbl.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tbl.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tbl.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tbl.Size = new System.Drawing.Size(535, 215);
            this.tbl.TabIndex = 0;
            // 
            // xGrid
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.Controls.Add(this.tbl);
            this.Name = "xGrid";
            this.Size = new System.Drawing.Size(535, 215);
            this.ResumeLayout(false);
        }
    }
}
