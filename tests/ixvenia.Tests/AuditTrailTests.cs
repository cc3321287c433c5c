/*
 * Runs the audit-trail restore end to end against a TestApp: SeedAndDelete builds a company with
 * certificates, an employee and a project, deletes one certificate and then the company, and
 * Reload reads the company back by name. The first test searches the audit storage and restores
 * through AuditTrailRestoreHelper, first as a preview and then for real. The second test checks
 * that records keep to the object's type and that a restore skips a part that was purged from the
 * store. The third drives the same restore through the popup windows and controllers, and then
 * opens the company's audit trail.
 */
using System;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.Persistent.BaseImpl;
using ixvenia.Module.BusinessObjects.CRM;
using ixvenia.Module.BusinessObjects.PM;
using QuareRix.AuditTrail;
using QuareRix.AuditTrail.Controllers;
using QuareRix.AuditTrail.NonPersistent;
using QuareRix.AuditTrail.Utils;
using Xunit;

namespace ixvenia.Tests;

public class AuditTrailTests
{
    /// <summary>
    /// Operation type that every deletion search in these tests filters on.
    /// </summary>
    const string Deleted = "ObjectDeleted";

    // A company with two certificates (aggregated), an employee (aggregated) and a project (many-to-many); "SCC" is deleted
    // on its own first, then the company.
    static Company SeedAndDelete(TestApp app)
    {
        var os = app.Application.CreateObjectSpace(typeof(Company));
        var company = os.CreateObject<Company>();
        company.Name = "Muster Bau GmbH";
        foreach (var name in new[] { "ISO 9001", "SCC" })
        {
            var certificate = os.CreateObject<CompanyCertificate>();
            certificate.CertificateName = name;
            certificate.ValidUntil = DateTime.Today.AddYears(1);
            company.Certificates.Add(certificate);
        }
        var employee = os.CreateObject<Employee>();
        (employee.UserName, employee.FirstName, employee.LastName) = ("mmuster", "Max", "Muster");
        company.Employees.Add(employee);
        var project = os.CreateObject<Project>();
        project.Name = "Umspannwerk";
        company.Projects.Add(project);
        os.CommitChanges();
        // SCC is deleted in its own commit, ahead of the company, so its deletion is recorded as
        // separate and earlier.
        os.Delete(company.Certificates.Single(c => c.CertificateName == "SCC"));
        os.CommitChanges();
        // The pause keeps the certificate's deletion and the company's deletion from sharing one
        // timestamp.
        Thread.Sleep(20);
        os.Delete(company);
        os.CommitChanges();
        // The returned object is already deleted, so callers check the store through Reload
        // instead.
        return company;
    }

    /// <summary>
    /// A fresh object space shows only committed data. SingleOrDefault gives null while the company
    /// is deleted and throws if two companies carry the name.
    /// </summary>
    static Company Reload(TestApp app) =>
        app.Application.CreateObjectSpace(typeof(Company)).GetObjects<Company>().SingleOrDefault(c => c.Name == "Muster Bau GmbH");

