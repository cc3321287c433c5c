/*
 * Extension methods that move a dashboard definition between the string Content of an
 * IDashboardData and either a Dashboard object or its XDocument form. When Content is null or
 * empty, loading falls back to a new blank Dashboard or to the XML of one. Saving writes the XML
 * back as a string and copies the title only when SynchronizeTitle is set.
 */
using System;
using System.Xml.Linq;
using DevExpress.DashboardCommon;
using DevExpress.Persistent.Base;
using DevExpress.Utils;
namespace DevExpress.ExpressApp.Dashboards {
    public static class DashboardDataExtensions {
        /// <summary>
        /// Loads the XML into a temporary Dashboard, disposed on return, only to read its title
        /// text.
        /// </summary>
        static string GetTitle(XDocument dashboardXml) {
            using(Dashboard dashboard = new Dashboard()) {
                dashboard.LoadFromXDocument(dashboardXml);
                return dashboard.Title.Text;
            }
        }
        /// <summary>
        /// Returns null for null or empty content so each caller chooses its own fallback.
        /// </summary>
        static XDocument ParseContent(string content) {
            if (!string.IsNullOrEmpty(content)) {
                return SafeXml.CreateXDocument(content, null);
            }
            return null;
        }
        static XDocument CreateEmptyDocument() {
            using(Dashboard dashboard = new Dashboard()) {
                return dashboard.SaveToXDocument();
            }
        }
        public static Dashboard LoadDashboard(this IDashboardData dashboardData) {
            Dashboard dashboard = new Dashboard();
            XDocument dashboardXDocument = ParseContent(dashboardData.Content);
            if (dashboardXDocument != null) {
                dashboard.LoadFromXDocument(dashboardXDocument);
            }
            return dashboard;
        }
        /// <summary>
        /// Unlike LoadDashboard, empty content here yields the XML saved from a new, blank
        /// Dashboard instead of a null document.
        /// </summary>
        public static XDocument LoadDocument(this IDashboardData dashboardData) {
            XDocument document = ParseContent(dashboardData.Content);
            if (document == null) {
                document = CreateEmptyDocument();
            }
            return document;
        }
        public static void SaveDashboard(this IDashboardData dashboardData, Dashboard dashboard) {
            dashboardData.SaveDocument(dashboard.SaveToXDocument(), dashboard.Title.Text);
        }
        public static void SaveDocument(this IDashboardData dashboardData, XDocument dashboardXml) {
            // With SynchronizeTitle off, the stored Title is passed through, and the overload
            // below then does not assign it anyway.
            string title = dashboardData.SynchronizeTitle ? GetTitle(dashboardXml) : dashboardData.Title;
            dashboardData.SaveDocument(dashboardXml, title);
        }
        public static void SaveDocument(this IDashboardData dashboardData, XDocument dashboardXml, string title) {
            dashboardData.Content = dashboardXml.ToString();
            if (dashboardData.SynchronizeTitle) {
                dashboardData.Title = title;
            }
        }
    }
}
