// Stand-in for the XAF Windows Forms list and detail editors: a grid per list view, labelled editors and nested grids per detail view (plain replacement, see README).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.Dashboards;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Utils;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;

namespace DevExpress.ExpressApp.Win {
    interface IViewControl {
        View View { get; }
        void CommitPending();
        void RefreshValues();
    }

    static class ViewControls {
        public static IViewControl Create(WinApplication application, View view, bool showSave) =>
            view is ListView list ? new ListViewControl(application, list, null) : new DetailViewControl(application, (DetailView)view, showSave);

        public static string DisplayText(object value) {
            switch (value) {
                case null: return "";
                case DateTime d: return d == DateTime.MinValue ? "" : d.TimeOfDay == TimeSpan.Zero ? d.ToString("d") : d.ToString("g");
                case byte[] bytes: return "(" + bytes.Length + " bytes)";
                case Enum _: return CaptionHelper.GetDisplayText(value);
                case IFormattable f: return f.ToString(null, CultureInfo.CurrentCulture);
                default: return CaptionHelper.GetDisplayText(value);
            }
        }

        public static object Parse(string text, Type memberType) {
            var type = Nullable.GetUnderlyingType(memberType) ?? memberType;
            if (type == typeof(string)) return text;
            if (string.IsNullOrWhiteSpace(text)) return type != memberType || !type.IsValueType ? null : Activator.CreateInstance(type);
            if (type == typeof(Guid)) return Guid.Parse(text);
            if (type == typeof(TimeSpan)) return TimeSpan.Parse(text, CultureInfo.CurrentCulture);
            return Convert.ChangeType(text, type, CultureInfo.CurrentCulture);
        }

        public static FlowLayoutPanel ButtonRow(DockStyle dock, params (string Text, Action Click)[] buttons) {
            var row = new FlowLayoutPanel { Dock = dock, AutoSize = true, FlowDirection = dock == DockStyle.Bottom ? FlowDirection.RightToLeft : FlowDirection.LeftToRight };
            foreach (var (text, click) in buttons) AddButton(row, text, click);
            return row;
        }

        public static Button AddButton(Control row, string text, Action click) {
            var button = new Button { Text = text, AutoSize = true };
            button.Click += (s, e) => click();
            row.Controls.Add(button);
            return button;
        }

        public static DataGridView Grid() => new DataGridView {
            Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false,
            SelectionMode = DataGridViewSelectionMode.FullRowSelect, BackgroundColor = SystemColors.Window
        };
    }

    // The objects of a list view (root: its own object space, New/Open in detail windows; nested: a collection of the owner's object).
    class ListViewControl : Panel, IViewControl {
        readonly WinApplication application;
        readonly ListView view;
        readonly DetailViewControl owner;
        readonly DataGridView grid = ViewControls.Grid();
        readonly List<(IMemberInfo Member, Func<object, object> Value)> columns = new List<(IMemberInfo, Func<object, object>)>();
        bool loading;

