/*
 * Module updater that hands XAF's before- and after-schema update steps to the shared
 * UpdateScriptManager, always running the base step first. With a null manager, both steps are
 * plain base calls.
 */
using System;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Updating;

namespace QuareRix.UpdateScripts.Xpo.DatabaseUpdate
{
    public class Updater : ModuleUpdater
    {
        Utils.UpdateScriptManager updateScriptManager;
        public Updater(IObjectSpace objectSpace, Version currentDBVersion, Utils.UpdateScriptManager updateScriptManager) :
            base(objectSpace, currentDBVersion)
        {
            this.updateScriptManager = updateScriptManager;
        }
        public override void UpdateDatabaseAfterUpdateSchema()
        {
            base.UpdateDatabaseAfterUpdateSchema();
            // Uses the default PostUpdate type, so the providers' post-update scripts run here.
            updateScriptManager?.UpdateDatabaseAfterUpdateSchema(ObjectSpace, CurrentDBVersion);
        }
        public override void UpdateDatabaseBeforeUpdateSchema()
        {
            base.UpdateDatabaseBeforeUpdateSchema();
            updateScriptManager?.UpdateDatabaseBeforeUpdateSchema(ObjectSpace, CurrentDBVersion);
        }
    }
}
