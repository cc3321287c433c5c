/*
 * Defines the WinForms application class that the builder instantiates. It sets the splash screen,
 * the application name and schema-level compatibility checking, and wires two handlers. One
 * handler adds the current UI culture to the offered languages. The other turns every database
 * version mismatch into an exception with an explanatory message.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Win;
using DevExpress.ExpressApp.Win.Utils;
using DevExpress.ExpressApp.Updating;
using ixvenia.Win.Controls;
using System;
using System.Threading;

namespace ixvenia.Win;

public class ixveniaWindowsFormsApplication : WinApplication {
    public ixveniaWindowsFormsApplication() {
        SplashScreen = new DXSplashScreen(typeof(XafSplashScreen), new DefaultOverlayFormOptions());
        ApplicationName = "ixvenia";
        CheckCompatibilityType = CheckCompatibilityType.DatabaseSchema;
        DatabaseVersionMismatch += ixveniaWindowsFormsApplication_DatabaseVersionMismatch;
        CustomizeLanguagesList += ixveniaWindowsFormsApplication_CustomizeLanguagesList;
    }
    private void ixveniaWindowsFormsApplication_CustomizeLanguagesList(object? sender, CustomizeLanguagesListEventArgs e) {
        string userLanguageName = Thread.CurrentThread.CurrentUICulture.Name;
        // en-US is never added, and a culture already in the list is not added again; e.g. de-DE
        // is appended once.
        if (userLanguageName != "en-US" && e.Languages.IndexOf(userLanguageName) == -1) {
            e.Languages.Add(userLanguageName);
        }
    }
    private void ixveniaWindowsFormsApplication_DatabaseVersionMismatch(object? sender, DatabaseVersionMismatchEventArgs e) {
        string message = "Application cannot connect to the specified database.";

        // The message is chosen in order. The generic text is replaced when the error names an
        // outdated module, and replaced again when there is no compatibility error at all.
        // Whichever text remains is thrown, so a mismatch always stops the application.
        if (e.CompatibilityError is CompatibilityDatabaseIsOldError databaseIsOldError && databaseIsOldError.Module != null) {
            message = "The client application cannot connect to the Middle Tier Application Server and its database. To avoid this error, ensure that both the client and the server have the same modules set. Problematic module: " + databaseIsOldError.Module.Name + ". For more information, see https://docs.devexpress.com/eXpressAppFramework/113439/concepts/security-system/middle-tier-security-wcf-service#troubleshooting";
        }
        // This error is throwed when UseDatabaseApplicationServer is called from the client application and the Xaf.Security.MiddleTier.Server package is referenced
        if (e.CompatibilityError == null) {
            message = "You probably tried to update the database in Middle Tier Security mode from the client side. In this mode, the server application updates the database automatically. To disable the automatic database update, set the XafApplication.DatabaseUpdateMode property to the DatabaseUpdateMode.Never value in the client application.";
        }
        throw new InvalidOperationException(message);
    }
}