        public ListViewControl(WinApplication application, ListView view, DetailViewControl owner) {
            this.application = application;
            this.view = view;
            this.owner = owner;
            Dock = DockStyle.Fill;
            foreach (var m in view.ObjectTypeInfo.Members.Where(m => m.IsVisible && !m.IsList && !m.IsKey && m.MemberType != typeof(byte[])
                && m.FindAttribute<VisibleInListViewAttribute>()?.Value != false && (m.MemberType != typeof(string) || m.FindAttribute<SizeAttribute>()?.Size != SizeAttribute.Unlimited))) {
                var member = m;
                columns.Add((member, o => member.MemberType == typeof(bool) ? member.GetValue(o) : ViewControls.DisplayText(member.GetValue(o))));
                grid.Columns.Add(member.MemberType == typeof(bool) ? new DataGridViewCheckBoxColumn() : (DataGridViewColumn)new DataGridViewTextBoxColumn());
                grid.Columns[grid.Columns.Count - 1].HeaderText = member.DisplayName;
            }
            if (columns.Count == 0) {
                columns.Add((null, o => CaptionHelper.GetDisplayText(o)));
                grid.Columns.Add("Name", view.Caption);
            }
            grid.SelectionChanged += (s, e) => { if (!loading) view.SelectObjects(grid.SelectedRows.Cast<DataGridViewRow>().Select(r => r.Tag).ToList()); };
            grid.CellDoubleClick += (s, e) => { if (e.RowIndex >= 0) Open(); };
            var type = view.ObjectTypeInfo.Type;
            // New, Open, Delete, Link, Unlink and Refresh are fixed buttons on the panel; in XAF,
            // New, Delete, Link and Unlink are actions of view controllers.
            var buttons = ViewControls.ButtonRow(DockStyle.Top);
            bool editable = owner == null || owner.View.AllowEdit;
            if (view.AllowNew && editable && !type.IsAbstract && view.ObjectSpace.CanInstantiate(type)) ViewControls.AddButton(buttons, "New", New);
            ViewControls.AddButton(buttons, "Open", Open);
            if (view.AllowDelete && editable) ViewControls.AddButton(buttons, "Delete", Delete);
            if (editable && (view.CollectionSource as PropertyCollectionSource)?.MemberInfo.AssociatedMemberInfo?.IsList == true) {
                ViewControls.AddButton(buttons, "Link", Link);
                ViewControls.AddButton(buttons, "Unlink", Unlink);
            }
            if (owner == null) ViewControls.AddButton(buttons, "Refresh", () => application.Try(() => view.Refresh(true)));
            Controls.Add(grid);
            Controls.Add(buttons);
            view.CollectionSource.CollectionChanged += (s, e) => RefreshValues();
            RefreshValues();
        }

        public View View => view;
        public void CommitPending() { }

        public void RefreshValues() {
            if (IsDisposed) return;
            loading = true;
            var selected = view.SelectedObjects;
            grid.Rows.Clear();
            foreach (var obj in view.CollectionSource.List.Cast<object>().Where(o => !view.ObjectSpace.IsDeletedObject(o))) {
                var row = grid.Rows[grid.Rows.Add(columns.Select(c => Value(c.Value, obj)).ToArray())];
                row.Tag = obj;
                row.Selected = selected.Contains(obj);
            }
            loading = false;
            view.SelectObjects(grid.SelectedRows.Cast<DataGridViewRow>().Select(r => r.Tag).ToList());
        }

        static object Value(Func<object, object> value, object obj) {
            try { return value(obj); }
            catch (Exception e) { return "#" + WinApplication.Unwrap(e).Message; }
        }

        void New() => application.Try(() => {
            var type = view.ObjectTypeInfo.Type;
            if (owner == null) {
                var os = application.CreateObjectSpace(type);
                Show(os, os.CreateObject(type));
                return;
            }
            var obj = view.ObjectSpace.CreateObject(type);
            view.CollectionSource.Add(obj);
            Show(view.ObjectSpace, obj);
        });

        void Open() => application.Try(() => {
            var obj = view.CurrentObject;
            if (obj == null) return;
            if (owner != null) { Show(view.ObjectSpace, obj); return; }
            var os = application.CreateObjectSpace(view.ObjectTypeInfo.Type);
            Show(os, os.GetObject(obj));
        });

        // Root lists open the object in a detail window with its own object space; nested ones in a modal window on the owner's space.
        void Show(IObjectSpace os, object obj) {
            var parameters = new ShowViewParameters {
                CreatedView = application.CreateDetailView(os, obj, owner == null),
                TargetWindow = owner == null ? TargetWindow.NewWindow : TargetWindow.NewModalWindow
            };
            application.ShowViewStrategy.ShowView(parameters, new ShowViewSource(null, null));
            if (owner != null) owner.RefreshValues();
        }

