// Stand-in for the XAF Windows Forms detail/popup window templates and the show-view strategy (plain replacement, see README).
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.XtraEditors;

namespace DevExpress.ExpressApp.Win {
    // Windows beside the main one: a detail window (Save), a list window, or a popup with OK/Cancel (the window's DialogController).
    class ViewForm : Form, IFrameTemplate {
        readonly WinApplication application;
        readonly Window window;
        readonly Panel body = new Panel { Dock = DockStyle.Fill };
        IViewControl viewControl;
        bool closing;

        public ViewForm(WinApplication application, Window window) {
            this.application = application;
            this.window = window;
            var dialog = window.GetController<DialogController>();
            Font = WindowsFormsSettings.DefaultFont;
            Size = new Size(860, 640);
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = dialog == null;
            var buttons = dialog != null
                ? ViewControls.ButtonRow(DockStyle.Bottom, (dialog.CancelAction.Caption, dialog.Cancel), (dialog.AcceptAction.Caption, () => Accept(dialog)))
                : ViewControls.ButtonRow(DockStyle.Bottom, ("Close", () => { viewControl?.CommitPending(); Close(); }));
            Controls.Add(body);
            Controls.Add(new ActionBar(application, window, () => viewControl));
            Controls.Add(buttons);
            window.Closed += (s, e) => { if (!closing && !IsDisposed) Close(); };
        }

        void Accept(DialogController dialog) {
            viewControl?.CommitPending();
            application.Try(() => dialog.Accept());
            if (!window.IsClosed) viewControl?.RefreshValues();
        }

        public void SetView(View view) {
            body.Controls.Clear();
            viewControl = view == null ? null : ViewControls.Create(application, view, window.GetController<DialogController>() == null);
            if (viewControl == null) return;
            body.Controls.Add((Control)viewControl);
            if (window.GetController<DialogController>() != null && view is DetailView popup && !popup.GetItems<ListPropertyEditor>().Any())
                Size = new Size(720, Math.Min(640, 150 + 34 * popup.Items.Count));
            string name = view is DetailView detail && detail.CurrentObject != null ? ViewControls.DisplayText(detail.CurrentObject) : "";
            Text = view.Caption + (name == "" || name == view.CurrentObject.GetType().FullName ? "" : " - " + name);
        }

        protected override void OnFormClosing(FormClosingEventArgs e) {
            closing = true;
            if (!window.IsClosed) {
                var dialog = window.GetController<DialogController>();
                if (dialog != null) dialog.Cancel();
                else e.Cancel = !window.Close();
            }
            closing = !e.Cancel;
            base.OnFormClosing(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e) {
            var view = viewControl?.View;
            if (view != null && view.IsRoot && !view.ObjectSpace.IsDisposed) view.ObjectSpace.Dispose();
            base.OnFormClosed(e);
        }
    }

    public class WinShowViewStrategy : ShowViewStrategyBase {
        public WinShowViewStrategy(XafApplication application) : base(application) { }
        WinApplication WinApp => (WinApplication)Application;

        // The status bar of the main window shows the text; a small window shows it for the given time (non-blocking).
        public override void ShowMessage(string message, InformationType type, int displayInterval, InformationPosition position) {
            var main = WinApp.MainForm;
            if (main != null && !main.Visible) {
                main.Shown += (s, e) => ShowMessage(message, type, displayInterval, position);
                return;
            }
            Console.WriteLine(type + ": " + message);
            main?.SetStatus(message);
            var form = new Form {
                Text = type.ToString(), FormBorderStyle = FormBorderStyle.FixedToolWindow, ShowInTaskbar = false, TopMost = true,
                StartPosition = FormStartPosition.Manual, Size = new Size(460, 110),
                BackColor = type == InformationType.Error ? Color.MistyRose : type == InformationType.Warning ? Color.LemonChiffon
                    : type == InformationType.Success ? Color.Honeydew : Color.AliceBlue
            };
            var label = new Label { Dock = DockStyle.Fill, Text = message, TextAlign = ContentAlignment.MiddleCenter, Font = new Font(WindowsFormsSettings.DefaultFont, FontStyle.Bold) };
            label.Click += (s, e) => form.Close();
            form.Controls.Add(label);
            var area = Screen.PrimaryScreen.WorkingArea;
            form.Location = new Point(area.Left + (area.Width - form.Width) / 2, position == InformationPosition.Bottom ? area.Bottom - form.Height - 30 : area.Top + 30);
            var timer = new Timer { Interval = displayInterval > 0 ? displayInterval : 5000 };
            timer.Tick += (s, e) => { timer.Dispose(); form.Close(); };
            timer.Start();
            form.Show();
        }

        protected override void ShowWindow(Window window, ShowViewParameters parameters, ShowViewSource source) {
            var form = new ViewForm(WinApp, window);
            window.SetTemplate(form);
            if (window.View is DetailView detail && detail.IsRoot) detail.ObjectSpace.Committed += (s, e) => WinApp.MainForm?.RefreshList();
            if (parameters.TargetWindow == TargetWindow.NewModalWindow) {
                using (form) form.ShowDialog(Form.ActiveForm);
            }
            else form.Show();
        }
    }
}
