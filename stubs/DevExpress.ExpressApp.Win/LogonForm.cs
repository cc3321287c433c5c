// Stand-in for the XAF Windows Forms logon window (plain replacement, see README).
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Security.ClientServer;
using DevExpress.XtraEditors;

namespace DevExpress.ExpressApp.Win {
    // User name and password (and Azure AD when the security has it) handed to XafApplication.Logon; a refusal keeps the dialog open.
    class LogonForm : Form {
        readonly WinApplication application;
        /// <summary>
        /// The dialog has fixed boxes for user name and password only and always builds
        /// AuthenticationStandardLogonParameters; XAF's logon window instead shows a detail view of
        /// the logon parameters object, so further members of a custom parameters type get no
        /// editor here.
        /// </summary>
        readonly TextBox userName = new TextBox { Location = new Point(110, 48), Width = 250 };
        readonly TextBox password = new TextBox { Location = new Point(110, 80), Width = 250, UseSystemPasswordChar = true };
        readonly Label error = new Label { Location = new Point(12, 112), Size = new Size(356, 40), ForeColor = Color.Firebrick };

        public LogonForm(WinApplication application) {
            this.application = application;
            Text = (application.ApplicationName ?? "XAF") + " - Log In";
            Font = WindowsFormsSettings.DefaultFont;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new Size(380, 196);
            Controls.Add(new Label { Text = "Welcome! Please enter your user name and password below.", Location = new Point(12, 8), Size = new Size(356, 38) });
            Controls.Add(new Label { Text = "User Name:", Location = new Point(12, 51), AutoSize = true });
            Controls.Add(new Label { Text = "Password:", Location = new Point(12, 83), AutoSize = true });
            Controls.AddRange(new Control[] { userName, password, error });
            var logOn = AddButton("Log In", 196, () => TryLogon(new AuthenticationStandardLogonParameters(userName.Text, password.Text)));
            var cancel = AddButton("Cancel", 288, () => DialogResult = DialogResult.Cancel);
            if (application.Security is MiddleTierClientSecurity security && security.AzureAD != null)
                AddButton("Azure AD", 12, () => TryLogon(new AzureADLogonParameters()));
            AcceptButton = logOn;
            CancelButton = cancel;
        }

        Button AddButton(string text, int left, Action click) {
            var button = new Button { Text = text, Location = new Point(left, 158), Size = new Size(86, 28) };
            button.Click += (s, e) => click();
            Controls.Add(button);
            return button;
        }

        void TryLogon(object logonParameters) {
            error.Text = "";
            Cursor = Cursors.WaitCursor;
            try {
                application.Logon(logonParameters);
                DialogResult = DialogResult.OK;
            }
            catch (Exception e) {
                error.Text = WinApplication.Unwrap(e).Message;
                Console.Error.WriteLine("Logon failed: " + error.Text);
                MessageBox.Show(this, error.Text, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                password.Focus();
                password.SelectAll();
            }
            finally {
                Cursor = Cursors.Default;
            }
        }
    }
}
