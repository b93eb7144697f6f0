/*
 * Builds editor controls for one MapSection and turns user actions into read and write requests
 * that carry MapItem arrays. A constructor given a section, and optionally a group index, sets up
 * the buttons and lays the items out in one of three ways: in one scrolling panel, in one tab per
 * group, or, for a repeated section, in one view per block chosen with numRepeat. numRepeat.Tag
 * holds the block dictionary and htPanelRepeat caches each built view; the view builders and the
 * Read/Write handlers share both. Child editor events are re-raised from this control, and the
 * AutoRead checkbox drives a timer that calls doRead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CoreLib.IniMap;
using xControls.mapCtrl;

namespace belmeVio.Controls.Containers
{
    public partial class ctrlMapContainer : MetroFramework.Controls.MetroUserControl
    {
        /// <summary>
        /// Section whose items are shown; getCtrlFromItem reads its Mode, so it must be assigned
        /// before any editor is built.
        /// </summary>
        private MapSection mapSection;
        /// <summary>
        /// Group names by index; a group key gets a tab only when it is below this array's length.
        /// </summary>
        private string[] groupName;
        /// <summary>
        /// Built view per block number, filled on first visit so a block's editors are made once
        /// and reused when numRepeat returns to it.
        /// </summary>
        private Dictionary<int,Control> htPanelRepeat;
        /// <summary>
        /// Leaves every optional control hidden as designed, with no section and no click handlers
        /// attached.
        /// </summary>
        public ctrlMapContainer()
        {
            InitializeComponent();
        }

        public ctrlMapContainer(MapSection mS)
        {
            InitializeComponent();
            setMapSection(mS);
        }

        public ctrlMapContainer(MapSection mS, int groupID)
        {
            InitializeComponent();
            setMapSectionGroup(mS, groupID);
        }
        private void setMapSection(MapSection mS)
        {
            mapSection = mS;
            groupName = mS.Groups.ToArray();
            btnRead.Click += BtnRead_Click;
            btnWrite.Click += BtnWrite_Click;
            btnRead.Visible = true;
            btnWrite.Visible = mS.Mode == MapSection.SMode.READWRITE;
            // AutoRead is offered only for read-only sections; for any other mode the box is also
            // unchecked, which through chkAutoRead_CheckedChanged keeps the timer off.
            if (mS.Mode == MapSection.SMode.READONLY)
            {
                chkAutoRead.Visible = true;
            }
            else
            {
                chkAutoRead.Visible = false;
                chkAutoRead.Checked = false;
            }
            // A section with no items leaves the container empty; Repeated of 0 or 1 lays the
            // items out once, larger values split them into blocks.
            if (mS.Items.Count == 0) { }
            else if (mS.Repeated <= 1)
            {
                if (mS.Groups.Count == 0)
                {
                    pnlBaseContainer.AutoScroll = true;
                    AddMapItem(pnlBaseContainer, mS.Items.ToArray());
                }
                else
                {
                    MetroFramework.Controls.MetroTabControl tabCtrl = new MetroFramework.Controls.MetroTabControl();
                    tabCtrl.Dock = DockStyle.Fill;
                    tabCtrl.Multiline = true;
                    pnlBaseContainer.Controls.Add(tabCtrl);
                    // Keys are indexes into groupName; a key at or past the array's length gets no
                    // tab, so its items are not shown.
                    var items = mS.GetItemsByGroup();
                    foreach (var groupID in items.Keys)
                    {
                        if (groupName.Length > groupID)
                        {
                            var page = new MetroFramework.Controls.MetroTabPage()
                            {
                                Text = groupName[groupID],
                                Padding = new Padding(3)
                            };
                            var basePanel = new MetroFramework.Controls.MetroPanel()
                            {
                                Dock = DockStyle.Fill,
                                AutoScroll = true,
                                Name = "basePanel"
                            };
                            page.Controls.Add(basePanel);
                            AddMapItem(basePanel, items[groupID].ToArray());
                            tabCtrl.TabPages.Add(page);
                        }
                    }
                }

            }
            else
            {  
                // Flat per-block panels when the section has no groups, tabbed ones otherwise.
                setRepeatPanel(mS.GetItemsByRepeatedGroup(), mS.Groups.Count == 0);
            }
        }

        /// <summary>
        /// One view per block number, picked with numRepeat; gItem holds each block's items by group.
        /// </summary>
        private void setRepeatPanel(Dictionary<int, Dictionary<int, List<MapItem>>> gItem, bool noGroup)
        {
            htPanelRepeat = new Dictionary<int, Control>();
            numRepeat.Visible = true;
            numRepeat.Tag = gItem;
            // The range comes from the first and last keys in the dictionary's enumeration order,
            // e.g. keys 1, 2, 3 give 1..3.
            int minSelect = gItem.Keys.First();
            numRepeat.Minimum = minSelect;
            numRepeat.Maximum = gItem.Keys.Last();
            // Value is set and the first block built before ValueChanged is hooked, so this setup
            // does not run the handler and build the view twice.
            numRepeat.Value = minSelect;
            if (noGroup)
            {
                setNoGroupPanelRepeat(minSelect, gItem);
                numRepeat.ValueChanged += NumRepeat_ValueChangedNoGroup;
            }
            else
            {
                setGroupPanelRepeat(minSelect, gItem);
                numRepeat.ValueChanged += NumRepeat_ValueChangedGroup;
            }
        }

        /// <summary>
        /// Same button and AutoRead setup as setMapSection, but only the items of group groupID are
        /// shown, without tabs.
        /// </summary>
        private void setMapSectionGroup(MapSection mS, int groupID)
        {
            mapSection = mS;
            groupName = mS.Groups.ToArray();
            btnRead.Click += BtnRead_Click;
            btnWrite.Click += BtnWrite_Click;
            btnRead.Visible = true;
            btnWrite.Visible = mS.Mode == MapSection.SMode.READWRITE;
            if (mS.Mode == MapSection.SMode.READONLY)
            {
                chkAutoRead.Visible = true;
            }
            else
            {
                chkAutoRead.Visible = false;
                chkAutoRead.Checked = false;
            }
            var items = mS.GetItemsByGroup();
            var subitems = items[groupID];
            if (subitems == null || subitems.Count == 0){ }
            else if (mS.Repeated <= 1)
            {
                // Unrepeated group items go straight into the base panel, stacked by AddMapItem.
                AddMapItem(pnlBaseContainer, subitems.ToArray());
            }
            else
            {
                // Each block shows only this group's items.
                setRepeatPanel(subitems.GroupBy(i => i.RepeatId).ToDictionary(b => b.Key, b => new Dictionary<int, List<MapItem>> { { groupID, b.ToList() } }), true);
            }
        }
        private void NumRepeat_ValueChangedNoGroup(object sender, EventArgs e)
        {
            // The spinner is disabled and DoEvents lets that state paint before a possibly slow
            // first build of the block's editors; it is enabled again after RepeatNum is raised.
            numRepeat.Enabled = false;
            Application.DoEvents();
            int selectedValue = (int)numRepeat.Value;
            // The block dictionary is read back from the sender's Tag, which setRepeatPanel set on
            // numRepeat.
            var items = (Dictionary<int, Dictionary<int, List<MapItem>>>)((Control)sender).Tag;
            setNoGroupPanelRepeat(selectedValue, items);
            // RepeatNum is raised with null event args, once the new block is on screen.
            if (RepeatNum != null)
                RepeatNum(this, null);
            numRepeat.Enabled = true;
        }
        private void NumRepeat_ValueChangedGroup(object sender, EventArgs e)
        {
            numRepeat.Enabled = false;
            Application.DoEvents();
            int selectedValue = (int)numRepeat.Value;
            var items = (Dictionary<int, Dictionary<int, List<MapItem>>>)((Control)sender).Tag;
            setGroupPanelRepeat(selectedValue, items);
            if (RepeatNum != null)
                RepeatNum(this, null);
            numRepeat.Enabled = true;
        }
        /// <summary>
        /// Clearing only detaches the current view; the cached panel stays in htPanelRepeat. On
        /// first visit the block's items from all its groups are flattened into one stacked list.
        /// </summary>
        private void setNoGroupPanelRepeat(int nr,Dictionary<int, Dictionary<int, List<MapItem>>> gItem)
        {
            pnlBaseContainer.Controls.Clear();
            if (!htPanelRepeat.ContainsKey(nr))
            {
                var basePanel = new Panel();
                basePanel.Dock = DockStyle.Fill;
                basePanel.AutoScroll = true;
                htPanelRepeat.Add(nr, basePanel);
                pnlBaseContainer.Controls.Add(basePanel);
                AddMapItem(basePanel, gItem[nr].Values.SelectMany(g => g).ToArray());
            }
            pnlBaseContainer.Controls.Add(htPanelRepeat[nr]);
        }
        /// <summary>
        /// Like setNoGroupPanelRepeat, but builds one tab per named group of block nr, with tighter
        /// page padding.
        /// </summary>
        private void setGroupPanelRepeat(int nr, Dictionary<int, Dictionary<int, List<MapItem>>> gItem)
        {
            pnlBaseContainer.Controls.Clear();
            if (!htPanelRepeat.ContainsKey(nr))
            {
                MetroFramework.Controls.MetroTabControl tabCtrl = new MetroFramework.Controls.MetroTabControl();
                tabCtrl.Dock = DockStyle.Fill;
                tabCtrl.Multiline = true;
                htPanelRepeat.Add(nr, tabCtrl);
                pnlBaseContainer.Controls.Add(tabCtrl);
                foreach (var groupID in gItem[nr].Keys)
                {
                    if (groupName.Length > groupID)
                    {
                        var page = new MetroFramework.Controls.MetroTabPage()
                        {
                            Text = groupName[groupID],
                            Padding = new Padding(1)
                        };
                        var basePanel = new MetroFramework.Controls.MetroPanel()
                        {
                            Dock = DockStyle.Fill,
                            AutoScroll = true,
                            Name = "basePanel"
                        };

                        page.Controls.Add(basePanel);

                        AddMapItem(basePanel, gItem[nr][groupID].ToArray());
                        tabCtrl.TabPages.Add(page);
                    }
                }
            }
            pnlBaseContainer.Controls.Add(htPanelRepeat[nr]);
        }
        /// <summary>
        /// Stacks one editor per visible item from top to bottom in array order, each as wide as
        /// the container and anchored to stretch with it. Hidden items are skipped and take no
        /// space; e.g. heights 25 and 30 give tops 0 and 25. Layout is suspended while adding so it
        /// runs once at the end.
        /// </summary>
        private void AddMapItem(Control container, MapItem[] mItems)
        {
            container.SuspendLayout();
            Padding cmargin = new Padding(0);
            int currentTop = 0;
            foreach (var item in mItems)
            {
                if (!item.Hidden)
                {
                    xMapControl c = getCtrlFromItem(item);
                    c.Width = container.Width;
                    c.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                    c.Margin = cmargin;
                    
                    c.Top = currentTop;
                    currentTop += c.Height;
                    container.Controls.Add(c);

                }
            }
            container.ResumeLayout();
        }
        /// <summary>
        /// Re-raised with the child editor as sender, so listeners can tell which item was
        /// selected.
        /// </summary>
        protected void CtrlInt_ItemSelected(object sender, EventArgs e)
        {
            if (ItemSelected != null)
                ItemSelected(sender, e);
        }
        /// <summary>
        /// Re-raised with the child editor as sender, so listeners can tell which item changed.
        /// </summary>
        protected void CtrlInt_ValueChanged(object sender, EventArgs e)
        {
            if (ValueChanged != null)
                ValueChanged(sender, e);
        }
        /// <summary>
        /// Raises RequestRead with the items as sender: all of the section's items when no repeat
        /// view exists (numRepeat.Tag null), otherwise only the shown block's items, gathered
        /// across its groups. Nothing happens without a subscriber.
        /// </summary>
        public void doRead()
        {
            if (RequestRead != null)
            {
                if (numRepeat.Tag == null)
                    RequestRead(mapSection.Items.ToArray(), e: new EventArgs());
                else
                {
                    int currentRepeat = (int)numRepeat.Value;
                    var items = (Dictionary<int, Dictionary<int, List<MapItem>>>)numRepeat.Tag;
                    List<MapItem> toRequest = new List<MapItem>();
                    foreach (var subitem in items[currentRepeat].Keys)
                    {
                        toRequest.AddRange(items[currentRepeat][subitem]);
                    }
                    RequestRead(toRequest.ToArray(), e: new EventArgs());
                }
            }
        }
        protected void BtnRead_Click(object sender, EventArgs e)
        {
            doRead();         
        }
        /// <summary>
        /// Picks items the same way as doRead but raises RequestWrite; the button is visible only
        /// for READWRITE sections.
        /// </summary>
        protected void BtnWrite_Click(object sender, EventArgs e)
        {
            if (RequestWrite != null)
            {
                if (numRepeat.Tag == null)
                    RequestWrite(mapSection.Items.ToArray(), e: new EventArgs());
                else
                {
                    int currentRepeat = (int)numRepeat.Value;
                    var items = (Dictionary<int, Dictionary<int, List<MapItem>>>)numRepeat.Tag;
                    List<MapItem> toRequest = new List<MapItem>();
                    foreach (var subitem in items[currentRepeat].Keys)
                    {
                        toRequest.AddRange(items[currentRepeat][subitem]);
                    }
                    RequestWrite(toRequest.ToArray(), e: new EventArgs());
                }
            }
        }

        /// <summary>
        /// The designer sets the interval to 2000 ms, so while checked doRead runs every two
        /// seconds.
        /// </summary>
        private void chkAutoRead_CheckedChanged(object sender, EventArgs e)
        {
            tmrAutoRefresh.Enabled = chkAutoRead.Checked;
        }

        private void tmrAutoRefresh_Tick(object sender, EventArgs e)
        {
            Console.WriteLine("ok");
            doRead();
        }

        /// <summary>
        /// Stops auto reading; call when the control is no longer used so the timer stops raising
        /// RequestRead.
        /// </summary>
        public void releaseResource()
        {
            tmrAutoRefresh.Enabled = false;
            chkAutoRead.Checked = false;
        }

        
    }
}
