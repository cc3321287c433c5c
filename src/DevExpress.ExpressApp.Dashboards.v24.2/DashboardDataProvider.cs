/*
 * Supplies dashboards with the data fill service and the object spaces they need. AttachService
 * and AttachViewService build a fill service through overridable factory methods and register it
 * in the given service container under IObjectDataSourceCustomFillService, returning it to the
 * caller. CreateObjectSpace draws object spaces from the application held in ContextApplication,
 * which must be assigned before that call.
 */
using System;
using System.ComponentModel.Design;
using DevExpress.DashboardCommon;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp.Utils;
namespace DevExpress.ExpressApp.Dashboards {
    public class DashboardDataProvider  {
        /// <summary>
        /// Stored through ValueManager under a fixed key instead of an instance field, so instances
        /// that read the same value manager share one application.
        /// </summary>
        public virtual XafApplication ContextApplication {
            get { return ValueManager.GetValueManager<XafApplication>("DashboardDataProvider_XafApplication").Value; }
            set { ValueManager.GetValueManager<XafApplication>("DashboardDataProvider_XafApplication").Value = value; }
        }
        public DashboardDataProvider() { }
        public int TopReturnedRecordsInDesigner { get; set; }
        public bool ShowPersistentMembersOnly { get; set; }
        /// <summary>
        /// The designer variant passes the record limit and the persistent-member setting, while
        /// CreateViewService uses the parameterless constructor; overrides receive the dashboard so
        /// they can vary the service per dashboard.
        /// </summary>
        protected virtual IObjectDataSourceCustomFillService CreateService(IDashboardData dashboardData) {
            return new DashboardCollectionDataSourceFillService(TopReturnedRecordsInDesigner, ShowPersistentMembersOnly);
        }
        protected virtual IObjectDataSourceCustomFillService CreateViewService(IDashboardData dashboardData) {
            return new DashboardCollectionDataSourceFillService();
        }
        public IObjectDataSourceCustomFillService AttachService(IServiceContainer serviceContainer, IDashboardData dashboardData) {
            IObjectDataSourceCustomFillService fillService = CreateService(dashboardData);
            serviceContainer.AddService(typeof(IObjectDataSourceCustomFillService), fillService);
            return fillService;
        }
        public IObjectDataSourceCustomFillService AttachViewService(IServiceContainer serviceContainer, IDashboardData dashboardData) {
            IObjectDataSourceCustomFillService fillService = CreateViewService(dashboardData);
            serviceContainer.AddService(typeof(IObjectDataSourceCustomFillService), fillService);
            return fillService;
        }
        public virtual IObjectSpace CreateObjectSpace(Type type) {
            // Throws when ContextApplication has not been assigned.
            Guard.ArgumentNotNull(ContextApplication, "Application");
            IObjectSpace objectSpace = ContextApplication.CreateObjectSpace(type);
            // A null type skips the check; for a type the object space does not know, the new
            // space is disposed before the exception so it is not left open.
            if (type != null && !objectSpace.IsKnownType(type)) {
                objectSpace.Dispose();
                throw new ArgumentException(string.Format("The '{0}' data type is not registered within the business model. ", type.FullName));
            }
            return objectSpace;
        }
    }
}