        // Many-to-many collections: Link adds chosen existing objects not linked yet, Unlink takes the selected ones out without deleting them.
        void Link() => application.Try(() => {
            var linked = view.CollectionSource.List.Cast<object>().ToList();
            using (var form = new Form { Text = "Link - " + view.Caption, Size = new Size(480, 360), StartPosition = FormStartPosition.CenterParent }) {
                var choices = ViewControls.Grid();
                choices.Columns.Add("Name", view.Caption);
                choices.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                foreach (var obj in view.ObjectSpace.GetObjects(view.ObjectTypeInfo.Type).Cast<object>().Where(o => !linked.Contains(o) && !view.ObjectSpace.IsDeletedObject(o)))
                    choices.Rows[choices.Rows.Add(ViewControls.DisplayText(obj))].Tag = obj;
                form.Controls.Add(choices);
                form.Controls.Add(ViewControls.ButtonRow(DockStyle.Bottom, ("Cancel", form.Close), ("OK", () => form.DialogResult = DialogResult.OK)));
                if (form.ShowDialog(FindForm()) != DialogResult.OK) return;
                foreach (DataGridViewRow row in choices.SelectedRows) view.CollectionSource.Add(row.Tag);
            }
            owner?.RefreshValues();
        });

        void Unlink() => application.Try(() => {
            foreach (var obj in view.SelectedObjects.Cast<object>().ToList()) view.CollectionSource.Remove(obj);
            owner?.RefreshValues();
        });

        void Delete() {
            var objects = view.SelectedObjects.Cast<object>().ToList();
            if (objects.Count == 0 || MessageBox.Show(FindForm(), "Delete the selected object(s)?", view.Caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            application.Try(() => {
                var member = (view.CollectionSource as PropertyCollectionSource)?.MemberInfo;
                foreach (var obj in objects) {
                    if (member != null && !member.IsAggregated) view.CollectionSource.Remove(obj);
                    else view.ObjectSpace.Delete(obj);
                }
                if (owner == null) view.ObjectSpace.CommitChanges();
            });
            application.Try(() => view.Refresh());
            RefreshValues();
            owner?.RefreshValues();
        }
    }

    // Labelled editors for the simple members (AllowEdit honoured), a grid per collection member, Save for root views.
    class DetailViewControl : Panel, IViewControl {
        readonly WinApplication application;
        readonly DetailView view;
        readonly List<Action> refreshers = new List<Action>();
        readonly Dictionary<TextBox, Action> pending = new Dictionary<TextBox, Action>();
        readonly TabControl tabs = new TabControl { Dock = DockStyle.Fill };
        readonly List<TabPage> dashboardPages = new List<TabPage>();
        INotifyPropertyChanged observed;
        bool updating;

        public DetailViewControl(WinApplication application, DetailView view, bool showSave) {
            this.application = application;
            this.view = view;
            Dock = DockStyle.Fill;
            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true, Padding = new Padding(6) };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 210));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            foreach (var editor in view.GetItems<PropertyEditor>().Where(e => !(e is ListPropertyEditor))) {
                table.Controls.Add(new Label { Text = editor.Caption + ":", AutoSize = true, Anchor = AnchorStyles.Left | AnchorStyles.Top, Margin = new Padding(3, 6, 3, 3) });
                table.Controls.Add(CreateEditor(editor));
            }
            foreach (var list in view.GetItems<ListPropertyEditor>()) {
                var page = new TabPage(list.Caption);
                var control = new ListViewControl(application, list.ListView, this);
                page.Controls.Add(control);
                tabs.TabPages.Add(page);
                refreshers.Add(control.RefreshValues);
            }
            bool dashboard = typeof(IDashboardData).IsAssignableFrom(view.ObjectTypeInfo.Type);
            if (tabs.TabPages.Count > 0 || dashboard) {
                var split = new TableLayoutPanel { Dock = DockStyle.Fill, RowCount = 2, ColumnCount = 1 };
                split.RowStyles.Add(new RowStyle(SizeType.Percent, 55));
                split.RowStyles.Add(new RowStyle(SizeType.Percent, 45));
                split.Controls.Add(table, 0, 0);
                split.Controls.Add(tabs, 0, 1);
                Controls.Add(split);
            }
            else Controls.Add(table);
            if (showSave && view.IsRoot) Controls.Add(ViewControls.ButtonRow(DockStyle.Top, ("Save", Save)));
            view.CurrentObjectChanged += (s, e) => RefreshValues();
            RefreshValues();
            if (dashboard) ShowDashboard();
        }