    [Fact]
    public void StorageFindsTheDeletedCompanyAndTheHelperPreviewsAndRestoresItWithItsParts()
    {
        using var app = new TestApp();
        SeedAndDelete(app);
        var module = app.Application.Modules.FindModule<QuareRixAuditTrailModule>()!;
        var os = app.Application.CreateObjectSpace();
        // The real restore below runs on this storage, so committing os is what saves it.
        var storage = module.GetAuditTrailStorage(os);
        Assert.IsType<XPOAuditDataItemPersistentStorage>(storage);

        // With DateTime.MinValue for both dates, the name alone selects the record, and the part
        // name "Muster Bau" matches "Muster Bau GmbH". Single requires exactly one such deletion
        // record.
        var found = storage.SearchAuditTrail(DateTime.MinValue, DateTime.MinValue, "Muster Bau", Deleted).Single();
        Assert.IsType<Company>(found.GetAuditedObject());
        Assert.Contains(storage.SearchAuditTrail(DateTime.Today, DateTime.Today, null, Deleted), r => r.GetAuditedObject() is Company);
        // A range from three days ago to yesterday leaves out today's deletions.
        Assert.Empty(storage.SearchAuditTrail(DateTime.Today.AddDays(-3), DateTime.Today.AddDays(-1), null, Deleted));

        // Preview: what restoring brings back, nothing saved. The certificate deleted before the company stays out.
        using (var preview = new AuditTrailRestoreHelper(module.GetAuditTrailStorage(app.Application.CreateObjectSpace())))
        {
            // The preview's storage sits on its own object space, which is never committed.
            preview.RestoreObject(found);
            // No Project is listed, yet the restored company still reaches its project through
            // Projects below.
            Assert.Equal(new[] { "Company", "CompanyCertificate", "Employee" }, preview.RestoredObjects.Select(o => o.GetType().Name).OrderBy(n => n));
        }
        // Null here proves that the preview saved nothing.
        Assert.Null(Reload(app));

        using (var restore = new AuditTrailRestoreHelper(storage))
        {
            restore.RestoreObject(found);
            restore.MarkAsRestored();
        }
        os.CommitChanges();
        var company = Reload(app);
        Assert.Equal(new[] { "ISO 9001" }, company.Certificates.Select(c => c.CertificateName));
        Assert.Equal("Max Muster", company.Employees.Single().FullName);
        Assert.Equal("Umspannwerk", company.Projects.Single().Name);
        // The ObjectRestored record is tied to the company through AuditedObject.Target.
        var restored = company.Session.Query<AuditDataItemPersistent>().Single(a => a.OperationType == "ObjectRestored" && a.AuditedObject.Target == company);
        Assert.Equal(("Deleted", "Restored"), (restored.OldValue, restored.NewValue));

        // A certificate deleted on its own comes back into its company's collection.
        os = app.Application.CreateObjectSpace();
        using (var restore = new AuditTrailRestoreHelper(module.GetAuditTrailStorage(os)))
        {
            // Today's deletion records include the company, the employee and both certificates, so
            // the match on CertificateName picks SCC alone.
            restore.RestoreObject(module.GetAuditTrailStorage(os).SearchAuditTrail(DateTime.Today, DateTime.Today, null, Deleted)
                .Single(r => (r.GetAuditedObject() as CompanyCertificate)?.CertificateName == "SCC"));
            restore.MarkAsRestored();
        }
        os.CommitChanges();
        // Sorting makes the check independent of collection order.
        Assert.Equal(new[] { "ISO 9001", "SCC" }, Reload(app).Certificates.Select(c => c.CertificateName).OrderBy(n => n));
    }

    [Fact]
    public void RestoreKeepsToTheObjectsTypeAndPassesOverARemovedObjectThatIsGone()
    {
        using var app = new TestApp();
        var module = app.Application.Modules.FindModule<QuareRixAuditTrailModule>()!;
        var os = app.Application.CreateObjectSpace(typeof(Company));
        var company = os.CreateObject<Company>();
        company.Name = "Netz GmbH";
        var project = os.CreateObject<Project>();
        project.Name = "Umspannwerk";
        company.Projects.Add(project);
        os.CommitChanges();
        // The project is removed from the collection, not deleted, which leaves a
        // RemovedFromCollection record with the project as the old object.
        company.Projects.Remove(project);
        var trade = os.CreateObject<TradeArea>();
        (trade.Oid, trade.Name) = (project.Oid, "Tiefbau"); // another type under the same key
        os.CommitChanges();
        var storage = module.GetAuditTrailStorage(app.Application.CreateObjectSpace());
        // The company's record is found, and its audited object has the same key as the company.
        Assert.Equal(company.Oid, ((Company)Assert.Single(storage.GetAuditTrailByOldObject(project, "RemovedFromCollection")).GetAuditedObject()).Oid);
        // The trade area shares the project's key but not its type, so no record matches it.
        Assert.Empty(storage.GetAuditTrailByOldObject(trade, "RemovedFromCollection"));

        // The deleted company's employee is purged from the store before the company is restored.
        SeedAndDelete(app);
        var store = XDocument.Parse(app.Store.ToXml());
        // Drops each stored record holding the value "mmuster", the employee's user name. LoadXml
        // then replaces the store with what is left.
        store.Root.Elements("r").Where(r => r.Elements("v").Any(v => (string)v == "mmuster")).Remove();
        app.Store.LoadXml(store.ToString());
        os = app.Application.CreateObjectSpace();
        storage = module.GetAuditTrailStorage(os);
        using (var restore = new AuditTrailRestoreHelper(storage))
            restore.RestoreObject(storage.SearchAuditTrail(DateTime.MinValue, DateTime.MinValue, "Muster Bau", Deleted).Single());
        os.CommitChanges();
        // The restore brings back the earlier certificate state and passes over the missing
        // employee without failing. Each Reload uses its own object space.
        Assert.Equal(("ISO 9001", 0), (Reload(app).Certificates.Single().CertificateName, Reload(app).Employees.Count));
    }

