// Stand-in for the Windows Forms module builder extensions (AddCharts() … AddViewVariants()) (plain replacement, see README).
using System;
using DevExpress.ExpressApp.ApplicationBuilder;
using DevExpress.ExpressApp.Win.ApplicationBuilder;
using DevExpress.XtraBars.Ribbon;

namespace DevExpress.ExpressApp.Win.ApplicationBuilder {
    public static class WinModuleBuilderExtensions {
        public static IModuleBuilder<WinApplicationBuilder> AddCharts(this IModuleBuilder<WinApplicationBuilder> modules) => modules.Add<Chart.ChartModule>();
        public static IModuleBuilder<WinApplicationBuilder> AddCloning(this IModuleBuilder<WinApplicationBuilder> modules) => modules.Add<CloneObject.CloneObjectModule>();
        public static IModuleBuilder<WinApplicationBuilder> AddConditionalAppearance(this IModuleBuilder<WinApplicationBuilder> modules) => modules.Add<ConditionalAppearance.ConditionalAppearanceModule>();
        public static IModuleBuilder<WinApplicationBuilder> AddViewVariants(this IModuleBuilder<WinApplicationBuilder> modules) => modules.Add<ViewVariantsModule.ViewVariantsModule>();
        // The options of these modules are the module's own properties.
        public static IModuleBuilder<WinApplicationBuilder> AddStateMachine(this IModuleBuilder<WinApplicationBuilder> modules, Action<StateMachine.StateMachineModule> options) =>
            AddConfigured(modules, options);
        public static IModuleBuilder<WinApplicationBuilder> AddValidation(this IModuleBuilder<WinApplicationBuilder> modules, Action<Validation.ValidationModule> options) =>
            AddConfigured(modules, options);
        internal static IModuleBuilder<WinApplicationBuilder> AddConfigured<T>(IModuleBuilder<WinApplicationBuilder> modules, Action<T> options) where T : ModuleBase, new() {
            var module = new T();
            options?.Invoke(module);
            return modules.Add(module);
        }
    }
}

namespace DevExpress.ExpressApp.Dashboards.Win {
    public class DashboardsOptions {
        public Type DashboardDataType { get; set; }
        public RibbonFormStyle DesignerFormStyle { get; set; }
    }

    public static class DashboardsWinModuleBuilderExtensions {
        public static IModuleBuilder<WinApplicationBuilder> AddDashboards(this IModuleBuilder<WinApplicationBuilder> modules, Action<DashboardsOptions> configure) {
            var options = new DashboardsOptions();
            configure?.Invoke(options);
            var module = new DashboardsModule();
            // Only DashboardDataType reaches the module. DesignerFormStyle is set by the caller
            // but never read here, while XAF uses it for the form style of the dashboard designer
            // window.
            if (options.DashboardDataType != null) module.DashboardDataType = options.DashboardDataType;
            return modules.Add(module);
        }
    }
}

namespace DevExpress.ExpressApp.FileAttachments.Win {
    public static class FileAttachmentsWinModuleBuilderExtensions {
        public static IModuleBuilder<WinApplicationBuilder> AddFileAttachments(this IModuleBuilder<WinApplicationBuilder> modules) => modules.Add<FileAttachmentsModule>();
    }
}

namespace DevExpress.ExpressApp.Notifications.Win {
    public static class NotificationsWinModuleBuilderExtensions {
        public static IModuleBuilder<WinApplicationBuilder> AddNotifications(this IModuleBuilder<WinApplicationBuilder> modules) => modules.Add<NotificationsModule>();
    }
}

namespace DevExpress.ExpressApp.Office.Win {
    public static class OfficeWinModuleBuilderExtensions {
        public static IModuleBuilder<WinApplicationBuilder> AddOffice(this IModuleBuilder<WinApplicationBuilder> modules) => modules.Add<OfficeModule>();
    }
}

namespace DevExpress.ExpressApp.PivotGrid.Win {
    public static class PivotGridWinModuleBuilderExtensions {
        public static IModuleBuilder<WinApplicationBuilder> AddPivotGrid(this IModuleBuilder<WinApplicationBuilder> modules) => modules.Add<PivotGridModule>();
    }
}

namespace DevExpress.ExpressApp.ReportsV2.Win {
    public static class ReportsWinModuleBuilderExtensions {
        public static IModuleBuilder<WinApplicationBuilder> AddReports(this IModuleBuilder<WinApplicationBuilder> modules, Action<ReportsModuleV2> options) =>
            WinModuleBuilderExtensions.AddConfigured(modules, options);
    }
}

namespace DevExpress.ExpressApp.Scheduler.Win {
    public static class SchedulerWinModuleBuilderExtensions {
        /// <summary>
        /// This registers the platform-independent scheduler module, while XAF's AddScheduler
        /// registers the Windows Forms scheduler module.
        /// </summary>
        public static IModuleBuilder<WinApplicationBuilder> AddScheduler(this IModuleBuilder<WinApplicationBuilder> modules) => modules.Add<SchedulerModuleBase>();
    }
}

namespace DevExpress.ExpressApp.TreeListEditors.Win {
    public static class TreeListEditorsWinModuleBuilderExtensions {
        /// <summary>
        /// This registers the platform-independent tree list module, while XAF's AddTreeListEditors
        /// registers the Windows Forms tree list editors module.
        /// </summary>
        public static IModuleBuilder<WinApplicationBuilder> AddTreeListEditors(this IModuleBuilder<WinApplicationBuilder> modules) => modules.Add<TreeListEditorsModuleBase>();
    }
}
