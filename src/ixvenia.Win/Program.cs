/*
 * Starts the WinForms client. Velopack first handles its own install and update hooks, then a
 * borderless startup window checks for updates. After that, framework, tooltip and tracing
 * settings are applied and the XAF application is built, set up and started. ApplicationBuilder
 * assembles the module list, a non-persistent object space provider and middle-tier security with
 * password and Azure AD logon, reading server and identity settings from the app config. The
 * design-time factory uses the same builder. The update window must close before the main
 * application is built, because Application.Run blocks until that form is closed.
 */
using System;
using System.Drawing;
using System.Net.Http.Json;
using System.Windows.Forms;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.ApplicationBuilder;
using DevExpress.ExpressApp.Design;
using DevExpress.ExpressApp.Dashboards.Win;
using DevExpress.ExpressApp.FileAttachments.Win;
using DevExpress.ExpressApp.Notifications.Win;
using DevExpress.ExpressApp.Office.Win;
using DevExpress.ExpressApp.PivotGrid.Win;
using DevExpress.ExpressApp.ReportsV2.Win;
using DevExpress.ExpressApp.Scheduler.Win;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.StateMachine;
using DevExpress.ExpressApp.StateMachine.Xpo;
using DevExpress.ExpressApp.TreeListEditors.Win;
using DevExpress.ExpressApp.Win;
using DevExpress.ExpressApp.Win.ApplicationBuilder;
using DevExpress.ExpressApp.Validation;
using DevExpress.ExpressApp.ViewVariantsModule;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.BaseImpl.PermissionPolicy;
using DevExpress.Utils;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraEditors;
using ixvenia.Module.Win;
using Velopack;


namespace ixvenia.Win;

internal static class Program {
    [STAThread]
    public static int Main(string[] args) {

        // Runs before any UI so that Velopack can process install, update and uninstall hooks; for
        // those hooks it may end the process here.
        VelopackApp.Build().Run();

        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);

        // The startup form exists only inside this using block and is disposed once
        // Application.Run returns after the Shown handler has closed it.
        using (Form updateForm = new Form()) {
            updateForm.Text = "VALNONO cyledor Nachunternehmerdatenbank";
            updateForm.StartPosition = FormStartPosition.CenterScreen;
            updateForm.FormBorderStyle = FormBorderStyle.None;
            updateForm.TopMost = true;

            Image? backImage = null;
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            // Manifest resource names are the default namespace plus the folder path. If the name
            // does not match, the stream is null and the plain black 400x250 fallback is used.
            string resourceName = "ixvenia.Win.Images.valnono_cyledor_background.jpg";
            using (var stream = assembly.GetManifestResourceStream(resourceName)) {
                if (stream != null) {
                    using Image streamImage = Image.FromStream(stream);
                    // Copies the image into a new Bitmap so it stays usable after the stream and
                    // the source image are disposed at the end of these using blocks.
                    backImage = new Bitmap(streamImage);
                }
            }

            if (backImage != null) {
                updateForm.BackgroundImage = backImage;
                updateForm.BackgroundImageLayout = ImageLayout.Stretch;

                // Maintain aspect ratio
                float aspect = (float)backImage.Width / backImage.Height;
                int targetFormWidth = 600;
                int targetFormHeight = (int)(targetFormWidth / aspect);
                updateForm.Size = new Size(targetFormWidth, targetFormHeight);
            } else {
                updateForm.Size = new Size(400, 250);
                updateForm.BackColor = Color.Black;
            }

            Label lblCompanyTop = new Label() {
                Text = "VALNONO cyledor GmbH",
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 12, FontStyle.Bold),
                Location = new Point(15, 15),
                AutoSize = true,
                BackColor = Color.Transparent
            };
            updateForm.Controls.Add(lblCompanyTop);

