// Stand-in for the XAF Windows Forms action containers: one button per active action of a frame (plain replacement, see README).
using System;
using System.Linq;
using System.Windows.Forms;
using DevExpress.ExpressApp.Actions;
using DevExpress.Utils;

namespace DevExpress.ExpressApp.Win {
    class ActionBar : FlowLayoutPanel {
        readonly WinApplication application;
        readonly Frame frame;
        readonly Func<IViewControl> viewControl;
        View hooked;

        public ActionBar(WinApplication application, Frame frame, Func<IViewControl> viewControl) {
            this.application = application;
            this.frame = frame;
            this.viewControl = viewControl;
            Dock = DockStyle.Top;
            AutoSize = true;
            frame.ViewChanged += (s, e) => Hook();
            Hook();
        }

        void Hook() {
            if (hooked != null) hooked.SelectionChanged -= OnSelectionChanged;
            hooked = frame.View;
            if (hooked != null) hooked.SelectionChanged += OnSelectionChanged;
            Rebuild();
        }

        void OnSelectionChanged(object sender, EventArgs e) => Rebuild();

        // Dialog buttons (OK/Cancel) are the popup window's own; every other active action gets a button.
        public void Rebuild() {
            if (IsDisposed) return;
            SuspendLayout();
            foreach (Control c in Controls.Cast<Control>().ToList()) c.Dispose();
            // Only simple and popup actions run when their button is clicked. A SingleChoiceAction
            // or ParametrizedAction still gets a plain button, but clicking it does nothing,
            // whereas XAF shows their choice items or parameter editor.
            foreach (var action in frame.Actions.Where(a => a.Active && a.Category != "PopupActions")) {
                var button = new Button { Text = action.Caption, AutoSize = true, Enabled = action.Enabled };
                ToolTipController.DefaultController.SetToolTip(button, action.Caption, action.ToolTip);
                button.Click += (s, e) => Execute(action);
                Controls.Add(button);
            }
            Visible = Controls.Count > 0;
            ResumeLayout();
        }

        void Execute(ActionBase action) {
            if (!string.IsNullOrEmpty(action.ConfirmationMessage)
                && MessageBox.Show(FindForm(), action.ConfirmationMessage, action.Caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            var control = viewControl();
            control?.CommitPending();
            application.Try(() => {
                if (action is SimpleAction simple) simple.DoExecute();
                else if (action is PopupWindowShowAction popup) popup.ShowPopupWindow();
            });
            if (control != null && !((Control)control).IsDisposed) control.RefreshValues();
            Rebuild();
        }
    }
}