        public View View => view;
        internal DetailView DetailView => view;

        Control CreateEditor(PropertyEditor editor) {
            var member = editor.MemberInfo;
            var type = Nullable.GetUnderlyingType(member.MemberType) ?? member.MemberType;
            if (type == typeof(bool)) {
                var check = new CheckBox { AutoSize = true };
                check.CheckedChanged += (s, e) => Set(editor, check.Checked);
                refreshers.Add(() => { check.Checked = editor.PropertyValue as bool? == true; check.Enabled = editor.IsEditable; });
                return check;
            }
            if (type.IsEnum || member.MemberTypeInfo.IsDomainComponent) {
                var combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 320 };
                combo.SelectedIndexChanged += (s, e) => { if (combo.SelectedItem is Choice c) Set(editor, c.Value); };
                refreshers.Add(() => {
                    combo.Items.Clear();
                    if (!type.IsEnum || type != member.MemberType) combo.Items.Add(new Choice(null, "(none)"));
                    foreach (var value in type.IsEnum ? Enum.GetValues(type).Cast<object>() : LookupObjects(editor)) combo.Items.Add(new Choice(value, ViewControls.DisplayText(value)));
                    var current = editor.PropertyValue;
                    combo.SelectedItem = combo.Items.Cast<Choice>().FirstOrDefault(c => Equals(c.Value, current));
                    combo.Enabled = editor.IsEditable;
                });
                return combo;
            }
            if (type == typeof(byte[])) {
                // The picture can only be viewed; unlike XAF's image property editor, there is no
                // way to load or clear an image here.
                var picture = new PictureBox { Size = new Size(96, 96), SizeMode = PictureBoxSizeMode.Zoom, BorderStyle = BorderStyle.FixedSingle };
                refreshers.Add(() => picture.Image = ToImage(editor.PropertyValue as byte[]));
                return picture;
            }
            bool multiline = type == typeof(string) && member.FindAttribute<SizeAttribute>()?.Size == SizeAttribute.Unlimited;
            var box = new TextBox { Width = 420, Multiline = multiline, AcceptsReturn = multiline, Height = multiline ? 90 : 23, ScrollBars = multiline ? ScrollBars.Vertical : ScrollBars.None,
                UseSystemPasswordChar = member.FindAttribute<PasswordPropertyTextAttribute>()?.Password == true
                    || member.FindAttribute<Model.ModelDefaultAttribute>() is { PropertyName: "PasswordMode", PropertyValue: "true" } };
            Action commit = () => {
                pending.Remove(box);
                object value;
                try { value = ViewControls.Parse(box.Text, member.MemberType); }
                catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException) {
                    MessageBox.Show(FindForm(), "'" + box.Text + "' is not a valid value for " + editor.Caption + ".", view.Caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    RefreshValues();
                    return;
                }
                Set(editor, value);
            };
            box.TextChanged += (s, e) => { if (!updating && !box.ReadOnly) pending[box] = commit; };
            box.Leave += (s, e) => { if (pending.TryGetValue(box, out var c)) c(); };
            refreshers.Add(() => {
                if (!pending.ContainsKey(box)) box.Text = ViewControls.DisplayText(editor.PropertyValue);
                box.ReadOnly = !editor.IsEditable || !(type == typeof(string) || type.IsPrimitive || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(Guid) || type == typeof(TimeSpan));
            });
            return box;
        }

        IEnumerable<object> LookupObjects(PropertyEditor editor) {
            var member = editor.MemberInfo;
            var sourceProperty = member.FindAttribute<DataSourcePropertyAttribute>()?.DataSourceProperty;
            if (sourceProperty != null && view.CurrentObject != null)
                return (view.ObjectTypeInfo.FindMember(sourceProperty)?.GetValue(view.CurrentObject) as IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>();
            var criteria = member.FindAttribute<DataSourceCriteriaAttribute>()?.DataSourceCriteria;
            return view.ObjectSpace.GetObjects(member.MemberType, criteria == null ? null : CriteriaOperator.Parse(criteria))
                .Cast<object>().Where(o => !view.ObjectSpace.IsDeletedObject(o)).ToList();
        }

        static Image ToImage(byte[] bytes) {
            if (bytes == null || bytes.Length == 0) return null;
            try { return Image.FromStream(new MemoryStream(bytes)); }
            catch (ArgumentException) { return null; }
        }

        void Set(PropertyEditor editor, object value) {
            if (updating || view.CurrentObject == null) return;
            application.Try(() => { if (!Equals(editor.PropertyValue, value)) editor.PropertyValue = value; });
            RefreshValues();
        }

        public void CommitPending() {
            foreach (var commit in pending.Values.ToList()) commit();
        }

        // Re-reads every editor and grid (members computed in OnChanged/OnSaving show their new values).
        public void RefreshValues() {
            if (updating || IsDisposed) return;
            if (observed != view.CurrentObject) {
                if (observed != null) observed.PropertyChanged -= OnObjectChanged;
                observed = view.CurrentObject as INotifyPropertyChanged;
                if (observed != null) observed.PropertyChanged += OnObjectChanged;
            }
            updating = true;
            try {
                foreach (var refresh in refreshers) application.Try(refresh);
            }
            finally {
                updating = false;
            }
        }

        void OnObjectChanged(object sender, PropertyChangedEventArgs e) => RefreshValues();

        void Save() {
            CommitPending();
            if (application.Try(() => view.ObjectSpace.CommitChanges())) {
                application.MainForm?.SetStatus(view.Caption + " saved: " + ViewControls.DisplayText(view.CurrentObject));
                if (FindForm() is ViewForm form) form.Text = view.Caption + " - " + ViewControls.DisplayText(view.CurrentObject);
                if (typeof(IDashboardData).IsAssignableFrom(view.ObjectTypeInfo.Type)) ShowDashboard();
            }
            RefreshValues();
        }

        // A dashboard's data sources, filled as the dashboard viewer does, one tab each.
        void ShowDashboard() {
            foreach (var page in dashboardPages) { tabs.TabPages.Remove(page); page.Dispose(); }
            dashboardPages.Clear();
            if (!(view.CurrentObject is IDashboardData data) || string.IsNullOrWhiteSpace(data.Content)) return;
            try {
                // Each data source is listed only as a plain table of its rows; the dashboard's
                // items from Content are not drawn, as the DevExpress dashboard viewer would draw
                // them.
                var viewer = DashboardViewer.Load(data, application);
                foreach (var source in viewer.Sources) {
                    var grid = ViewControls.Grid();
                    foreach (var field in source.Fields) grid.Columns.Add(field, field);
                    foreach (var row in source.Rows) grid.Rows.Add(row.Select(ViewControls.DisplayText).ToArray());
                    AddDashboardPage(viewer.Title + " – " + source.Name, grid);
                }
            }
            catch (Exception e) {
                AddDashboardPage("Dashboard", new Label { Dock = DockStyle.Fill, Text = WinApplication.Unwrap(e).Message, ForeColor = Color.Firebrick });
            }
        }

        void AddDashboardPage(string caption, Control control) {
            var page = new TabPage(caption);
            page.Controls.Add(control);
            tabs.TabPages.Add(page);
            dashboardPages.Add(page);
        }

        protected override void Dispose(bool disposing) {
            if (disposing && observed != null) observed.PropertyChanged -= OnObjectChanged;
            base.Dispose(disposing);
        }

        class Choice {
            public Choice(object value, string text) { Value = value; Text = text; }
            public object Value { get; }
            public string Text { get; }
            public override string ToString() => Text;
        }
    }
}
