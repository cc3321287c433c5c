/*
 * Each test edits business objects in one object space, commits, and then reads them back through
 * a fresh space via Reopen. The assertions therefore check what was stored and recomputed on load,
 * not in-memory values. The cases cover computed names and addresses, both ends of associations,
 * onboarding date arithmetic, certificate validity, the settings singletons with audit fields and
 * an encrypted member, defaults on creation, and required-member validation.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.BaseImpl.PermissionPolicy;
using DevExpress.Persistent.Validation;
using ixvenia.Module.BusinessObjects;
using ixvenia.Module.BusinessObjects.Communication;
using ixvenia.Module.BusinessObjects.CRM;
using ixvenia.Module.BusinessObjects.PM;
using ixvenia.Module.BusinessObjects.System;
using ixvenia.Module.Code.Communication;
using ixvenia.Module.Code.CRM;
using ixvenia.Module.Code.ValueManagers;
using Xunit;

namespace ixvenia.Tests;

// The business objects' rules, edited and saved in object spaces as the client's detail window does, then reopened.
public class BusinessObjectTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for every test, so each test runs against its own TestApp, which
    /// Dispose releases.
    /// </summary>
    readonly TestApp app = new TestApp();
    static readonly DateTime Today = DateTime.Today;
    /// <summary>
    /// A fixed year keeps the month arithmetic in the onboarding asserts independent of the current
    /// date.
    /// </summary>
    static DateTime D(int month, int day = 1) => new DateTime(2026, month, day);
    public void Dispose() => app.Dispose();

    IObjectSpace Space() => app.Application.CreateObjectSpace(typeof(Company));
    /// <summary>
    /// Without os a new space is used, giving a true reload. Passing os2 keeps the object in the
    /// space where a test goes on deleting or editing.
    /// </summary>
    T Reopen<T>(T obj, IObjectSpace os = null) where T : BaseObject => (os ?? Space()).GetObjectByKey<T>(obj.Oid);

    static Company NewCompany(IObjectSpace os, string name)
    {
        var company = os.CreateObject<Company>();
        company.Name = name;
        return company;
    }

    static Employee NewEmployee(IObjectSpace os, Company company, string lastName)
    {
        var employee = os.CreateObject<Employee>();
        // Links through the company's collection end, whereas the Company test sets
        // employee.Company instead.
        company.Employees.Add(employee);
        (employee.FirstName, employee.LastName) = ("Eva", lastName);
        return employee;
    }

    [Fact]
    public void Employee_NamesUserNameActiveDefaultRoleAndAggregatedCertificates()
    {
        var os = Space();
        var company = NewCompany(os, "Firma");
        var withoutRole = NewEmployee(os, company, "Ohne");
        // The default role is set after the first employee is created and before the second. Both
        // are committed together, yet only the second gets the role, so the role is assigned at
        // creation rather than on save.
        IXVENIA_Settings.GetInstance(os).DefaultRole = os.FirstOrDefault<PermissionPolicyRole>(r => r.Name == "Default");
        var employee = NewEmployee(os, company, "Muster");
        Assert.Equal("Eva Muster", employee.FullName);
        (employee.MiddleName, employee.Email) = ("Maria", "  Eva.Muster@Example.COM ");
        var certificate = os.CreateObject<EmployeeCertificate>();
        employee.Certificates.Add(certificate);
        (certificate.CertificateName, certificate.ValidUntil) = ("SCC", Today);
        os.CommitChanges();

        var os2 = Space();
        var saved = Reopen(employee, os2);
        Assert.Equal(("Eva Maria Muster", "eva.muster@example.com", true), (saved.FullName, saved.UserName, saved.IsActive));
        Assert.Equal("Default", Assert.Single(saved.Roles).Name);
        Assert.Empty(Reopen(withoutRole).Roles);
        Assert.Same(saved, Assert.Single(saved.Certificates).Employee);
        // Deleting the employee also removes its certificate, as the empty query on the next space
        // shows.
        os2.Delete(saved);
        os2.CommitChanges();
        Assert.Empty(Space().GetObjects<EmployeeCertificate>());
    }

    [Fact]
    public void Company_FullAddressAndAssociationsFromBothEnds()
    {
        var os = Space();
        var company = NewCompany(os, "Bau GmbH");
        (company.Address, company.PostalCode, company.City) = ("Hauptstraße 5", "10115", "Berlin");
        var employee = os.CreateObject<Employee>();
        (employee.FirstName, employee.LastName, employee.Company) = ("Max", "Bau", company);
        var certificate = os.CreateObject<CompanyCertificate>();
        company.Certificates.Add(certificate);
        (certificate.CertificateName, certificate.ValidUntil) = ("ISO 9001", Today);
        var project = os.CreateObject<Project>();
        project.Name = "Netzausbau";
        project.Companies.Add(company);
        var onboarding = os.CreateObject<CompanyOnboarding>();
        onboarding.Company = NewCompany(os, "Sub GmbH");
        onboarding.BusinessUnits.Add(company);
        os.CommitChanges();

        var saved = Reopen(company);
        // FullAddress joins street, postal code and city with ", ".
        Assert.Equal("Hauptstraße 5, 10115, Berlin", saved.FullAddress);
        Assert.Same(saved, Assert.Single(saved.Employees).Company);
        Assert.Same(saved, Assert.Single(saved.Certificates).Company);
        // The many-to-many link is added from the project side and is visible from the company
        // side.
        Assert.Contains(saved, Assert.Single(saved.Projects).Companies);
        Assert.Contains(saved, Assert.Single(saved.OnboardingsAsBusinessUnit).BusinessUnits);
    }

    [Fact]
    public void CompanyOnboarding_CompanyContactsNextOnboardingSiteChecksInternalEmployeesAndBusinessUnits()
    {
        var os = Space();
        // With six months configured, a LastOnboarding of D(1, 31) yields a NextOnboarding of D(7,
        // 31).
        CRM_Settings.GetInstance(os).NextOnboardingMonths = 6;
        var own = NewCompany(os, "Eigene GmbH");
        var colleague = NewEmployee(os, own, "Kollegin");
        // Employees of the company set here are the internal employees listed on onboardings and
        // on CRM_Settings.
        IXVENIA_Settings.GetInstance(os).Company = own;
        var company = NewCompany(os, "Sub GmbH");
        company.PrimaryContact = NewEmployee(os, company, "Haupt");
        company.ElectricalContact = NewEmployee(os, company, "Elektro");
        company.HseqContact = NewEmployee(os, company, "Hseq");
        company.CommercialContact = NewEmployee(os, company, "Kauf");
        var onboarding = os.CreateObject<CompanyOnboarding>();
        // Assigning the company copies its four contacts onto the onboarding, as the next assert
        // compares.
        onboarding.Company = company;
        Assert.Equal("Onboarding Sub GmbH", onboarding.DisplayName);
        Assert.Equal(new[] { company.PrimaryContact, company.ElectricalContact, company.HseqContact, company.CommercialContact },
            new[] { onboarding.PrimaryContact, onboarding.ElectricalContact, onboarding.HseqContact, onboarding.CommercialContact });
        onboarding.LastOnboarding = D(1, 31);
        Assert.Equal(D(7, 31), onboarding.NextOnboarding);
        // ConstructionSiteLastCheck follows the latest DateOfCheck and is recomputed on every
        // change. Checks dated month 2 and month 3 give 3; moving the first to month 4 gives 4;
        // moving it back to month 1 leaves 3 as the latest.
        var checks = new[] { 2, 3 }.Select(month =>
        {
            var check = os.CreateObject<CompanyOnboardingConstructionSiteLastCheck>();
            onboarding.ConstructionSiteLastChecks.Add(check);
            check.DateOfCheck = D(month);
            return check;
        }).ToArray();
        checks[0].DateOfCheck = D(4);
        Assert.Equal(D(4), onboarding.ConstructionSiteLastCheck);
        checks[0].DateOfCheck = D(1);
        Assert.Equal(D(3), onboarding.ConstructionSiteLastCheck);
        onboarding.BusinessUnits.Add(NewCompany(os, "Netz AG"));
        onboarding.BusinessUnits.Add(NewCompany(os, "Bau AG"));
        os.CommitChanges();

        var os2 = Space();
        var saved = Reopen(onboarding, os2);
        Assert.Equal(("Onboarding Sub GmbH", D(7, 31), "Netz AG, Bau AG", OnboardingGeneralStatus.Ongoing), (saved.DisplayName, saved.NextOnboarding, saved.BusinessUnitsList, saved.OverallStatus));
        // Deletes the month-3 check, so only the check moved to month 1 remains, and after the
        // commit the latest check is D(1).
        os2.Delete(Reopen(checks[1], os2));
        Assert.Equal(colleague.Oid, Assert.Single(saved.InternalEmployees).Oid);
        Assert.Equal(colleague.Oid, Assert.Single(CRM_Settings.GetInstance(os2).InternalEmployees).Oid);
        // Clearing the own company empties both internal-employee lists, even on the already
        // loaded onboarding.
        IXVENIA_Settings.GetInstance(os2).Company = null;
        os2.CommitChanges();
        Assert.Equal(D(1), Reopen(onboarding).ConstructionSiteLastCheck);
        Assert.Empty(saved.InternalEmployees);
        Assert.Empty(CRM_Settings.GetInstance(os2).InternalEmployees);
    }

    [Fact]
    public void Certificates_IsValidFollowsValidUntilAndIsSetAgainOnSave()
    {
        var os = Space();
        var company = NewCompany(os, "Zert GmbH");
        var cc = os.CreateObject<CompanyCertificate>();
        company.Certificates.Add(cc);
        var ec = os.CreateObject<EmployeeCertificate>();
        NewEmployee(os, company, "Zert").Certificates.Add(ec);
        // ValidUntil set to today counts as valid, and yesterday counts as invalid.
        cc.CertificateName = ec.CertificateName = "SCC";
        cc.ValidUntil = ec.ValidUntil = Today;
        Assert.True(cc.IsValid && ec.IsValid);
        cc.ValidUntil = ec.ValidUntil = Today.AddDays(-1);
        Assert.False(cc.IsValid || ec.IsValid);
        // IsValid is forced to true here, but saving computes it again from ValidUntil, so the
        // reloaded copies are invalid.
        cc.IsValid = ec.IsValid = true;
        os.CommitChanges();
        Assert.False(Reopen(cc).IsValid || Reopen(ec).IsValid);
    }

    [Fact]
    public void Settings_SingletonsFromTheNavigationAuditFieldsMailServiceAndEncryptedMembers()
    {
        // Logs on as a freshly created user so that ChangedBy, CreatedBy and DeletedBy can be
        // checked against that name.
        app.WithoutPostLoginSeed();
        var os = Space();
        new UserManager().CreateUser<ApplicationUser>(os, "pruefer", "Pruefer#Passwort1");
        os.CommitChanges();
        app.LogOn("pruefer", "Pruefer#Passwort1");
        var before = DateTime.Now;
        var window = app.Application.CreateMainWindow();
        foreach (var (group, type, member, value) in new[] { ("CRM", typeof(CRM_Settings), "NextOnboardingMonths", (object)3),
            ("System", typeof(IXVENIA_Settings), "ActivateMailFunction", true), ("System", typeof(IXVENIA_Settings), "AppOnlyClientSecret", "Geheimnis") })
        {
            // Opens each settings type through its navigation item "<type>_ListView". The item
            // shows a DetailView of the single instance, sets one member through its property
            // editor and commits.
            window.GetController<ShowNavigationItemController>().ShowNavigationItem(app.Application.Model.NavigationItems.Items[group].Items[type.Name + "_ListView"]);
            var view = Assert.IsType<DetailView>(window.View);
            ((PropertyEditor)view.FindItem(member)).PropertyValue = value;
            view.ObjectSpace.CommitChanges();
            // Single proves that opening the view made no second instance. The saved Oid, the
            // audit stamps and the value are then checked.
            dynamic saved = Space().GetObjects(type).Cast<object>().Single();
            Assert.Equal(((dynamic)view.CurrentObject).Oid, saved.Oid);
            Assert.True(saved.ChangedOn >= before && saved.ChangedBy.UserName == "pruefer");
            Assert.Equal(value, type.GetProperty(member).GetValue(saved));
        }
        // Turning on ActivateMailFunction also switches the global mail flag.
        Assert.True(GlobalValues.ActivatedMailService);
        // Reads the member's raw text from the store's XML: it is not empty and does not contain
        // the plain secret.
        var stored = Regex.Match(app.Store.ToXml(), "n=\"AppOnlyClientSecret\"[^>]*>([^<]+)<").Groups[1].Value;
        Assert.True(stored.Length > 0 && !stored.Contains("Geheimnis"));
        using (var aes = Aes.Create()) // encrypted with the key from the settings
        {
            byte[] data = Convert.FromBase64String(stored);
            (aes.Key, aes.IV) = (SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(ConfigurationManager.AppSettings["encryptedValues_Key"])), data.Take(16).ToArray());
            Assert.Equal("Geheimnis", Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(data, 16, data.Length - 16)));
        }
        var os2 = Space();
        var crm = CRM_Settings.GetInstance(os2);
        Assert.Equal("pruefer", crm.CreatedBy.UserName);
        // Deletion is soft: the record can still be loaded by key from the session, with
        // IsDeleted, DeletedOn and DeletedBy set.
        os2.Delete(crm);
        os2.CommitChanges();
        var deleted = (CRM_Settings)((XPObjectSpace)Space()).Session.GetObjectByKey(typeof(CRM_Settings), crm.Oid, true);
        Assert.True(deleted.IsDeleted && deleted.DeletedOn >= before && deleted.DeletedBy.UserName == "pruefer");
    }

    [Fact]
    public void NewObjects_GetTheirDefaultsOnlyWhenCreated()
    {
        var scratch = Space();
        // All five types get today's date when created. Comparing date?.Date ignores the time
        // part, and a null date fails the check.
        Assert.All(new[] { scratch.CreateObject<CompanyOnboardingDocument>().Date, scratch.CreateObject<CompanyOnboardingGeneralInfo>().Date,
            scratch.CreateObject<CompanySpecialQualificatiton>().Date, scratch.CreateObject<SpecialQualification>().Date,
            scratch.CreateObject<TradeArea>().Date }, date => Assert.Equal(Today, date?.Date));
        var os = Space();
        var department = os.CreateObject<Department>();
        var mail = os.CreateObject<EmailQueueItem>();
        Assert.True(department.IsActive && mail.Status == EmailQueueStatus.Pending && mail.IsHtml && mail.RetryCount == 0);
        (department.IsActive, mail.IsHtml) = (false, false);
        os.CommitChanges();
        Assert.False(Reopen(department).IsActive || Reopen(mail).IsHtml);
    }

    [Fact]
    public void RequiredMembers_RefuseTheSaveNamingTheMemberAndLeaveTheObjectUnsaved()
    {
        var os = Space();
        var company = os.CreateObject<Company>();
        company.City = "Leipzig";
        // A missing Name refuses the commit with a message naming the member, and the company is
        // not stored.
        Assert.Contains("\"Name\" muss ausgefüllt sein.", Assert.Throws<ValidationException>(() => os.CommitChanges()).Message);
        Assert.DoesNotContain(Space().GetObjects<Company>(), c => c.City == "Leipzig");
        company.Name = "Leipzig GmbH";
        var employee = NewEmployee(os, company, null);
        // Once Name is filled, only the employee's missing last name fails, shown under its
        // caption "Nachname".
        Assert.Equal("\"Nachname\" muss ausgefüllt sein.", Assert.Throws<ValidationException>(() => os.CommitChanges()).Message);
        employee.LastName = "Lang";
        os.CommitChanges();
        Assert.Equal("Leipzig GmbH", Reopen(company).Name);
    }
}
