/*
 * A post-update script that ensures a country named Deutschland and the own company record exist,
 * and that the settings singleton refers to that company. If the company already exists, it only
 * fills an empty settings link. Otherwise it creates the company with fixed address data, commits
 * it, and then assigns it in a second commit. Every outcome, including a caught exception, is
 * returned as a text result.
 */
using DevExpress.Persistent.BaseImpl;
using QuareRix.UpdateScripts.Interfaces;
using ixvenia.Module.BusinessObjects.CRM;
using ixvenia.Module.BusinessObjects.System;

namespace ixvenia.Module.DatabaseUpdate.CRM;

public class Seed_CRM_0003_Company : IUpdateScript
{
    public string UpdateID => "7f3c9a8e-4d62-4b1f-9e73-5a8c2d6f14b0";

    public string Description => "Seed own company";

    public DateTime CreatedDate => new DateTime(2026, 6, 1);

    public IUpdateScriptType ScriptType => IUpdateScriptType.PostUpdate;

    public string Run(DevExpress.ExpressApp.IObjectSpace space, Version databaseVersion)
    {
        try
        {
            // GetObjects loads every country and filters in memory; the stored name is lowercased
            // and trimmed, so " deutschland" counts as a match.
            Country country = space.GetObjects<Country>().FirstOrDefault(c => c.Name.ToLower().Trim() == "Deutschland".ToLower().Trim());
            if (country == null)
            {
                country = space.CreateObject<Country>();
                country.Name = "Deutschland";
                // The country is committed on its own, so it stays saved even if creating the
                // company later fails.
                space.CommitChanges();
            }

            // Unlike the country check, the company name must match exactly.
            Company existing = space.GetObjects<Company>().FirstOrDefault(c =>
                c.Name == "Muster Netztechnik GmbH");

            if (existing is not null)
            {
                IXVENIA_Settings settings = IXVENIA_Settings.GetInstance(space);
                // A settings link that is already set is left unchanged, even when it refers to
                // another company.
                if (settings.Company == null)
                {
                    settings.Company = existing;
                    space.CommitChanges();
                }
                return "No action needed: Company already exists.";
            }

            Company newCompany = space.CreateObject<Company>();
            newCompany.Name = "Muster Netztechnik GmbH";
            newCompany.Address = "Musterstraße 1";
            newCompany.PostalCode = "12345";
            newCompany.City = "Musterstadt";
            newCompany.Country = country;
            newCompany.Email = "info@muster-netztechnik.example";
            // The company is saved before the settings are loaded and changed, which takes two
            // separate commits.
            space.CommitChanges();

            var settingsInstance = IXVENIA_Settings.GetInstance(space);
            settingsInstance.Company = newCompany;
            space.CommitChanges();

            return $"Success: Added {newCompany.Name}.";
        }
        catch (Exception ex)
        {
            return "Error: " + ex.Message;
        }
    }
}
