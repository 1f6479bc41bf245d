using System;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using System.Data;
using Dalvatro.SYSADEX.Data;
using Dalvatro.SYSADEX.Util;
using System.Collections.Generic;

namespace Dalvatro.SYSADEX.Common
{
    /// <summary>
    /// Lets FilterDropDownItems handlers decide which dropdown items are copied onto a tool item.
    /// </summary>
    public class FilterDropDownItemsEventArgs : EventArgs
    {
        private ToolStripItem ioItem;
        /// <summary>
        /// Starts as true, and OnFilterDropDownItems copies only items whose Filtered is false, so
        /// a handler must clear it to keep an item.
        /// </summary>
        private bool ibFiltered = true;

        public FilterDropDownItemsEventArgs(ToolStripItem aoItem)
        {
            ioItem = aoItem;
        }

        public ToolStripItem Item
        {
            get { return ioItem; }
        }

        public bool Filtered
        {
            get { return ibFiltered; }
            set { ibFiltered = value; }
        }
    }

    /// <summary>
    /// Raised before a split button takes the text, image and help of a chosen child; setting
    /// AllowDefaultAction to false leaves the button unchanged.
    /// </summary>
    public class SplitButtonChangeTextEventArgs : EventArgs
    {
        private MenuActionItem ioItemClicked;
        private bool ibAllowDefaultAction = true;

        public SplitButtonChangeTextEventArgs(MenuActionItem aoItemClicked)
        {
            ioItemClicked = aoItemClicked;
        }

        public MenuActionItem ItemClicked
        {
            get { return ioItemClicked; }
        }

        public bool AllowDefaultAction
        {
            get { return ibAllowDefaultAction; }
            set { ibAllowDefaultAction = value; }
        }
    }

    /// <summary>
    /// Wraps one menu ToolStripItem and keeps its text, enabled, checked and visible state in step
    /// with its toolbar item (ToolItem) and its dropdown copy (DropDownItem).
    /// </summary>
    public class MenuActionItem
    {
        #region Fields

        private ToolStripItem ioItem;
        private MenuActionManager ioOwner;
        private string isMicroHelp;
        private ToolStripItem ioToolItem;
        private Hashtable ioContextMenu;
        private EventHandler ioMenuEnter;
        private EventHandler ioMenuLeave;
        private object ioTag;
        private ToolStripItem ioSelectedItem;
        private ToolStripItem ioDropDownItem;
        #endregion

        #region Events

        /// <summary>
        /// When split button auto change button's text to text of dropdown item. You can
        /// set <see cref="SplitButtonChangeTextEventArgs.AllowDefaultAction">
        /// AllowDefaultAction</see>
        /// to false to prevent this.
        /// </summary>
        public event EventHandler<SplitButtonChangeTextEventArgs> SplitButtonChangeText;

        public event EventHandler<FilterDropDownItemsEventArgs> FilterDropDownItems;

        #endregion

        #region Constructor

        public MenuActionItem(MenuActionManager aoOwner, ToolStripItem aoMenu)
        {
            ioItem = aoMenu;
            ioOwner = aoOwner;
            // Missing text is looked up as the "<Name>_text" resource.
            if (String.IsNullOrEmpty(aoMenu.Text))
                aoMenu.Text = Convert.ToString(ioOwner.Resources.GetResource(aoMenu.Name + "_text"));

            string lsKey = aoMenu.Name + "_microHelp";
            // Help text comes from the "<Name>_microHelp" resource.
            isMicroHelp = StringUtils.ToString(ioOwner.Resources.GetResource(lsKey)); 

            // Falls back to the text with "&" mnemonic markers removed, for example "&Open" gives
            // "Open".
            if (isMicroHelp == null)
                isMicroHelp = aoMenu.Text.Replace("&", "");
        }
        #endregion

        #region Properties

        /// <summary>
        /// Menu item of type ToolStripMenuItem, ToolStripSplitButton or <see cref="ToolStripButton"/>.
        /// </summary>
        public ToolStripItem Item
        {
            get { return ioItem; }
        }

