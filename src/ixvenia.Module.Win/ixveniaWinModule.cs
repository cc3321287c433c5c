/*
 * Registers the WinForms-specific module. Its constructor turns on mask settings for formatting,
 * it supplies no database updaters, and during Setup it sends per-user model differences to a
 * database store instead of the default one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Updating;
using DevExpress.ExpressApp.Win;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;

namespace ixvenia.Module.Win;

[ToolboxItemFilter("Xaf.Platform.Win")]
public sealed class ixveniaWinModule : ModuleBase {
    public ixveniaWinModule() {
        FormattingProvider.UseMaskSettings = true;
    }
    public override IEnumerable<ModuleUpdater> GetModuleUpdaters(IObjectSpace objectSpace, Version versionFromDB) {
        return ModuleUpdater.EmptyModuleUpdaters;
    }
    public override void Setup(XafApplication application) {
        base.Setup(application);
        application.CreateCustomUserModelDifferenceStore += Application_CreateCustomUserModelDifferenceStore;
    }
    private void Application_CreateCustomUserModelDifferenceStore(object sender, CreateCustomModelDifferenceStoreEventArgs e) {
        // Differences are kept as ModelDifference records under the "Win" context name, and
        // setting Handled to true makes the application use this store.
        e.Store = new ModelDifferenceDbStore((XafApplication)sender, typeof(ModelDifference), false, "Win");
        e.Handled = true;
    }
}
