/*
 * Asks Velopack whether the update URL offers a newer version, then downloads it and restarts into
 * it. Copies that Velopack did not install return before checking.
 */
using System.Threading.Tasks;
using Velopack;

namespace ixvenia.Win.Code.Services;

public static class UpdateService {
    public static async Task CheckAndApplyUpdatesAsync(string updateUrl) {
        var manager = new UpdateManager(updateUrl);
        if (!manager.IsInstalled) {
            return;
        }
        UpdateInfo? newVersion = await manager.CheckForUpdatesAsync();
        if (newVersion == null) {
            return;
        }
        await manager.DownloadUpdatesAsync(newVersion);
        manager.ApplyUpdatesAndRestart(newVersion);
    }
}
