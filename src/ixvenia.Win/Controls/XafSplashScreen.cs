/*
 * Borderless, always-on-top black form, fixed at 500 by 220, that shows the application title and
 * a startup message in white.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ixvenia.Win.Controls;

public class XafSplashScreen : Form {
    public XafSplashScreen() {
        Text = "VALNONO cyledor Nachunternehmerdatenbank";
        FormBorderStyle = FormBorderStyle.None;
        StartPosition = FormStartPosition.CenterScreen;
        ShowInTaskbar = false;
        TopMost = true;
        Size = new Size(500, 220);
        BackColor = Color.Black;
        // Docking is laid out in reverse order of adding, so the bottom label added later takes
        // its 40 pixels first. The fill label then gets the remaining 180 of the form's 220 pixels
        // of height.
        Controls.Add(new Label() {
            Text = "VALNONO cyledor Nachunternehmerdatenbank",
            ForeColor = Color.White,
            Font = new Font("Segoe UI", 16, FontStyle.Bold),
            Dock = DockStyle.Fill,
            TextAlign = ContentAlignment.MiddleCenter
        });
        Controls.Add(new Label() {
            Text = "Anwendung wird gestartet...",
            ForeColor = Color.White,
            Font = new Font("Segoe UI", 10),
            Dock = DockStyle.Bottom,
            Height = 40,
            TextAlign = ContentAlignment.MiddleCenter
        });
    }
}
