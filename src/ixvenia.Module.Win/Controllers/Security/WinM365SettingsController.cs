/*
 * Overrides only the redirect step. On Unix the URL goes to xdg-open as a quoted argument;
 * elsewhere it is started directly as the file name.
 */
using System;
using System.Diagnostics;
using ixvenia.Module.Controllers.Security;

namespace ixvenia.Module.Win.Controllers.Security;

public class WinM365SettingsController : M365SettingsController {
    // Öffnet die Autorisierungs-URL im Standardbrowser des Systems (Linux/Mono: xdg-open).
    protected override void PerformRedirect(string url) =>
        Process.Start(Environment.OSVersion.Platform == PlatformID.Unix ? new ProcessStartInfo("xdg-open", $"\"{url}\"") : new ProcessStartInfo(url));
}
