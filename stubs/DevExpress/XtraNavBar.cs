// Stand-in for the DevExpress nav bar (DevExpress.XtraNavBar), written from the calls in
// 005_AxisLaunchpad/src/MainForm.cs, not from the vendor's code. NavBarControl is a plain panel
// that stacks its groups: each group has a header that expands or collapses it when clicked, and
// shows its item links as LinkLabels or, as a control-container group, hosts its container control.
// Clicking a link raises the item's LinkClicked with the NavBarItem as sender.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.XtraNavBar
{
    /// <summary>
    /// Groups are laid out again by ArrangeGroups after every resize, every group added and every
    /// caption, expansion or link change, except between BeginInit and EndInit, whose end lays them
    /// out once. This enum has only these two styles, whereas the DevExpress NavBarGroupStyle also
    /// has others such as Default and LargeIconsList.
    /// </summary>
    public enum NavBarGroupStyle
    {
        SmallIconsList,
        ControlContainer
    }

    /// <summary>
    /// These arguments carry nothing in this stub, unlike DevExpress, where NavBarLinkEventArgs
    /// gives the clicked link through its Link property.
    /// </summary>
    public class NavBarLinkEventArgs : EventArgs
    {
    }

    public delegate void NavBarLinkEventHandler(object sender, NavBarLinkEventArgs e);

    public class NavPaneOptions
    {
        public int ExpandedWidth { get; set; }
    }

    public class NavBarControl : Panel, ISupportInitialize
    {
        private const int HeaderHeight = 24;
        private const int LinkHeight = 20;
        private const int Indent = 16;

        private readonly NavBarGroupCollection groups;
        private readonly NavBarItemCollection items = new NavBarItemCollection();
        private readonly NavPaneOptions optionsNavPane = new NavPaneOptions();
        private bool initializing;

        public NavBarControl()
        {
            groups = new NavBarGroupCollection(this);
            AutoScroll = true;
        }

        public NavBarGroupCollection Groups { get { return groups; } }
        public NavBarItemCollection Items { get { return items; } }
        public NavPaneOptions OptionsNavPane { get { return optionsNavPane; } }
        public NavBarGroup ActiveGroup { get; set; }
        public string ContentButtonHint { get; set; }
        /// <summary>The look of the bar; this stand-in has one look, an explorer bar.</summary>
        public object View { get; set; }

        public void BeginInit()
        {
            initializing = true;
        }

        public void EndInit()
        {
            initializing = false;
            ArrangeGroups();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            ArrangeGroups();
        }

        /// <summary>
        /// Puts every group header, and below it the links or the container of an expanded group,
        /// one under the other.
        /// </summary>
        internal void ArrangeGroups()
        {
            if (initializing)
                return;
            SuspendLayout();
            int width = Math.Max(ClientSize.Width - 4, 40);
            int y = AutoScrollPosition.Y + 2;
            foreach (NavBarGroup group in groups)
            {
                Label header = group.Header;
                if (header.Parent != this)
                    Controls.Add(header);
                header.Text = (group.Expanded ? "\u25BC  " : "\u25BA  ") + group.Caption;
                header.Bounds = new Rectangle(2, y, width, HeaderHeight);
                y += HeaderHeight + 2;

                bool showContainer = group.GroupStyle == NavBarGroupStyle.ControlContainer && group.ControlContainer != null;
                foreach (NavBarItemLink link in group.ItemLinks)
                {
                    LinkLabel label = link.Label;
                    if (label.Parent != this)
                        Controls.Add(label);
                    label.Text = link.Item.Caption;
                    label.Visible = group.Expanded && !showContainer;
                    if (label.Visible)
                    {
                        label.Bounds = new Rectangle(2 + Indent, y, width - Indent, LinkHeight);
                        y += LinkHeight;
                    }
                }
                if (group.ControlContainer != null)
                {
                    Control container = group.ControlContainer;
                    if (container.Parent != this)
                        Controls.Add(container);
                    container.Visible = group.Expanded && showContainer;
                    if (container.Visible)
                    {
                        int height = group.GroupClientHeight > 0 ? group.GroupClientHeight : container.Height;
                        container.Bounds = new Rectangle(2 + 4, y, width - 8, height);
                        y += height;
                    }
                }
                y += 6;
            }
            ResumeLayout();
        }
    }

    public class NavBarGroupCollection : Collection<NavBarGroup>
    {
        private readonly NavBarControl owner;

        internal NavBarGroupCollection(NavBarControl owner)
        {
            this.owner = owner;
        }

        public void AddRange(NavBarGroup[] groups)
        {
            foreach (NavBarGroup group in groups)
                Add(group);
        }

        protected override void InsertItem(int index, NavBarGroup item)
        {
            base.InsertItem(index, item);
            item.NavBar = owner;
            owner.ArrangeGroups();
        }
    }

    public class NavBarItemCollection : Collection<NavBarItem>
    {
        public void AddRange(NavBarItem[] items)
        {
            foreach (NavBarItem item in items)
                Add(item);
        }
    }

    public class NavBarGroup
    {
        private readonly NavBarItemLinkCollection itemLinks;
        private readonly Label header;
        private bool expanded;
        private string caption = "";

        public NavBarGroup()
        {
            itemLinks = new NavBarItemLinkCollection(this);
            header = new Label();
            header.BackColor = Color.SteelBlue;
            header.ForeColor = Color.White;
            header.Font = new Font(Control.DefaultFont, FontStyle.Bold);
            header.TextAlign = ContentAlignment.MiddleLeft;
            header.Cursor = Cursors.Hand;
            header.Click += delegate { Expanded = !Expanded; };
        }

        internal NavBarControl NavBar { get; set; }
        internal Label Header { get { return header; } }

        public string Name { get; set; }
        public NavBarGroupStyle GroupStyle { get; set; }
        public NavBarGroupControlContainer ControlContainer { get; set; }
        public int GroupClientHeight { get; set; }
        public NavBarItemLinkCollection ItemLinks { get { return itemLinks; } }

        public string Caption
        {
            get { return caption; }
            set { caption = value; Changed(); }
        }

        public bool Expanded
        {
            get { return expanded; }
            set { expanded = value; Changed(); }
        }

        internal void Changed()
        {
            if (NavBar != null)
                NavBar.ArrangeGroups();
        }
    }

    public class NavBarItemLinkCollection : Collection<NavBarItemLink>
    {
        private readonly NavBarGroup group;

        internal NavBarItemLinkCollection(NavBarGroup group)
        {
            this.group = group;
        }

        public void AddRange(NavBarItemLink[] links)
        {
            foreach (NavBarItemLink link in links)
                Add(link);
        }

        public NavBarItemLink Add(NavBarItem item)
        {
            NavBarItemLink link = new NavBarItemLink(item);
            Add(link);
            return link;
        }

        protected override void InsertItem(int index, NavBarItemLink item)
        {
            base.InsertItem(index, item);
            group.Changed();
        }

        protected override void ClearItems()
        {
            foreach (NavBarItemLink link in this)
                link.Label.Dispose();
            base.ClearItems();
            group.Changed();
        }
    }

    public class NavBarItem
    {
        public NavBarItem()
        {
            Caption = "";
        }

        public NavBarItem(string caption)
        {
            Caption = caption;
        }

        public string Caption { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// The hint is only kept here and no tooltip shows it, unlike DevExpress, where an item's
        /// Hint appears as its tooltip.
        /// </summary>
        public string Hint { get; set; }
        public object Tag { get; set; }

        public event NavBarLinkEventHandler LinkClicked;

        internal void OnLinkClicked()
        {
            if (LinkClicked != null)
                LinkClicked(this, new NavBarLinkEventArgs());
        }
    }

    /// <summary>One showing of an item in a group, drawn as a LinkLabel.</summary>
    public class NavBarItemLink
    {
        private readonly NavBarItem item;
        private readonly LinkLabel label;

        public NavBarItemLink(NavBarItem item)
        {
            this.item = item;
            label = new LinkLabel();
            label.AutoEllipsis = true;
            label.LinkClicked += delegate { item.OnLinkClicked(); };
        }

        internal NavBarItem Item { get { return item; } }
        internal LinkLabel Label { get { return label; } }
    }

    /// <summary>The client area of a control-container group; it holds whatever controls are added to it.</summary>
    public class NavBarGroupControlContainer : Panel
    {
    }
}

namespace DevExpress.XtraNavBar.ViewInfo
{
    public class AdvExplorerBarViewInfoRegistrator
    {
    }
}