            Label lblTitle = new Label() {
                Text = "VALNONO cyledor Nachunternehmerdatenbank",
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 24, FontStyle.Bold),
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter,
                BackColor = Color.Transparent
            };
            updateForm.Controls.Add(lblTitle);
            // The title label is docked to fill the form, so the company label added earlier is
            // brought to the front to stay visible above it.
            lblCompanyTop.BringToFront();

            Label lblStatus = new Label() {
                Text = "Suche nach Systemaktualisierungen...",
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 14, FontStyle.Bold),
                Dock = DockStyle.Bottom,
                TextAlign = ContentAlignment.BottomCenter,
                Padding = new Padding(10),
                AutoSize = false,
                Height = 60,
                BackColor = Color.Transparent
            };
            updateForm.Controls.Add(lblStatus);
            // Kept in front of the title label so that the status text is not covered by it.
            lblStatus.BringToFront();

            // The check runs in the Shown handler, after a 500 ms pause, so the window is already
            // on screen. Whatever happens, the finally block closes the form, which ends
            // Application.Run and lets startup continue.
            updateForm.Shown += async (sender, e) =>
            {
                await System.Threading.Tasks.Task.Delay(500);
                try {
                    string? updateServerUrl = System.Configuration.ConfigurationManager.AppSettings["UpdateUrl"];
                    // With no UpdateUrl configured, the check is skipped and the form closes right
                    // after the pause.
                    if (!string.IsNullOrWhiteSpace(updateServerUrl)) {
                        await ixvenia.Win.Code.Services.UpdateService.CheckAndApplyUpdatesAsync(updateServerUrl);
                    }
                } catch (Exception ex) {
                    Console.WriteLine($"Überprüfung auf Aktualisierungen beim Start fehlgeschlagen: {ex.Message}");
                    lblStatus.Text = "Die Überprüfung auf Aktualisierungen beim Start ist fehlgeschlagen.";
                    await System.Threading.Tasks.Task.Delay(3000);
                } finally {
                    updateForm.Close();
                }
            };

            Application.Run(updateForm);
        }

        FrameworkSettings.DefaultSettingsCompatibilityMode = FrameworkSettingsCompatibilityMode.Latest;
        DevExpress.ExpressApp.Security.SecurityStrategy.AutoAssociationReferencePropertyMode = DevExpress.ExpressApp.Security.ReferenceWithoutAssociationPermissionsMode.Warning;
        WindowsFormsSettings.LoadApplicationSettings();
        ToolTipController.DefaultController.ToolTipType = ToolTipType.SuperTip;
        // When tracing is configured for the per-user application data folder, that folder path is
        // taken from WinForms before Tracing.Initialize starts logging.
        if (Tracing.GetFileLocationFromSettings() == FileLocation.CurrentUserApplicationDataFolder) {
            Tracing.LocalUserAppDataPath = Application.LocalUserAppDataPath;
        }
        Tracing.Initialize();
        WinApplication application = ApplicationBuilder.BuildApplication();
        try {
            application.Setup();
            application.Start();
        }
        catch (Exception e) {
            application.StopSplash();
            application.HandleException(e);
        }
        return 0;
    }
}

