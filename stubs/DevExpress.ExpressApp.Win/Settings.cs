// Stand-in for DevExpress.XtraEditors.WindowsFormsSettings and DevExpress.Utils.ToolTipController (plain replacement, see README).
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.XtraEditors {
    public static class WindowsFormsSettings {
        // Font the shell's forms use; LoadApplicationSettings takes the system's dialog font.
        public static Font DefaultFont { get; set; } = Control.DefaultFont;
        /// <summary>
        /// This stub only sets the font; DevExpress reads the settings from App.config.
        /// </summary>
        public static void LoadApplicationSettings() => DefaultFont = SystemFonts.MessageBoxFont ?? Control.DefaultFont;
    }
}

namespace DevExpress.Utils {
    public enum ToolTipType { Standard, SuperTip }

    // Shows the tooltips of the shell's action buttons; SuperTip puts the caption above the text.
    public class ToolTipController {
        public static ToolTipController DefaultController { get; } = new ToolTipController();
        public ToolTipType ToolTipType { get; set; }
        readonly ToolTip toolTip = new ToolTip();
        internal void SetToolTip(Control control, string title, string text) {
            if (string.IsNullOrEmpty(text)) return;
            toolTip.SetToolTip(control, ToolTipType == ToolTipType.SuperTip ? title + "\n" + text : text);
        }
    }
}