    [Fact]
    public void RestoreDataActionFindsPreviewsAndRestoresTheCompanyAndItsAuditTrailShowsIt()
    {
        using var app = new TestApp();
        SeedAndDelete(app);
        Assert.True(app.Application.CreateMainWindow().GetController<RestoreDataFromAuditTrailController>().RestoreData.ShowPopupWindow());
        // The newest entry in app.Windows is taken as the popup that just opened.
        var popup = app.Windows.Last();
        var view = (DetailView)popup.View;
        // This list follows the search fields set on the same detail view, as each assertion below
        // reads it again after a change.
        var items = ((ListPropertyEditor)view.FindItem(nameof(RestoreDataParameters.DeletedItems))).ListView;
        ((PropertyEditor)view.FindItem(nameof(RestoreDataParameters.SearchDisplayName))).PropertyValue = "Muster Bau";
        // The name filter alone leaves one item: the company, not yet restored.
        var item = items.CollectionSource.List.Cast<RestoreItemDetails>().Single();
        Assert.Equal(("Muster Bau GmbH", "Firma", false), (item.Name, item.TypeName, item.Restored));
        ((PropertyEditor)view.FindItem(nameof(RestoreDataParameters.SearchDisplayName))).PropertyValue = null;
        ((PropertyEditor)view.FindItem(nameof(RestoreDataParameters.SearchFrom))).PropertyValue = DateTime.Today;
        ((PropertyEditor)view.FindItem(nameof(RestoreDataParameters.SearchTo))).PropertyValue = DateTime.Today;
        // Today's date range yields all four deletions from SeedAndDelete: the employee, the
        // company and both certificates.
        var byDate = items.CollectionSource.List.Cast<RestoreItemDetails>().ToList();
        Assert.Equal(new[] { "Angestellte", "Firma", "Firmenzertifikat", "Firmenzertifikat" }, byDate.Select(i => i.TypeName).OrderBy(n => n));
        // Only the company is selected; its parts are expected to come along with it.
        items.SelectObjects(byDate.Where(i => i.TypeName == "Firma"));

        Assert.True(popup.GetController<PreviewRestoredDataFromAuditTrailController>().PreviewRestoredData.ShowPopupWindow());
        var preview = (RestoredObjectsParameters)app.Windows.Last().View.CurrentObject;
        // The preview shows one certificate, because SCC was deleted before the company.
        Assert.Equal(new[] { "Angestellte", "Firma", "Firmenzertifikat" }, preview.ObjectsToRestore.Select(o => o.Type).OrderBy(n => n));
        app.Windows.Last().GetController<DialogController>().Cancel();
        Assert.DoesNotContain(((RestoreDataParameters)view.CurrentObject).DeletedItems, i => i.Restored); // the preview changed nothing

        // Accepting the restore dialog restores the selected company and saves it.
        Assert.True(popup.GetController<DialogController>().Accept());
        var list = app.Application.CreateListView(app.Application.CreateObjectSpace(typeof(Company)), typeof(Company), true);
        var company = list.CollectionSource.List.Cast<Company>().Single(c => c.Name == "Muster Bau GmbH");
        Assert.Equal("ISO 9001", company.Certificates.Single().CertificateName);

        // The audit-trail action works on a selection, so the list is placed in a view window and
        // the company is selected.
        var window = app.Application.CreateWindow(TemplateContext.View, null, true);
        window.SetView(list);
        list.SelectObjects(new[] { company });
        Assert.True(window.GetController<ViewAuditTrailController>().ViewAuditTrail.ShowPopupWindow());
        var details = (AuditTrailDetails)app.Windows.Last().View.CurrentObject;
        Assert.Equal("Muster Bau GmbH", details.Name);
        // Filtering to these two operation types leaves the deletion first and the restore second.
        Assert.Equal(new[] { "ObjectDeleted", "ObjectRestored" }, details.AuditTrail.Select(r => r.OperationType).Where(o => o is "ObjectDeleted" or "ObjectRestored"));
    }
}