/// <summary>
/// Serves both Main and the design-time factory, so both get the same module and security
/// configuration.
/// </summary>
public class ApplicationBuilder : IDesignTimeApplicationFactory {
    public static WinApplication BuildApplication() {
        var builder = WinApplication.CreateBuilder();
        builder.UseApplication<ixveniaWindowsFormsApplication>();
        builder.Modules
            .AddCharts()
            .AddCloning()
            .AddConditionalAppearance()
            .AddDashboards(options => {
                options.DashboardDataType = typeof(DevExpress.Persistent.BaseImpl.DashboardData);
                options.DesignerFormStyle = RibbonFormStyle.Ribbon;
            })
            .AddFileAttachments()
            .AddNotifications()
            .AddOffice()
            .AddPivotGrid()
            .AddReports(options => {
                options.EnableInplaceReports = true;
                options.ReportDataType = typeof(DevExpress.Persistent.BaseImpl.ReportDataV2);
                // Reports are stored as ReportDataV2 records in XML form, and inplace reports are
                // enabled.
                options.ReportStoreMode = DevExpress.ExpressApp.ReportsV2.ReportStoreModes.XML;
            })
            .AddScheduler()
            .AddStateMachine(options => {
                options.StateMachineStorageType = typeof(DevExpress.ExpressApp.StateMachine.Xpo.XpoStateMachine);
            })
            .AddTreeListEditors()
            .AddValidation(options => {
                options.AllowValidationDetailsAccess = false;
            })
            .AddViewVariants()
            .AddQuareRixAuditTrailModuleXpo()
            .Add<ixvenia.Module.ixveniaModule>()
            .Add<ixveniaWinModule>();
        builder.ObjectSpaceProviders
            .AddNonPersistent();
        builder.Security
            .UseMiddleTierMode(options => {
                string? serverUrl = System.Configuration.ConfigurationManager.AppSettings["MiddleTierServerUrl"];

                if (!Uri.TryCreate(serverUrl, UriKind.Absolute, out var baseUri) ||
                    (baseUri.Scheme != Uri.UriSchemeHttp && baseUri.Scheme != Uri.UriSchemeHttps)) {
                    string msg = string.Join(Environment.NewLine,
                        "Die Serveradresse ist nicht korrekt konfiguriert.",
                        "Bitte überprüfen Sie die Konfigurationsdatei.",
                        "Die Serveradresse fehlt oder ist ungültig: '" + (serverUrl ?? "(leer)") + "'");
                    throw new DevExpress.ExpressApp.UserFriendlyException(msg);
                }
                options.BaseAddress = baseUri;
                options.Events.OnHttpClientCreated = client => {
                    client.DefaultRequestHeaders.Add("Accept", "application/json");
                };

                // Replaces the default logon. The logon parameters are posted as JSON to the
                // server's Authenticate endpoint and the response body is read as the token
                // string. A 401 turns that body into an authentication failure, and any other
                // non-success status throws. On success the token is set as the bearer header on
                // the HttpClient for later requests. The cast means the logon parameters must be
                // AuthenticationStandardLogonParameters.
                options.Events.OnCustomAuthenticate = (sender, security, args) => {
                    args.Handled = true;
                    var responseMessage = args.HttpClient.PostAsJsonAsync("api/Authentication/Authenticate", (AuthenticationStandardLogonParameters)args.LogonParameters)
                        .GetAwaiter()
                        .GetResult();
                    string token = (string)responseMessage.Content.ReadFromJsonAsync(typeof(string)).GetAwaiter().GetResult();
                    if (responseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized) {
                        DevExpress.ExpressApp.XafExceptions.Authentication.ThrowAuthenticationFailedFromResponse(token);
                    }
                    responseMessage.EnsureSuccessStatusCode();
                    args.HttpClient.DefaultRequestHeaders.Authorization =
                        new System.Net.Http.Headers.AuthenticationHeaderValue("bearer", token);
                };
            })
            .AddPasswordAuthentication()
            .AddAzureAD(opt => {
                opt.ClientId = System.Configuration.ConfigurationManager.AppSettings["azureAD_ClientId"];
                opt.TenantId = System.Configuration.ConfigurationManager.AppSettings["azureAD_TenantId"];
                opt.Instance = System.Configuration.ConfigurationManager.AppSettings["azureAD_Instance"];
                opt.Scopes = [
                    System.Configuration.ConfigurationManager.AppSettings["azureAD_Scopes"]
                    ];
                opt.SchemeName = System.Configuration.ConfigurationManager.AppSettings["middleTierServer_SchemeName"];
            });
        builder.AddBuildStep(application => {
        });
        WinApplication application = builder.Build();
        return application;
    }

    XafApplication IDesignTimeApplicationFactory.Create() {
        // Sets the user and role types that middle-tier client security uses at design time, then
        // builds the same application as at run time.
        DevExpress.ExpressApp.Security.ClientServer.MiddleTierClientSecurityBase.DesignModeUserType = typeof(ixvenia.Module.BusinessObjects.ApplicationUser);
        DevExpress.ExpressApp.Security.ClientServer.MiddleTierClientSecurityBase.DesignModeRoleType = typeof(PermissionPolicyRole);
        return BuildApplication();
    }
}
