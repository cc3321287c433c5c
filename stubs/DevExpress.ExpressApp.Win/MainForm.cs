// Stand-in for the XAF Windows Forms main window template: navigation, the current view, actions, status bar (plain replacement, see README).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Win.Controls;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;

namespace DevExpress.ExpressApp.Win {
    class MainForm : Form, IFrameTemplate, IBarManagerHolder {
        readonly WinApplication application;
        readonly TreeView navigation = new TreeView { Dock = DockStyle.Left, Width = 240, HideSelection = false };
        readonly Panel content = new Panel { Dock = DockStyle.Fill };
        readonly StatusStrip statusBar = new StatusStrip();
        readonly ToolStripStatusLabel messageLabel = new ToolStripStatusLabel { Spring = true, TextAlign = ContentAlignment.MiddleLeft };
        readonly Dictionary<BarItem, ToolStripStatusLabel> barLabels = new Dictionary<BarItem, ToolStripStatusLabel>();
        Window window;
        IViewControl viewControl;

        public MainForm(WinApplication application) {
            this.application = application;
            Text = application.Model?.Title ?? application.ApplicationName;
            Font = WindowsFormsSettings.DefaultFont;
            Size = new Size(1150, 740);
            StartPosition = FormStartPosition.CenterScreen;
            statusBar.Items.Add(messageLabel);
            BarManager.Items.ListChanged += (s, e) => RenderBar();
            BarManager.Items.Add(new BarItem { Caption = "User: " + SecuritySystem.CurrentUserName });
        }

        public BarManager BarManager { get; } = new BarManager();

        internal void Attach(Window window) {
            this.window = window;
            Controls.Add(content);
            Controls.Add(new Splitter { Dock = DockStyle.Left });
            Controls.Add(navigation);
            Controls.Add(new ActionBar(application, window, () => viewControl));
            Controls.Add(statusBar);
            FillNavigation();
            FormClosing += (s, e) => e.Cancel = !window.Close();
        }

        void FillNavigation() {
            var groups = application.Model?.NavigationItems?.Items;
            if (groups == null) return;
            // Groups are sorted by caption here, while XAF orders navigation groups by their model
            // Index. Items keep their collection order, and hidden items are skipped.
            foreach (var group in groups.OrderBy(g => g.Caption)) {
                var node = navigation.Nodes.Add(group.Caption);
                foreach (var item in group.Items.Where(i => i.Visible)) node.Nodes.Add(new TreeNode(item.Caption) { Tag = item });
            }
            navigation.ExpandAll();
            navigation.AfterSelect += (s, e) => {
                if (e.Node.Tag is IModelNavigationItem item)
                    application.Try(() => window.GetController<ShowNavigationItemController>().ShowNavigationItem(item));
            };
        }

        // The main window's frame shows a view (a list from the navigation, or a detail view such as a singleton's).
        public void SetView(View view) {
            if (viewControl?.View == view) return;
            var old = viewControl;
            content.Controls.Clear();
            viewControl = view == null ? null : ViewControls.Create(application, view, true);
            if (viewControl != null) content.Controls.Add((Control)viewControl);
            if (old != null) {
                ((Control)old).Dispose();
                old.View.Close();
                if (old.View.IsRoot && old.View.ObjectSpace != view?.ObjectSpace) old.View.ObjectSpace.Dispose();
            }
            Text = (application.Model?.Title ?? application.ApplicationName) + (view == null ? "" : " - " + view.Caption);
        }

        internal void RefreshList() {
            if (viewControl is ListViewControl list) application.Try(() => list.View.Refresh(true));
        }

        internal void SetStatus(string message) => messageLabel.Text = message?.Replace(Environment.NewLine, " ").Replace("\n", " ");

        void RenderBar() {
            foreach (var item in BarManager.Items.Where(i => !barLabels.ContainsKey(i))) {
                var label = new ToolStripStatusLabel(item.Caption) { DoubleClickEnabled = true, BorderSides = ToolStripStatusLabelBorderSides.Left };
                label.DoubleClick += (s, e) => application.Try(item.PerformDoubleClick);
                item.Changed += (s, e) => label.Text = item.Caption;
                barLabels[item] = label;
                statusBar.Items.Add(label);
            }
            foreach (var gone in barLabels.Keys.Except(BarManager.Items).ToList()) {
                statusBar.Items.Remove(barLabels[gone]);
                barLabels.Remove(gone);
            }
        }
    }
}
