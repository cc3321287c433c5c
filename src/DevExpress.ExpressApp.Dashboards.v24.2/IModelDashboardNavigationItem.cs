/*
 * Extends the navigation item model node with the title of the dashboard it opens, a hidden object
 * key and a hidden View that replaces the inherited one.
 */
using System.ComponentModel;
using DevExpress.ExpressApp.Model;
namespace DevExpress.ExpressApp.Dashboards {
    public interface IModelDashboardNavigationItem : DevExpress.ExpressApp.SystemModule.IModelNavigationItem {
        [Category("Data")]
        [Description("Specifies the title of dashboard associated with the current navigation item.")]
        string DashboardTitle { get; set; }
        [Browsable(false)]
        string ObjectKey { get; set; }
        [Browsable(false)] new IModelView View { get; set; }
    }
}
