// Stand-in for DevExpress.ExpressApp.Win.WinApplication and its application builder (plain replacement, see README).
using System;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.ExpressApp.ApplicationBuilder;
using DevExpress.ExpressApp.Win.Utils;

namespace DevExpress.ExpressApp.Win {
    // The Windows Forms shell: splash while setting up, logon dialog, main window, model differences saved at exit.
    public class WinApplication : XafApplication {
        public WinApplication() {
            ShowViewStrategy = new WinShowViewStrategy(this);
            System.Windows.Forms.Application.ThreadException += (s, e) => HandleException(e.Exception);
        }

        public static ApplicationBuilder.WinApplicationBuilder CreateBuilder() => new ApplicationBuilder.WinApplicationBuilder();
        public DXSplashScreen SplashScreen { get; set; }
        internal MainForm MainForm { get; private set; }

        public override void Setup() {
            SplashScreen?.Start();
            base.Setup();
        }

        public void StopSplash() => SplashScreen?.Stop();

        public void Start() {
            StopSplash();
            using (var logon = new LogonForm(this))
                if (logon.ShowDialog() != DialogResult.OK) return;
            MainForm = new MainForm(this);
            var window = CreateMainWindow();
            MainForm.Attach(window);
            window.SetTemplate(MainForm);
            System.Windows.Forms.Application.Run(MainForm);
            MainForm = null;
            Logoff();
        }

        public override void HandleException(Exception e) {
            e = Unwrap(e);
            Console.Error.WriteLine(e is UserFriendlyException ? e.Message : e.ToString());
            MessageBox.Show(Form.ActiveForm, e.Message, ApplicationName ?? "Error", MessageBoxButtons.OK,
                e is UserFriendlyException ? MessageBoxIcon.Warning : MessageBoxIcon.Error);
        }

        internal static Exception Unwrap(Exception e) {
            while ((e is TargetInvocationException || e is AggregateException) && e.InnerException != null) e = e.InnerException;
            return e;
        }

        // Runs a UI step; a failure is shown, not thrown.
        internal bool Try(Action step) {
            try {
                step();
                return true;
            }
            catch (Exception e) {
                HandleException(e);
                return false;
            }
        }
    }
}

namespace DevExpress.ExpressApp.Win.ApplicationBuilder {
    public class WinApplicationBuilder : XafApplicationBuilder<WinApplicationBuilder, WinApplication> {
        protected override WinApplication CreateDefaultApplication() => new WinApplication();
    }
}
