/*
 * Tests dashboards: how DashboardData's stored title follows the title inside its XML content,
 * loading a dashboard into a viewer whose rows come from the CRM companies, the fill services that
 * return filtered rows including enum captions through GetEnumCaption, and which types are offered
 * as data sources. WithCompanies seeds two companies, each with one onboarding in a different
 * status.
 */
using System.Collections;
using System.Linq;
using DevExpress.DashboardCommon;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Dashboards;
using DevExpress.Persistent.BaseImpl;
using ixvenia.Module.BusinessObjects.CRM;
using ixvenia.Module.Code.Common;
using ixvenia.Module.Code.CRM;
using QuareRix.AuditTrail.NonPersistent;
using Xunit;

namespace ixvenia.Tests;

public class DashboardTests
{
    /// <summary>
    /// One object data source over Company with the fields Name and City.
    /// </summary>
    const string Content = "<Dashboard><Title Text=\"Firmen\"/><DataSources><ObjectDataSource Name=\"Liste\" DataSource=\"ixvenia.Module.BusinessObjects.CRM.Company\">"
        + "<Field Name=\"Name\"/><Field Name=\"City\"/></ObjectDataSource></DataSources></Dashboard>";

    static TestApp WithCompanies()
    {
        var t = new TestApp(false);
        using var os = t.Application.CreateObjectSpace(typeof(Company));
        // The Closed status has the caption "Gesperrt", which the filter in the fill-service test
        // matches, so only the first company's onboarding qualifies.
        foreach (var (name, city, status) in new[] { ("Alpha Bau", "Berlin", CurrenStatus.Closed), ("Beta Elektro", "Hamburg", CurrenStatus.Active) })
        {
            var company = os.CreateObject<Company>();
            company.Name = name;
            company.City = city;
            var onboarding = os.CreateObject<CompanyOnboarding>();
            onboarding.Company = company;
            onboarding.ActivePasiveStatus = status;
        }
        os.CommitChanges();
        return t;
    }

    [Fact]
    public void SavedDashboardKeepsItsTitleInStepAndOpensWithTheCompaniesRows()
    {
        using var t = WithCompanies();
        using var os = t.Application.CreateObjectSpace(typeof(DashboardData));
        var data = os.CreateObject<DashboardData>();
        data.Title = "Neu";
        data.Content = Content;
        os.CommitChanges();
        // After the commit, the title typed in is replaced by the title inside Content.
        Assert.Equal("Firmen", data.Title);

        var viewer = DashboardViewer.Load(data, t.Application);
        Assert.Equal("Firmen", viewer.Title);
        var source = Assert.Single(viewer.Sources);
        Assert.Equal(new[] { "Name", "City" }, source.Fields);
        Assert.Equal(new[] { "Alpha Bau|Berlin", "Beta Elektro|Hamburg" }, source.Rows.Select(r => string.Join("|", r)).OrderBy(r => r));

        // Loads the dashboard from Content, changes its title and saves it back. With
        // SynchronizeTitle on, data.Title follows; with it off, only Content changes.
        void Retitle(string title)
        {
            using var dashboard = data.LoadDashboard();
            dashboard.Title.Text = title;
            data.SaveDashboard(dashboard);
        }
        Retitle("Partner");
        Assert.Equal("Partner", data.Title);
        data.SynchronizeTitle = false;
        Retitle("Anders");
        Assert.Equal("Partner", data.Title);
        Assert.Contains("Anders", data.Content);
        // With Content null, loading gives an empty dashboard with no data sources and the default
        // title "Dashboard".
        data.Content = null;
        using (var empty = data.LoadDashboard()) Assert.Empty(empty.DataSources);
        Assert.Equal("Dashboard", data.LoadDocument().Root.Element("Title").Attribute("Text").Value);
    }

    [Fact]
    public void FillServicesReturnTheFilteredRowsAndFieldsAndEvaluateEnumCaptions()
    {
        using var t = WithCompanies();
        var onboardings = new DashboardObjectDataSource { Name = "Onboarding", DataSource = typeof(CompanyOnboarding) };
        var parameters = new ObjectDataSourceFillParameters
        {
            DataFields = new[] { "Company.Name", "GetEnumCaption(ActivePasiveStatus)" },
            FilterExpression = CriteriaOperator.Parse("GetEnumCaption(ActivePasiveStatus) = 'Gesperrt'")
        };
        using (var view = new DashboardViewDataSourceFillService())
        {
            // Exactly one onboarding passes the caption filter, and each field is read by its
            // expression text. GetData also sets DataSourceStorageCreated.
            var record = Assert.Single(Assert.IsType<XafDataView>(view.GetData(onboardings, parameters)));
            Assert.Equal("Alpha Bau", record["Company.Name"]);
            Assert.Equal("Gesperrt", record["GetEnumCaption(ActivePasiveStatus)"]);
            Assert.NotNull(parameters.DataSourceStorageCreated);
        }
        using (var os = t.Application.CreateObjectSpace(typeof(CompanyTradeArea)))
        {
            // A trade area without an onboarding makes the caption expression go through a null
            // reference. The test expects null in that row, not an exception.
            os.CreateObject<CompanyTradeArea>(); // without an onboarding: its status is null
            os.CommitChanges();
        }
        const string status = "GetEnumCaption(CompanyOnboarding.ActivePasiveStatus)";
        var trades = new DashboardObjectDataSource { Name = "Gewerke", DataSource = typeof(CompanyTradeArea) };
        using (var view = new DashboardViewDataSourceFillService())
            Assert.Null(Assert.Single(Assert.IsType<XafDataView>(view.GetData(trades, new ObjectDataSourceFillParameters { DataFields = new[] { status } })))[status]);

        var companies = new DashboardObjectDataSource { Name = "Firmen", DataSource = typeof(Company) };
        // With these arguments the collection service returns one of the two companies. The
        // default service applies the City filter and yields Company objects.
        using (var top = new DashboardCollectionDataSourceFillService(1, false))
            Assert.Single((IEnumerable)top.GetData(companies, new ObjectDataSourceFillParameters()));
        using var all = new DashboardCollectionDataSourceFillService();
        var hamburg = ((IEnumerable)all.GetData(companies, new ObjectDataSourceFillParameters { FilterExpression = CriteriaOperator.Parse("City = 'Hamburg'") })).Cast<Company>();
        Assert.Equal("Beta Elektro", Assert.Single(hamburg).Name);
    }

    [Fact]
    public void OnlyConcretePersistentTypesAreOfferedWithTheirCaptions()
    {
        using var t = new TestApp(false);
        // Captions come from the application model, which gives Company as "Firma". The base class
        // and a type from the non-persistent namespace are not offered.
        var types = DashboardsVisibleTypesProvider.GetTypesCaptions(t.Application);
        Assert.Equal("Firma", types[typeof(Company)]);
        Assert.Contains(typeof(DashboardData), types.Keys);
        Assert.DoesNotContain(typeof(ixveniaBaseObject), types.Keys);
        Assert.DoesNotContain(typeof(RestoreDataParameters), types.Keys);
    }
}