        /// <summary>
        /// This method is used to associate ToolStripItem with MenuActionItem. This method is mainly 
        /// used by MenuActionItem itself when constructing ToolItems. One usecase is that, if SplitButton's 
        /// drop down items has been changed programmatically, you can call this method afterwards 
        /// it to reconstruct all drop down items. The current MicroHelp of this item is kept.
        /// </summary>
        /// <param name="aoToolItem">
        /// ToolItem associated with this MenuActionItem. It can be ToolStripSplitButton or ToolStripButton.
        /// Normally, this is the second tier of ToolStripItem. For example, you have ToolStripMenuItem,
        /// ToolStripSplitButton and ToolStripMenuItem, this item should be ToolStripSplitButton. Normally, 
        /// this is done internally (when MenuActionManager loads its items). 
        /// </param>
        public void SetItem(ToolStripItem aoToolItem)
        {
            // Passes the current MicroHelp back in, so re-attaching a tool item does not change
            // its help text.
            SetItem(aoToolItem, MicroHelp);
        }

        /// <summary>
        /// This method is used to associate ToolStripItem with MenuActionItem. This method is mainly 
        /// used by MenuActionItem itself when constructing ToolItems. One usecase is that, if SplitButton's 
        /// drop down items has been changed programmatically, you can call this method afterwards 
        /// it to reconstruct all drop down items.
        /// </summary>
        /// <param name="aoToolItem">
        /// ToolItem associated with this MenuActionItem. It can be ToolStripSplitButton or ToolStripButton.
        /// Normally, this is the second tier of ToolStripItem. For example, you have ToolStripMenuItem,
        /// ToolStripSplitButton and ToolStripMenuItem, this item should be ToolStripSplitButton. Normally, 
        /// this is done internally (when MenuActionManager loads its items).
        /// </param>
        /// <param name="asMicroHelp">
        /// MicroHelp for this item
        /// </param>
        public void SetItem(ToolStripItem aoToolItem, string asMicroHelp)
        {
            ToolItem = aoToolItem;
            MicroHelp = asMicroHelp;
        }

        /// <summary>
        /// Drop down items of this MenuActionItem being clicked
        /// </summary>
        public ToolStripItemCollection DropDownItems
        {
            // Returns an empty shared collection for items that have no DropDownItems property.
            get { return ioOwner.GetDropDownItems(ioItem); }
        }

        /// <summary>
        /// If this is a item of dropdown, this property represents item in Menu Strip. Otherwise, 
        /// this property is null.
        /// </summary>
        public ToolStripItem DropDownItem
        {
            get { return ioDropDownItem; }
        }

        /// <summary>
        /// Text of this menu item
        /// </summary>
        public string Text
        {
            get { return ioItem.Text; }
            set
            {
                ioItem.Text = value;
                if (ioDropDownItem != null)
                    ioDropDownItem.Text = value;
                if (ToolItem != null)
                    ToolItem.Text = value;
            }
        }

        /// <summary>
        /// Associates MenuActionItem with an object
        /// </summary>
        public object Tag
        {
            get { return ioTag; }
            set { ioTag = value; }
        }

        /// <summary>
        /// MicroHelp text of this menu action item.
        /// </summary>
        public string MicroHelp
        {
            get { return isMicroHelp; }
            set
            {
                isMicroHelp = value;
                if (ioToolItem != null)
                    ioToolItem.ToolTipText = isMicroHelp;
            }
        }

