// Stand-in for MMC and the Ironring MMC library: the members that MMCBulkImport calls, and a plain
// console window with the snap-in's tree, the result view, menus, the Delete key and a status bar.
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Ironring.Management.MMC
{
    public delegate void NodeNotificationHandler(object sender, NodeEventArgs e);
    public delegate void MenuCommandHandler(object sender, BaseNode node);
    public enum MMC_CONSOLE_VERB { MMC_VERB_DELETE, MMC_VERB_REFRESH, MMC_VERB_PROPERTIES }
    public enum MMC_BUTTON_STATE { ENABLED }
    public enum MMC_CONTROL_TYPE { TOOLBAR }
    public struct RESULTDATAITEM { public int nIndex, lParam, itemID; }
    public interface IHeaderCtrl2 { void InsertColumn(int col, string title, int format, int width); }
    public interface IConsoleVerb { void SetVerbState(MMC_CONSOLE_VERB verb, MMC_BUTTON_STATE state, int enable); }
    public interface IResultData { void ModifyItemState(int index, uint itemID, uint add, uint remove); }
    public interface IConsole2 { void SetStatusText(string text); void QueryConsoleVerb(out IConsoleVerb verb); }
    public interface IControlbar { void Attach(MMC_CONTROL_TYPE type, object control); void Detach(object control); }
    public class NodeEventArgs : EventArgs { }
    public class SetToolbarArgs : NodeEventArgs { public object Toolbar; public bool bSelect; public IControlbar ControlBar; }
    public class ToolbarCommandArgs : NodeEventArgs { public int verb; }
    public class SnapinInAttribute : Attribute { public SnapinInAttribute(string name, string provider, string version) { } }
    public class SnapinException : Exception { public SnapinException(string message) : base(message) { } }

    public class ImageList
    {
        public System.Windows.Forms.ImageList Images = new System.Windows.Forms.ImageList();

        public void Add(string resource)
        {
            Images.Images.Add(new Icon(SnapinBase.assembly.GetManifestResourceStream(resource)));
        }
    }

    public class MenuItem
    {
        public string Text;
        public MenuCommandHandler Handler;

        public MenuItem(string text, string statusText, MenuCommandHandler handler)
        {
            Text = text;
            Handler = handler;
        }
    }

    public class SnapinBase
    {
        internal static Assembly assembly;
        internal ConsoleWindow console;
        public BaseNode RootNode;
        public ImageList Images = new ImageList();

        public SnapinBase() { assembly = GetType().Assembly; }

        public IConsole2 ResultViewConsole { get { return console; } }

        public void AddImage(string resource) { Images.Add(resource); }

        public void Refresh() { if (console != null) console.Synchronize(); }
    }

    public class BaseNode
    {
        private static int cookies;
        public static ImageList DefaultResultPaneImages;
        public SnapinBase Snapin;
        public List<BaseNode> Children = new List<BaseNode>();
        public List<MenuItem> Menu = new List<MenuItem>();
        public int Cookie = ++cookies;
        public string DisplayName;
        public bool Pasteable, AutoRefresh;
        internal bool initialized, removed;
        public event NodeNotificationHandler OnSelectScopeEvent, OnDeleteEvent;

        public BaseNode(SnapinBase snapin) { Snapin = snapin; }

        public BaseNode(SnapinBase snapin, BaseNode parent) : this(snapin) { }

        public virtual Guid Guid { get { return Guid.Empty; } }

        public void AddChild(BaseNode node) { Children.Add(node); }

        public void AddTopMenuItem(MenuItem item) { Menu.Add(item); }

        public void AddTaskMenuItem(MenuItem item) { Menu.Add(item); }

        public void UpdateThisNode(string displayName, object data)
        {
            DisplayName = displayName;
            Snapin.Refresh();
        }

        public void Remove(bool data)
        {
            removed = true;
            Snapin.Refresh();
        }

        public void SetVerbState(MMC_CONSOLE_VERB verb, MMC_BUTTON_STATE state, bool enable)
        {
            IConsoleVerb consoleVerb;
            Snapin.ResultViewConsole.QueryConsoleVerb(out consoleVerb);
            consoleVerb.SetVerbState(verb, state, enable ? 1 : 0);
        }

        public void RefreshResultView()
        {
            if (Snapin.console.Selected == this)
                Snapin.console.FillList();
        }

        public virtual void Initialize() { }

        public virtual string GetResultViewType(ref int pViewOptions) { return null; }

        public virtual int GetViewType() { return 0; }

        public virtual void OnSelectResult() { }

        public virtual void OnDelete()
        {
            if (OnDeleteEvent != null)
                OnDeleteEvent(this, new NodeEventArgs());
        }

        internal void OnSelect()
        {
            if (!initialized)
            {
                initialized = true;
                Initialize();
            }
            if (OnSelectScopeEvent != null)
                OnSelectScopeEvent(this, new NodeEventArgs());
        }
    }

    public class ReportNode : BaseNode
    {
        protected DataTable m_table;

        public ReportNode(SnapinBase snapin) : base(snapin) { }

        public ReportNode(SnapinBase snapin, BaseNode parent) : base(snapin, parent) { }

        public DataTable Table { get { return m_table; } set { m_table = value; } }

        public IResultData ResultData { get { return Snapin.console; } }

        public virtual void OnShowHeader(IHeaderCtrl2 header)
        {
            if (m_table != null)
                foreach (DataColumn col in m_table.Columns)
                    header.InsertColumn(col.Ordinal, col.Caption, 0, -1);
        }

        protected virtual int GetResultViewImageIndex(RESULTDATAITEM rdi) { return Cookie << 16; }

        internal int ImageIndex(RESULTDATAITEM rdi) { return GetResultViewImageIndex(rdi) & 0xFFFF; }

        public RESULTDATAITEM GetSelectedItem() { return Snapin.console.SelectedItem(); }

        public int GetTableRowID(int lParam) { return (lParam >> 16) - 1; }

        public void DeleteItem(int lParam) { Snapin.console.DeleteItem(lParam); }
    }

    public class FormNode : BaseNode
    {
        public Type ControlType;

        public FormNode(SnapinBase snapin) : base(snapin) { }
    }

    public class ConsoleWindow : Form, IConsole2, IConsoleVerb, IResultData, IHeaderCtrl2
    {
        public TreeView Tree = new TreeView { Dock = DockStyle.Left, Width = 280, HideSelection = false };
        public ListView List = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
        public Panel Pane = new Panel { Dock = DockStyle.Fill };
        public StatusBar Status = new StatusBar();
        public BaseNode Selected;
        private bool deletable;

        static ConsoleWindow()
        {
            // Under Mono a blocking WCF call on the window's thread waits for a completion that is
            // posted to this thread's WinForms context, so the console installs none.
            WindowsFormsSynchronizationContext.AutoInstall = false;
        }

        public ConsoleWindow(SnapinBase snapin)
        {
            snapin.console = this;
            Text = "Console Root";
            Size = new Size(900, 600);
            Controls.AddRange(new Control[] { Pane, Tree, Status });
            List.SmallImageList = BaseNode.DefaultResultPaneImages.Images;
            if (snapin.RootNode != null)
                Tree.Nodes.Add(TreeNodeOf(snapin.RootNode));
            Tree.ExpandAll();
            Tree.AfterSelect += delegate(object sender, TreeViewEventArgs e) { Select((BaseNode) e.Node.Tag); };
            Tree.NodeMouseClick += delegate(object sender, TreeNodeMouseClickEventArgs e)
            {
                Tree.SelectedNode = e.Node;
                if (e.Button == MouseButtons.Right)
                    ContextMenuOf(Selected).Show(Tree, e.Location);
            };
            List.SelectedIndexChanged += delegate { if (List.SelectedItems.Count > 0) Selected.OnSelectResult(); };
            KeyPreview = true;
            KeyDown += delegate(object sender, KeyEventArgs e) { if (e.KeyCode == Keys.Delete) Delete(); };
        }

        private TreeNode TreeNodeOf(BaseNode node)
        {
            return new TreeNode(node.DisplayName, node.Children.Select(TreeNodeOf).ToArray()) { Tag = node };
        }

        private ContextMenuStrip ContextMenuOf(BaseNode node)
        {
            ContextMenuStrip menu = new ContextMenuStrip();
            foreach (MenuItem item in node.Menu)
            {
                MenuItem command = item;
                menu.Items.Add(item.Text, null, delegate { Command(node, command); });
            }
            return menu;
        }

        public void Command(BaseNode node, MenuItem item)
        {
            item.Handler(this, node);
            Synchronize();
            FillList();
        }

        public void Delete()
        {
            if (Selected == null || !deletable)
                return;
            Selected.OnDelete();
            Synchronize();
            FillList();
        }

        public void Select(BaseNode node)
        {
            Selected = node;
            deletable = false;
            node.OnSelect();
            Pane.Controls.Clear();
            if (node is FormNode)
            {
                Control control = (Control) Activator.CreateInstance(((FormNode) node).ControlType);
                control.Dock = DockStyle.Fill;
                Pane.Controls.Add(control);
            }
            else if (node is ReportNode)
                Pane.Controls.Add(List);
            FillList();
        }

        public void FillList()
        {
            ReportNode node = Selected as ReportNode;
            if (node == null)
                return;
            List.Clear();
            node.OnShowHeader(this);
            for (int row = 0; node.Table != null && row < node.Table.Rows.Count; row++)
            {
                DataRow dataRow = node.Table.Rows[row];
                RESULTDATAITEM rdi = new RESULTDATAITEM { lParam = node.Cookie | ((row + 1) << 16) };
                if (dataRow.RowState != DataRowState.Deleted)
                    List.Items.Add(new ListViewItem(dataRow.ItemArray.Select(Convert.ToString).ToArray(), node.ImageIndex(rdi)) { Tag = rdi.lParam });
            }
        }

        public void Synchronize()
        {
            Invoke((MethodInvoker) delegate { Synchronize(Tree.Nodes); });
        }

        private void Synchronize(TreeNodeCollection nodes)
        {
            foreach (TreeNode treeNode in nodes.Cast<TreeNode>().ToList())
            {
                BaseNode node = (BaseNode) treeNode.Tag;
                treeNode.Text = node.DisplayName;
                if (node.removed)
                    treeNode.Remove();
                Synchronize(treeNode.Nodes);
            }
        }

        internal RESULTDATAITEM SelectedItem()
        {
            if (List.SelectedItems.Count == 0)
                return new RESULTDATAITEM { nIndex = -1 };
            ListViewItem item = List.SelectedItems[0];
            return new RESULTDATAITEM { nIndex = item.Index, lParam = (int) item.Tag, itemID = item.Index };
        }

        internal void DeleteItem(int lParam)
        {
            Invoke((MethodInvoker) delegate
            {
                foreach (ListViewItem item in List.Items.Cast<ListViewItem>().Where(i => (int) i.Tag == lParam).ToList())
                    item.Remove();
            });
        }

        public void ModifyItemState(int index, uint itemID, uint add, uint remove)
        {
            // MMC's ModifyItemState adds and removes list-view states such as focused (1) and
            // selected (2). This stub ignores add and the focused bit, and only clears the
            // selection when bit 2 is set in remove.
            if ((remove & 2) != 0)
                Invoke((MethodInvoker) delegate { List.Items[index].Selected = false; });
        }

        public void InsertColumn(int col, string title, int format, int width)
        {
            // MMC treats a width of -1 as automatic sizing; this stub gives such columns a fixed
            // 250 pixels instead.
            List.Columns.Insert(col, title, width == -1 ? 250 : width);
        }

        public void SetStatusText(string text) { Status.Text = text; }

        public void QueryConsoleVerb(out IConsoleVerb verb) { verb = this; }

        public void SetVerbState(MMC_CONSOLE_VERB verb, MMC_BUTTON_STATE state, int enable)
        {
            if (verb == MMC_CONSOLE_VERB.MMC_VERB_DELETE)
                deletable = enable != 0;
        }

        [STAThread]
        public static void Main(string[] args)
        {
            Type type = Assembly.LoadFrom(args[0]).GetTypes().First(t => t.IsDefined(typeof(SnapinInAttribute), false));
            Application.Run(new ConsoleWindow((SnapinBase) Activator.CreateInstance(type)));
        }
    }
}
