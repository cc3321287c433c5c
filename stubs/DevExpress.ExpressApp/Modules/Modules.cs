// Stand-in for the plain XAF modules (charts, cloning, appearance, notifications, office, pivot grid, reports, scheduler, state machine, tree lists, view variants, file attachments) (plain replacement, see README).
using System;

namespace DevExpress.Drawing
{
    [Flags]
    public enum DXFontStyle { Regular = 0, Bold = 1, Italic = 2, Underline = 4, Strikeout = 8 }
}

namespace DevExpress.ExpressApp.Editors
{
    public enum ViewItemVisibility { Show, Hide, ShowEmptySpace }
}

namespace DevExpress.ExpressApp.ConditionalAppearance
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, AllowMultiple = true)]
    public sealed class AppearanceAttribute : Attribute
    {
        public AppearanceAttribute(string id) { Id = id; }
        public AppearanceAttribute(string id, string criteria) : this(id) { Criteria = criteria; }
        public string Id { get; }
        public string Criteria { get; set; }
        public string TargetItems { get; set; }
        public string AppearanceItemType { get; set; }
        public DevExpress.ExpressApp.Editors.ViewItemVisibility Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public DevExpress.Drawing.DXFontStyle FontStyle { get; set; }
    }

    /// <summary>
    /// This and the other module classes in this file have empty bodies, so they contribute none of
    /// the controllers, editors or business classes that the real XAF modules add.
    /// </summary>
    public sealed class ConditionalAppearanceModule : ModuleBase { }
}

namespace DevExpress.ExpressApp.Chart { public sealed class ChartModule : ModuleBase { } }
namespace DevExpress.ExpressApp.CloneObject { public sealed class CloneObjectModule : ModuleBase { } }
namespace DevExpress.ExpressApp.Notifications { public sealed class NotificationsModule : ModuleBase { } }
namespace DevExpress.ExpressApp.Office { public sealed class OfficeModule : ModuleBase { } }
namespace DevExpress.ExpressApp.PivotGrid { public sealed class PivotGridModule : ModuleBase { } }
namespace DevExpress.ExpressApp.Scheduler { public class SchedulerModuleBase : ModuleBase { } }
namespace DevExpress.ExpressApp.TreeListEditors { public class TreeListEditorsModuleBase : ModuleBase { } }
namespace DevExpress.ExpressApp.ViewVariantsModule { public sealed class ViewVariantsModule : ModuleBase { } }
namespace DevExpress.ExpressApp.FileAttachments { public sealed class FileAttachmentsModule : ModuleBase { } }

namespace DevExpress.ExpressApp.ReportsV2
{
    public enum ReportStoreModes { XML, DOM }

    public sealed class ReportsModuleV2 : ModuleBase
    {
        public Type ReportDataType { get; set; } = typeof(DevExpress.Persistent.BaseImpl.ReportDataV2);
        public ReportStoreModes ReportStoreMode { get; set; }
        public bool EnableInplaceReports { get; set; }

        protected override System.Collections.Generic.IEnumerable<Type> GetDeclaredExportedTypes() => new[] { ReportDataType };
    }
}

namespace DevExpress.ExpressApp.StateMachine
{
    public sealed class StateMachineModule : ModuleBase
    {
        public Type StateMachineStorageType { get; set; } = typeof(Xpo.XpoStateMachine);

        protected override System.Collections.Generic.IEnumerable<Type> GetDeclaredExportedTypes() => new[] { StateMachineStorageType };
    }
}