        /// <summary>
        /// ToolItem of this MenuActionItem. ToolItem could be <see cref="ToolStripButton"/> 
        /// or <see cref="ToolStripSplitButton"/>. Normally, this property is internally managed.
        /// </summary>
        public ToolStripItem ToolItem
        {
            get { return ioToolItem; }
            // Each assignment adds the hover handlers again and rebuilds the dropdown copies in
            // place of the earlier ones, as SetItem documents.
            set
            {
                ioToolItem = value;
                if (ioToolItem != null)
                {
                    // The handlers are created once and reused, so every tool item and copied item
                    // shares the same delegates.
                    if (ioMenuEnter == null)
                    {
                        ioMenuEnter = new EventHandler(MenuItem_Enter);
                        ioMenuLeave = new EventHandler(MenuItem_Leave);
                    }

                    ioToolItem.ToolTipText = isMicroHelp;
                    if (ioToolItem.Text == "")
                        ioToolItem.Text = Text.Replace("&", "");
                    ioToolItem.Visible = true;
                    ioToolItem.Enabled = Enabled;
                    ioToolItem.MouseEnter += ioMenuEnter;
                    ioToolItem.MouseLeave += ioMenuLeave;

                    // Only menus that have children get the item map and dropdown copies;
                    // elsewhere ioContextMenu stays null.
                    if (DropDownItems.Count > 0)
                    {
                        ioContextMenu = new Hashtable();
                        ToolStripItemCollection loCopies = ioOwner.GetDropDownItems(ioToolItem);
                        loCopies.Clear();
                        CopyItems(ioItem, ioToolItem);
                        if (ioToolItem is ToolStripSplitButton)
                        {
                            ((ToolStripSplitButton)ioToolItem).ButtonClick -= new EventHandler(ToolItemButtonClick);
                            ((ToolStripSplitButton)ioToolItem).ButtonClick += new EventHandler(ToolItemButtonClick);
                            // The first copied child sets the split button's starting text, image
                            // and help. If a filter dropped every child, the button keeps its own.
                            if (loCopies.Count > 0)
                                OnSplitButtonChangeText((MenuActionItem)ioContextMenu[loCopies[0]]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Controls whether MenuActionItem is enabled. 
        /// If <see cref="ToolItem"/> is not null , ToolItem has the same composite of this MenuActionItem.
        /// If this MenuActionItem is dropdown item, its parent will be notified by invoking protected
        /// method <c>OnEnabledChanged</c>.
        /// </summary>
        public bool Enabled
        {
            get { return ioItem.Enabled; }

            set
            {
                ioItem.Enabled = value;
                if (ioDropDownItem != null)
                    ioDropDownItem.Enabled = value;

                if (ToolItem != null)
                    ToolItem.Enabled = value;

                // A child also updates the copy of itself inside its parent's tool dropdown.
                MenuActionItem loParent = GetParent();
                if (loParent != null)
                    loParent.OnEnabledChanged(this, value);
            }
        }

        /// <summary>
        /// Determines whether MenuActionItem is checked. It applies to 
        /// ToolStripMenuItem and ToolStripSplitButton (only child items)
        /// </summary>
        public bool Checked
        {
            get
            {
                // Reflection is used because only some ToolStripItem types have Checked; for the
                // others, the value reads as false and setting it does nothing.
                PropertyInfo loProperty = ioItem.GetType().GetProperty("Checked");
                if (loProperty != null)
                    return Convert.ToBoolean(loProperty.GetValue(ioItem, null));
                else
                    return false;
            }
            set
            {
                SetChecked(ioItem, value);
                if (ioDropDownItem != null)
                    SetChecked(ioDropDownItem, value);
                if (ioToolItem != null)
                    SetChecked(ioToolItem, value);
            }
        }

        /// <summary>
        /// Determines whethere MenuActionItem is visible. If ToolItem is not null, ToolItem
        /// will visible accordingly.
        /// </summary>
        public bool Visible
        {
            get
            {
                return ioItem.Visible;
            }
            set
            {
                ioItem.Visible = value;
                if (ioToolItem != null)
                    ioToolItem.Visible = value;
                if (ioDropDownItem != null)
                    ioDropDownItem.Visible = value;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Returns null for top-level items, and also when the owner item was never registered with
        /// the manager.
        /// </summary>
        public MenuActionItem GetParent()
        {
            if (ioItem.OwnerItem != null)
                return ioOwner[ioItem.OwnerItem];
            else
                return null;
        }

        public void PerformClick()
        {
            ioItem.PerformClick();
        }
        #endregion

        #region Protected

        protected void SetChecked(ToolStripItem aoItem, bool abValue)
        {
            PropertyInfo loProperty = aoItem.GetType().GetProperty("Checked");
            if (loProperty != null)
                loProperty.SetValue(aoItem, abValue, null);
        }

        protected void OnEnabledChanged(MenuActionItem aoChildMenu, bool abValue)
        {
            if (aoChildMenu.ioDropDownItem != null)
                aoChildMenu.ioDropDownItem.Enabled = abValue;
        }

        /// <summary>
        /// Returns true when the item should be copied; with no subscribers every item is copied.
        /// </summary>
        protected virtual bool OnFilterDropDownItems(ToolStripItem aoItem)
        {
            bool lbResult = true;

            if (FilterDropDownItems != null)
            {
                FilterDropDownItemsEventArgs e = new FilterDropDownItemsEventArgs(aoItem);
                FilterDropDownItems(this, e);
                lbResult = !e.Filtered;
            }

            return lbResult;
        }

        protected virtual void OnSplitButtonChangeText(MenuActionItem aoItem)
        {
            bool lbResult = true;
            // Direct cast: only valid when ToolItem is a ToolStripSplitButton, which every caller
            // checks first.
            ToolStripSplitButton loSplitButton = (ToolStripSplitButton)ToolItem;

            if (SplitButtonChangeText != null)
            {
                SplitButtonChangeTextEventArgs e = new SplitButtonChangeTextEventArgs(aoItem);
                SplitButtonChangeText(this, e);
                lbResult = e.AllowDefaultAction;
            }

            if (lbResult)
            {
                // Keeps the button's old image when the chosen child has none.
                if (aoItem.ioItem.Image != null)
                    loSplitButton.Image = aoItem.ioItem.Image;
                loSplitButton.Text = aoItem.ioItem.Text;
                MicroHelp = aoItem.MicroHelp;
                // Remembered so that clicking the button part of the split button repeats the last
                // chosen child.
                ioSelectedItem = aoItem.ioItem;
            }
        }
        #endregion

        #region Private

        private void ProcessVisible(ToolStripItem aoItem, bool abVisible)
        {
            MenuActionItem loItem = ioOwner[aoItem];

            if (loItem.ToolItem != null)
                loItem.ToolItem.Visible = abVisible;

            if (loItem.ioDropDownItem != null)
                loItem.ioDropDownItem.Visible = abVisible;

            ToolStripItemCollection loCollection = DropDownItems;
            foreach (ToolStripItem loMenuItem in loCollection)
            {
                loItem = ioOwner[loMenuItem];
                if (loItem.ToolItem != null)
                    loItem.ToolItem.Visible = abVisible;

                if (ioOwner.GetDropDownItems(loMenuItem).Count > 0)
                    ProcessVisible(loMenuItem, abVisible);
            }

        }

        #endregion

        #region Event Handlers

        private void MenuItem_Enter(object sender, EventArgs e)
        {
            if (ioOwner.StatusLabel != null)
            {
                MenuActionItem loItem = null;
                if (sender == ioToolItem)
                    loItem = this;
                else if (ioContextMenu != null)
                    loItem = (MenuActionItem)ioContextMenu[sender];

                if (loItem != null)
                    ioOwner.StatusLabel.Text = loItem.MicroHelp;
            }
        }

        private void MenuItem_Leave(object sender, EventArgs e)
        {
            if (ioOwner.StatusLabel != null)
                ioOwner.StatusLabel.Text = "";
        }

        /// <summary>
        /// Builds a copy of the source menu's children inside the destination's DropDownItems and
        /// records each copy in ioContextMenu, pointing to the MenuActionItem of the original.
        /// </summary>
        private void CopyItems(ToolStripItem aoSourceToolItem, ToolStripItem aoDestToolItem)
        {
            PropertyInfo loProperty = aoDestToolItem.GetType().GetProperty("DropDownItems");
            // The destination may have no DropDownItems (for example a plain ToolStripButton);
            // then nothing is copied.
            if (loProperty != null)
            {
                ToolStripItemCollection loToolCollection = (ToolStripItemCollection)
                    loProperty.GetValue(aoDestToolItem, null);
                ToolStripItemCollection loSrcMenu = ioOwner.GetDropDownItems(aoSourceToolItem);

                foreach (ToolStripItem loSrcItem in loSrcMenu)
                {
                    if (!OnFilterDropDownItems(loSrcItem))
                        continue;

                    Type loType = loSrcItem.GetType();
                    ToolStripItem loDestItem = (ToolStripItem)Activator.CreateInstance(loType);
                    // Owner is set before the item is added and skipped in the property copy
                    // below, so the copy's owner is not replaced by the source menu's.
                    loDestItem.Owner = aoSourceToolItem.Owner;
                    loToolCollection.Add(loDestItem);
                    // The source item must already be registered by ProcessMenu, or loComp is null
                    // and the next line throws.
                    MenuActionItem loComp = ioOwner[loSrcItem];
                    loComp.ioDropDownItem = loDestItem;
                    // Hashtable.Add throws if the same copy is added twice, which can only happen
                    // through repeated recursion.
                    ioContextMenu.Add(loDestItem, loComp);
                    PropertyInfo[] loProperties = loType.GetProperties();
                    foreach (PropertyInfo loInfo in loProperties)
                    {
                        if (loInfo.CanRead)
                        {
                            // Children are copied recursively instead of assigning the collection,
                            // which has no setter.
                            if (loInfo.Name == "DropDownItems")
                                CopyItems(loSrcItem, loDestItem);
                            else if (loInfo.CanWrite && loInfo.Name != "Owner")
                            {
                                object loValue = loInfo.GetValue(loSrcItem, null);
                                loInfo.SetValue(loDestItem, loValue, null);
                            }
                        }
                    }
                    // Set after the property loop so that a hidden source still gives a visible
                    // copy.
                    loDestItem.Visible = true;
                    loDestItem.MouseEnter += ioMenuEnter;
                    loDestItem.MouseLeave += ioMenuLeave;
                    loDestItem.Click += new EventHandler(NewStripItemClick);
                    // Set again after the loop so the copy always shows the source image.
                    loDestItem.Image = loSrcItem.Image;
                }
            }
        }

        private void ToolItemButtonClick(object sender, EventArgs e)
        {
            if (ioSelectedItem != null)
                ioSelectedItem.PerformClick();
        }

        /// <summary>
        /// A click on a copy runs the original menu item, after updating the split button face when
        /// ToolItem is a split button.
        /// </summary>
        private void NewStripItemClick(object sender, EventArgs e)
        {
            MenuActionItem loItem = (MenuActionItem)ioContextMenu[sender];
            if (loItem != null)
            {
                if (ToolItem is ToolStripSplitButton)
                    OnSplitButtonChangeText(loItem);
                loItem.PerformClick();
            }
        }

        #endregion
    }

    /// <summary>
    /// Registers every item of a MenuStrip, shows each item's MicroHelp in the status label on
    /// hover, and enables named groups of items together.
    /// </summary>
    public class MenuActionManager
    {
        #region Fields

        private MenuStrip ioMainMenu;
        private ToolStrip ioToolBar;
        private ToolStripStatusLabel ioStatusLabel;
        private Hashtable ioMenuItems = new Hashtable();
        private Dictionary<string, List<ToolStripItem>> ioGroups = 
            new Dictionary<string, List<ToolStripItem>>();
        private EventHandler ioMenuEnter;
        private EventHandler ioMenuLeave;
        private IResourceProvider ioResources;
        /// <summary>
        /// Shared empty result for items without dropdowns; callers must not add to it.
        /// </summary>
        private static ToolStripItemCollection soEmptyStrip = 
            new ToolStripItemCollection(new MenuStrip(), new ToolStripItem[] { });

        #endregion

        #region Constructor

        public MenuActionManager(
            IResourceProvider aoResources, MenuStrip aoMainMenu, ToolStrip aoToolBar, ToolStripStatusLabel aoStatusLabel)
        {

            ioResources = aoResources;
            ioMainMenu = aoMainMenu;
            ioToolBar = aoToolBar;
            ioStatusLabel = aoStatusLabel;
            ioMenuEnter = new EventHandler(MenuItem_Enter);
            ioMenuLeave = new EventHandler(MenuItem_Leave);
        }
        #endregion

        #region Properties

        public IResourceProvider Resources
        {
            get { return ioResources; }
        }

        /// <summary>
        /// Gets <see cref="MenuActionItem"/> of a ToolStripItem. 
        /// </summary>
        public MenuActionItem this[ToolStripItem aoMenuItem]
        {
            get { return (MenuActionItem)ioMenuItems[aoMenuItem]; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Add a group of <see cref="ToolStripItem"/>s. Group is for grouping items for calling
        /// methods such as "enable" a group of items.
        /// </summary>
        /// <param name="asGroupName">Name of group. if a group with same name has already exists,
        /// it will overrides the existing group.</param>
        /// <param name="aoItems">ToolStripItem array</param>
        public void addGroup(string asGroupName, params ToolStripItem[] aoItems)
        {
            // Replaces any existing group of that name; the array is copied into a new list.
            ioGroups[asGroupName] = new List<ToolStripItem>(aoItems);
        }


        /// <summary>
        /// Add a toolstripitem to a group. if group doesn't exists, It will call 
        /// <see cref="addGroup"/> internally.
        /// </summary>
        /// <param name="asGroupName">Name of group</param>
        /// <param name="aoItem">ToolStripItem </param>
        public void addMenu(string asGroupName, ToolStripItem aoItem)
        {
            // Duplicates are not checked, so the same item can appear twice in a group.
            if (ioGroups.ContainsKey(asGroupName))
                ioGroups[asGroupName].Add(aoItem);
            else
                addGroup(asGroupName, new ToolStripItem[1] { aoItem});

        }

        /// <summary>
        /// Perform click on ToolStripItem
        /// </summary>
        /// <param name="aoButton"> this can be ToolStripSplitButton or ToolStripMenuItem</param>
        public void PerformClick(ToolStripItem aoButton)
        {
            MenuActionItem loMenu = FindMenu(aoButton);
            if (loMenu != null)
                loMenu.PerformClick();
        }

        /// <summary>
        /// use toolbar button to find menu action item
        /// </summary>
        /// <param name="aoToolItem"></param>
        /// <returns></returns>
        public MenuActionItem FindMenu(ToolStripItem aoToolItem)
        {
            // Linear search by tool item; returns null when no menu has this tool item.
            foreach (MenuActionItem loMenu in ioMenuItems.Values )
                if ( loMenu.ToolItem == aoToolItem )
                    return loMenu;

            return null;
        }

        /// <summary>
        /// Enable a group of <see cref="ToolStripItem"/>.
        /// </summary>
        /// <param name="asGroupName">Name of the group</param>
        /// <param name="abValue">true or false</param>
        public void Enable(string asGroupName, bool abValue)
        {
            // Unknown group names are ignored without error.
            if (ioGroups.ContainsKey(asGroupName))
                Enable(ioGroups[asGroupName].ToArray(), abValue);
        }

        /// <summary>
        /// Get all ToolStripItems from MenuStrip and register events with them.
        /// </summary>
        public void ProcessMenu()
        {
            // Run it once: calling it again throws when Hashtable.Add meets keys that are already
            // there.
            ProcessMenu(ioMainMenu);
        }
        #endregion

        #region Protected

        protected internal ToolStripStatusLabel StatusLabel
        {
            get { return ioStatusLabel; }
        }

        protected internal Hashtable MenuItems
        {
            get { return ioMenuItems; }
        }

        protected void ProcessMenu(Object aoMenu)
        {
            ToolStripItemCollection loItems;

            if (aoMenu is MenuStrip)
                loItems = ((MenuStrip)aoMenu).Items;
            else
                loItems = GetDropDownItems((ToolStripItem)aoMenu);

            foreach (ToolStripItem loItem in loItems)
            {
                // Registration happens before recursion, so parents are in ioMenuItems before
                // CopyItems or GetParent look them up.
                ioMenuItems.Add(loItem, new MenuActionItem(this, loItem));
                loItem.MouseEnter += ioMenuEnter;
                loItem.MouseLeave += ioMenuLeave;
                loItem.Visible = true;
                // Olive is treated as the transparent colour of every menu image.
                loItem.ImageTransparentColor = System.Drawing.Color.Olive;
                if (GetDropDownItems(loItem).Count > 0)
                    ProcessMenu(loItem);
            }
        }

        protected internal ToolStripItemCollection GetDropDownItems(ToolStripItem aoItem)
        {
            PropertyInfo loProperty = aoItem.GetType().GetProperty("DropDownItems");
            if (loProperty == null)
                return soEmptyStrip;
            else
                return (ToolStripItemCollection)loProperty.GetValue(aoItem, null);
        }
        #endregion

        #region Private

        private void Enable(ToolStripItem[] aoItems, bool abValue)
        {
            foreach (ToolStripItem loItem in aoItems)
                this[loItem].Enabled = abValue;
        }
        #endregion

        #region Event Handlers

        private void MenuItem_Enter(object sender, EventArgs e)
        {
            MenuActionItem loItem = this[(ToolStripItem)sender];
            // When there is no MicroHelp, the label is cleared instead of showing stale text.
            if (loItem != null)
                if (ioStatusLabel != null && !StringUtils.IsEmpty(loItem.MicroHelp))
                    ioStatusLabel.Text = loItem.MicroHelp;
                else if (ioStatusLabel != null)
                    ioStatusLabel.Text = "";
        }

        private void MenuItem_Leave(object sender, EventArgs e)
        {
            if (ioStatusLabel != null)
                ioStatusLabel.Text = "";
        }
        #endregion


    }
}
