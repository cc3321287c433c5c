/*
 * Seed script that makes sure a country, an administrative role, the owning company and four
 * administrator employees exist. Run looks each item up first and creates only what is missing, so
 * repeated runs add no duplicates. It stores the UserManager and the role in fields before calling
 * the four Add methods, which read them; each creates one active Employee through UserManager with
 * the shared initial password and a forced change at first logon, then commits. Any exception is
 * caught and its message returned in place of 'Success'.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Security;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.BaseImpl.PermissionPolicy;
using DevExpress.Xpo;
using QuareRix.UpdateScripts.Enums;
using QuareRix.UpdateScripts.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using ixvenia.Module.BusinessObjects.CRM;
using ixvenia.Module.BusinessObjects.System;

namespace ixvenia.Module.DatabaseUpdate.CRM;

public class Seed9999_InitialEmployees_Seed_20260427 : IUpdateScript
{
    /// <summary>
    /// Set by Run before any Add method is called; the Add methods use them with the null-forgiving
    /// operator, so calling one without Run first ends in a NullReferenceException.
    /// </summary>
    private PermissionPolicyRole? adminRole;
    private UserManager? userManager;

    /// <summary>
    /// Initial password passed to every CreateUser call; ChangePasswordOnFirstLogon makes each
    /// account replace it at first logon.
    /// </summary>
    private readonly string defaultpwd = "<DEFAULT_PASSWORD>";
    
    
    public string UpdateID => "f4b3d8c2-7a1b-4e6c-9d3f-5c8e2a1b9d9a";
    public string Description => "Seed data for Employees";
    public DateTime CreatedDate => new(2026, 04, 27);
    public IUpdateScriptType ScriptType => UpdateScriptType.SeedData;

    /// <summary>
    /// Returns a status string rather than throwing. Earlier CommitChanges calls are already saved,
    /// so a failure midway leaves, e.g., the country and company in place while later users are
    /// missing.
    /// </summary>
    public string Run(IObjectSpace space, Version databaseVersion)
    {
        try
        {
            #region Country
            // Both sides are lowercased and trimmed, so a stored ' deutschland' matches; a new
            // country is committed at once so the company below references a saved record.
            Country? country = space.GetObjects<Country>().FirstOrDefault(c => c.Name.ToLower().Trim() == "Deutschland".ToLower().Trim());
            if (country is null)
            {
                country = space.CreateObject<Country>();
                country.Name = "Deutschland";
                space.CommitChanges();
            }
            #endregion
            #region helper objects
            userManager = space.ServiceProvider.GetRequiredService<UserManager>();
            // A newly created role is not committed here; it is saved by the next CommitChanges on
            // this object space, normally when the first missing user is created.
            adminRole = space.FirstOrDefault<PermissionPolicyRole>(r => r.Name == "Administrators");
            if (adminRole is null)
            {
                adminRole = space.CreateObject<PermissionPolicyRole>();
                adminRole.Name = "Administrators";
                adminRole.IsAdministrative = true;
            }
            #endregion
            #region Company
            Company? company = space.GetObjects<Company>().FirstOrDefault(c => c.Name.ToLower().Trim() == "VALNONO cyledor GmbH".ToLower().Trim());
            // Only a newly created company is written into the settings singleton; with an
            // existing company the settings' Company stays as it is.
            if (company is null)
            {
                company = space.CreateObject<Company>();
                company.Name = "VALNONO cyledor GmbH";
                company.Address = "Musterstraße 1";
                company.PostalCode = "12345";
                company.City = "Musterstadt";
                company.Country = country;
                company.Email = "info@contractor-portal.example";
                space.CommitChanges();
                IXVENIA_Settings setting = IXVENIA_Settings.GetInstance(space);
                setting.Company = company;
                space.CommitChanges();
            }
            #endregion
            #region Employees
            // Each call checks and commits on its own, so users created before a failing call stay
            // saved.
            AddBrandt(space, company);
            AddLorenz(space, company);
            AddSeidel(space, company);
            AddBerger(space, company);
            #endregion
            return "Success";
        }
        catch (Exception ex)
        {
            return ex.Message;
        }
    }
    private void AddBerger(IObjectSpace space, Company company) 
    { 
        // The lookup uses the same lowercased, trimmed name later passed to CreateUser, so an
        // existing account under that name makes the method do nothing.
        if (userManager!.FindUserByName<Employee>(space, "berger".ToLower().Trim()) == null)
    {
            userManager!.CreateUser<Employee>(space, "berger".ToLower().Trim(), defaultpwd, (user) =>
            {
                user.Company = company;
                user.UserName = "berger";
                user.FirstName = "Tom";
                user.LastName = "Berger";
                user.Email = "tom.berger@contractor-portal.example";
                user.City = "Musterstadt";
                user.IsActive = true;
                user.ChangePasswordOnFirstLogon = true;
                // Rollen zuweisen
                user.Roles.Add(adminRole!);
            });
            space.CommitChanges();
        }
    }

    private void AddSeidel(IObjectSpace space, Company company) 
    { 
        if (userManager!.FindUserByName<Employee>(space, "seidel".ToLower().Trim()) == null)
    {
            userManager!.CreateUser<Employee>(space, "seidel".ToLower().Trim(), defaultpwd, (user) =>
            {
                user.Company = company;
                user.UserName = "seidel";
                user.FirstName = "Frank";
                user.LastName = "Seidel";
                user.Email = "frank.seidel@contractor-portal.example";
                user.City = "Musterstadt";
                user.IsActive = true;
                user.ChangePasswordOnFirstLogon = true;
                // Rollen zuweisen
                user.Roles.Add(adminRole!);
            });
            space.CommitChanges();
        }
    }

    private void AddLorenz(IObjectSpace space, Company company) 
    { 
        if (userManager!.FindUserByName<Employee>(space, "lorenz".ToLower().Trim()) == null)
    {
            userManager!.CreateUser<Employee>(space, "lorenz".ToLower().Trim(), defaultpwd, (user) =>
            {
                user.Company = company;
                user.UserName = "lorenz";
                user.FirstName = "Paul";
                user.LastName = "Lorenz";
                user.Email = "paul.lorenz@contractor-portal.example";
                user.City = "Musterstadt";
                user.IsActive = true;
                user.ChangePasswordOnFirstLogon = true;
                // Rollen zuweisen
                user.Roles.Add(adminRole!);
            });
            space.CommitChanges();
        }
    }

    private void AddBrandt(IObjectSpace space, Company company) 
    { 
        // Same pattern as the other three methods; here the user name checked and created is a
        // first name, not the surname in the method name.
        if (userManager!.FindUserByName<Employee>(space, "jonas".ToLower().Trim()) == null)
    {
            userManager!.CreateUser<Employee>(space, "jonas".ToLower().Trim(), defaultpwd, (user) =>
            {
                user.Company = company;
                user.UserName = "jonas";
                user.FirstName = "Jonas";
                user.LastName = "Brandt";
                user.Email = "jonas.brandt@partner-branch.example";
                user.City = "Zagreb";
                user.IsActive = true;
                user.ChangePasswordOnFirstLogon = true;
                // Rollen zuweisen
                user.Roles.Add(adminRole!);
            });
            space.CommitChanges();
        }
    }
}
