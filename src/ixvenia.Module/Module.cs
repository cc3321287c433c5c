using QuareRix.UpdateScripts.Interfaces;
using QuareRix.UpdateScripts.Utils;
using QuareRix.UpdateScripts.Xpo;
using ixvenia.Module.Code;
using ixvenia.Module.Code.ValueManagers;
using ixvenia.Module.DatabaseUpdate;

namespace ixvenia.Module;

public sealed class ixveniaModule : ModuleBase, IUpdateScriptProvider
{
    public ixveniaModule()
    {
        AdditionalExportedTypes.Add(typeof(DevExpress.Persistent.BaseImpl.ModelDifference));
        AdditionalExportedTypes.Add(typeof(DevExpress.Persistent.BaseImpl.ModelDifferenceAspect));
        AdditionalExportedTypes.Add(typeof(DevExpress.Persistent.BaseImpl.BaseObject));
        // AuditTrailService
        AdditionalExportedTypes.Add(typeof(DevExpress.Persistent.BaseImpl.AuditDataItemPersistent));
        AdditionalExportedTypes.Add(typeof(DevExpress.Persistent.BaseImpl.AuditedObjectWeakReference));
        AdditionalExportedTypes.Add(typeof(DevExpress.Persistent.BaseImpl.FileData));
        AdditionalExportedTypes.Add(typeof(DevExpress.Persistent.BaseImpl.FileAttachmentBase));
        AdditionalExportedTypes.Add(typeof(DevExpress.Persistent.BaseImpl.Event));
        // Scheduling
        AdditionalExportedTypes.Add(typeof(DevExpress.Persistent.BaseImpl.Resource));
        AdditionalExportedTypes.Add(typeof(DevExpress.Persistent.BaseImpl.HCategory));

        RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.SystemModule.SystemModule));
        RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.Security.SecurityModule));
		RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.AuditTrail.AuditTrailModule));
		RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.Chart.ChartModule));
		RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.CloneObject.CloneObjectModule));
		RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.ConditionalAppearance.ConditionalAppearanceModule));
#pragma warning disable
		RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.Dashboards.DashboardsModule));
#pragma warning restore
		RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.Notifications.NotificationsModule));
		RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.Office.OfficeModule));
		RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.PivotGrid.PivotGridModule));
		RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.ReportsV2.ReportsModuleV2));
		RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.Scheduler.SchedulerModuleBase));
		RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.StateMachine.StateMachineModule));
		RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.TreeListEditors.TreeListEditorsModuleBase));
		RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.Validation.ValidationModule));
		RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.ViewVariantsModule.ViewVariantsModule));
		RequiredModuleTypes.Add(typeof(QuareRix.Module.QuareRixModule));
#pragma warning disable
        RequiredModuleTypes.Add(typeof(QuareRix.UpdateScripts.Xpo.QuareRixUpdateScriptsModuleXpo));
#pragma warning restore

#if DEBUG
        DevExpress.ExpressApp.Dashboards.DashboardsModule.DataProvider.TopReturnedRecordsInDesigner = 1000;
#endif

        RegisterCustomEnums();
    }

    private static void RegisterCustomEnums()
    {
		DevExpress.Data.Filtering.EnumProcessingHelper.RegisterEnums(typeof(ixveniaModule).Assembly);
	}

    public override IEnumerable<ModuleUpdater> GetModuleUpdaters(DevExpress.ExpressApp.IObjectSpace objectSpace, Version versionFromDB)
    {
        ModuleUpdater updater = new DatabaseUpdate.Updater(objectSpace, versionFromDB);
        return
        [
            updater,
            new QuareRix.UpdateScripts.Xpo.DatabaseUpdate.Updater(objectSpace, versionFromDB, UpdateScriptManager.GetInstance(this.Application.Modules))
        ];
    }

    public override void Setup(DevExpress.ExpressApp.XafApplication application)
    {
        base.Setup(application);
        UpdateScriptManager.GetInstance(application.Modules)?.Initialize(application);
        application.LoggedOn += Application_LoggedOn;
    }

    private void Application_LoggedOn(object sender, DevExpress.ExpressApp.LogonEventArgs e)
    {
        if (sender is DevExpress.ExpressApp.XafApplication application)
        {
            using (var objectSpace = application.CreateObjectSpace(typeof(Module.BusinessObjects.System.IXVENIA_Settings)))
            {
                GlobalValues.ActivatedMailService = Module.BusinessObjects.System.IXVENIA_Settings.GetInstance(objectSpace).ActivateMailFunction;
            }

            application.SetLanguage("de-DE");
            application.SetFormattingCulture("de-DE");
        }
    }

    public override void CustomizeTypesInfo(DevExpress.ExpressApp.DC.ITypesInfo typesInfo)
    {
        base.CustomizeTypesInfo(typesInfo);
        DevExpress.ExpressApp.Xpo.CalculatedPersistentAliasHelper.CustomizeTypesInfo(typesInfo);
    }

    public IList<IUpdateScript> GetPreUpdateScripts() => UpdateScriptManager.GetInstance(this.ModuleManager.Modules).FindUpdateScriptsInAssembly(System.Reflection.Assembly.GetExecutingAssembly(),
                                                              IUpdateScriptType.PreUpdate);
    public IList<IUpdateScript> GetPostUpdateScripts() => UpdateScriptManager.GetInstance(this.ModuleManager.Modules).FindUpdateScriptsInAssembly(System.Reflection.Assembly.GetExecutingAssembly(),
                                                              IUpdateScriptType.PostUpdate);
}
