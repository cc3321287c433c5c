/*
 * XAF module that owns one UpdateScriptManager and gives it to the Updater it returns for database
 * updates. It initializes the manager once application setup is complete, when the module list is
 * known. Its Version grows with elapsed time, and FindModule lets other code reach the module and
 * its manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp.Xpo;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Updating;
using QuareRix.UpdateScripts.Xpo.DatabaseUpdate;


using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Layout;
using DevExpress.ExpressApp.Actions;
using DevExpress.Xpo;

namespace QuareRix.UpdateScripts.Xpo
{
    public sealed class QuareRixUpdateScriptsModuleXpo : ModuleBase
    {
        /// <summary>
        /// Created with the module and shared by every Updater this module returns and by callers
        /// of GetInstance or FindModule.
        /// </summary>
        public Utils.UpdateScriptManager UpdateScriptManager { get; } = new Utils.UpdateScriptManager();
        public QuareRixUpdateScriptsModuleXpo()
        {
            RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.SystemModule.SystemModule));
        }
        public override IEnumerable<ModuleUpdater> GetModuleUpdaters(IObjectSpace objectSpace, Version versionFromDB)
        {
            ModuleUpdater updater = new Updater(objectSpace, versionFromDB, UpdateScriptManager);
            return new ModuleUpdater[] { updater };
        }
        public override void Setup(XafApplication application)
        {
            base.Setup(application);
            // Initialization waits for SetupComplete because the manager scans application.Modules
            // for providers.
            application.SetupComplete += Application_SetupComplete;
        }

        private void Application_SetupComplete(object sender, EventArgs e)
        {
            UpdateScriptManager.Initialize((XafApplication)sender);
        }
        public override void CustomizeTypesInfo(ITypesInfo typesInfo)
        {
            base.CustomizeTypesInfo(typesInfo);
            CalculatedPersistentAliasHelper.CustomizeTypesInfo(typesInfo);
        }
        public override Version Version
        {
            get
            {
                // The build and revision are the days elapsed since the fixed UTC start, formatted
                // with four decimals. For example, 1234.5 days gives "1234.5000", so a base of 1.0
                // yields 1.0.1234.5000, and each later read is larger.
                return new Version(String.Join(".", base.Version.Major, base.Version.Minor, (DateTime.UtcNow.Subtract(new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalDays.ToString("f4", System.Globalization.CultureInfo.InvariantCulture))));
            }
        }

        public static QuareRixUpdateScriptsModuleXpo FindModule(ModuleList modules)
        {
            // Matches the exact type and casts; returns null when the module is absent.
            return (QuareRixUpdateScriptsModuleXpo)modules.FirstOrDefault(x => x.GetType() == typeof(QuareRixUpdateScriptsModuleXpo));
        }

    }
}
