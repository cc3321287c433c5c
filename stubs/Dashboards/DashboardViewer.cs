// Stand-in for the dashboard viewer: reads a dashboard's data sources into plain rows (plain replacement, see README).
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.DashboardCommon;

namespace DevExpress.ExpressApp.Dashboards {
    public class DashboardViewerSource {
        public string Name { get; set; }
        public System.Type DataSourceType { get; set; }
        public string[] Fields { get; set; }
        public List<object[]> Rows { get; } = new List<object[]>();
    }

    public class DashboardViewerData {
        public string Title { get; set; }
        public List<DashboardViewerSource> Sources { get; } = new List<DashboardViewerSource>();
    }

    public static class DashboardViewer {
        // Loads the dashboard of dashboardData and fills each data source through DataProvider.AttachViewService.
        public static DashboardViewerData Load(IDashboardData dashboardData, XafApplication application) {
            if (DashboardsModule.DataProvider.ContextApplication == null) DashboardsModule.DataProvider.ContextApplication = application;
            var result = new DashboardViewerData();
            var container = new ServiceContainer();
            IObjectDataSourceCustomFillService service = DashboardsModule.DataProvider.AttachViewService(container, dashboardData);
            using (Dashboard dashboard = dashboardData.LoadDashboard()) {
                result.Title = dashboard.Title.Text;
                try {
                    foreach (DashboardObjectDataSource dataSource in dashboard.DataSources) {
                        if (!(dataSource.DataSource is System.Type))
                            throw new UserFriendlyException($"Dashboard data source '{dataSource.Name}': unknown type '{dataSource.DataSource}'.");
                        var parameters = new ObjectDataSourceFillParameters {
                            DataFields = dataSource.Fields.ToArray(),
                            FilterExpression = CriteriaOperator.Parse(dataSource.Filter)
                        };
                        var source = new DashboardViewerSource { Name = dataSource.Name, DataSourceType = dataSource.DataSource as System.Type, Fields = parameters.DataFields };
                        var data = (IEnumerable)service.GetData(dataSource, parameters);
                        parameters.DataSourceStorageCreated?.Invoke();
                        foreach (object item in data) source.Rows.Add(source.Fields.Select(f => GetFieldValue(item, f)).ToArray());
                        result.Sources.Add(source);
                    }
                }
                finally {
                    (service as System.IDisposable)?.Dispose();
                }
            }
            return result;
        }

        // A field is a member path ("Country.Name") of a business object or a named value of a data view record.
        public static object GetFieldValue(object item, string field) {
            if (item is XafDataViewRecord record) return record[field];
            foreach (string part in field.Split('.')) {
                if (item == null) return null;
                item = TypeDescriptor.GetProperties(item).Find(part, false)?.GetValue(item);
            }
            return item;
        }
    }
}
