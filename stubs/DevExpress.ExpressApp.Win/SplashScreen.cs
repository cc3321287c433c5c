// Stand-in for DevExpress.ExpressApp.Win.Utils.DXSplashScreen and Win.Controls.IBarManagerHolder (plain replacement, see README).
using System;
using System.Windows.Forms;
using DevExpress.XtraBars;

namespace DevExpress.ExpressApp.Win.Utils {
    public class DefaultOverlayFormOptions { }

    // Shows an instance of the given form type while the application sets up.
    public class DXSplashScreen {
        readonly Type formType;
        Form form;
        /// <summary>
        /// options is ignored here, unlike DevExpress, which applies it.
        /// </summary>
        public DXSplashScreen(Type formType, DefaultOverlayFormOptions options) { this.formType = formType; }
        public void Start() {
            form = (Form)Activator.CreateInstance(formType);
            form.StartPosition = FormStartPosition.CenterScreen;
            form.Show();
            Application.DoEvents();
        }
        public void Stop() {
            form?.Close();
            form = null;
        }
    }
}

namespace DevExpress.ExpressApp.Win.Controls {
    public interface IBarManagerHolder {
        BarManager BarManager { get; }
    }
}
