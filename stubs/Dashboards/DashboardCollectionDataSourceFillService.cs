// Stand-in for DevExpress.ExpressApp.Dashboards.DashboardCollectionDataSourceFillService (plain replacement, see README).
using System;
using System.Collections;
using System.Linq;
using DevExpress.DashboardCommon;

namespace DevExpress.ExpressApp.Dashboards {
    // Rows = the business objects of the target type that fit the filter, at most TopReturnedRecords (0 = all).
    public class DashboardCollectionDataSourceFillService : DashboardObjectDataSourceFillServiceBase {
        public DashboardCollectionDataSourceFillService() { }
        public DashboardCollectionDataSourceFillService(int topReturnedRecords, bool showPersistentMembersOnly) {
            TopReturnedRecords = topReturnedRecords;
            ShowPersistentMembersOnly = showPersistentMembersOnly;
        }
        public int TopReturnedRecords { get; }
        public bool ShowPersistentMembersOnly { get; }

        protected override object CreateDataSource(IObjectSpace objectSpace, Type targetType, ObjectDataSourceFillParameters fillParameters) {
            IList objects = objectSpace.CreateCollection(targetType, RemoveWrappers(fillParameters.FilterExpression), null);
            return TopReturnedRecords > 0 ? objects.Cast<object>().Take(TopReturnedRecords).ToList() : objects;
        }
    }
}
