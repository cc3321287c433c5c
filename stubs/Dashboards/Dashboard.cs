// Stand-in for DevExpress.DashboardCommon.Dashboard and its object data sources (plain replacement, see README).
// Content dialect: <Dashboard><Title Text="…"/><DataSources><ObjectDataSource Name="…" DataSource="<type full name>"
// [Filter="<criteria>"]><Field Name="…"/>…</ObjectDataSource></DataSources></Dashboard>
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using DevExpress.Data.Filtering;

namespace DevExpress.DashboardCommon {
    public class DashboardTitle {
        public string Text { get; set; }
    }

    public class Dashboard : IDisposable {
        public DashboardTitle Title { get; } = new DashboardTitle { Text = "Dashboard" };
        public List<DashboardObjectDataSource> DataSources { get; } = new List<DashboardObjectDataSource>();

        public void LoadFromXDocument(XDocument document) {
            XElement root = document.Root;
            Title.Text = (string)root?.Element("Title")?.Attribute("Text") ?? Title.Text;
            DataSources.Clear();
            foreach (XElement element in root?.Element("DataSources")?.Elements("ObjectDataSource") ?? Enumerable.Empty<XElement>()) {
                var dataSource = new DashboardObjectDataSource {
                    Name = (string)element.Attribute("Name"),
                    DataSource = ResolveType((string)element.Attribute("DataSource")),
                    Filter = (string)element.Attribute("Filter")
                };
                dataSource.Fields.AddRange(element.Elements("Field").Select(f => (string)f.Attribute("Name")));
                DataSources.Add(dataSource);
            }
        }

        public XDocument SaveToXDocument() {
            return new XDocument(new XElement("Dashboard",
                new XElement("Title", new XAttribute("Text", Title.Text ?? "")),
                new XElement("DataSources", DataSources.Select(d => new XElement("ObjectDataSource",
                    new XAttribute("Name", d.Name ?? ""),
                    new XAttribute("DataSource", (d.DataSource as Type)?.FullName ?? d.DataSource?.ToString() ?? ""),
                    string.IsNullOrEmpty(d.Filter) ? null : new XAttribute("Filter", d.Filter),
                    d.Fields.Select(f => new XElement("Field", new XAttribute("Name", f))))))));
        }

        static object ResolveType(string fullName) {
            if (string.IsNullOrEmpty(fullName)) return null;
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null)
                ?? (object)fullName;
        }

        public void Dispose() {
            foreach (DashboardObjectDataSource dataSource in DataSources) dataSource.Dispose();
        }
    }

    public class DashboardObjectDataSource : DataAccess.ObjectBinding.ObjectDataSource {
        public List<string> Fields { get; } = new List<string>();
        public string Filter { get; set; }
    }

    public interface IObjectDataSourceCustomFillService {
        object GetData(DashboardObjectDataSource dataSource, ObjectDataSourceFillParameters fillParameters);
    }

    public class ObjectDataSourceFillParameters {
        public string[] DataFields { get; set; } = new string[0];
        public CriteriaOperator FilterExpression { get; set; }
        public Action DataSourceStorageCreated { get; set; }
    }
}
