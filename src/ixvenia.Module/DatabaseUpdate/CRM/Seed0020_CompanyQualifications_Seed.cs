/*
 * A post-update script that inserts a fixed list of special qualifications and skips any name
 * already stored, so running it again adds no duplicates. Run returns a text result with the
 * number added, or an error message instead of throwing.
 */
using QuareRix.UpdateScripts.Interfaces;
using ixvenia.Module.BusinessObjects.CRM;

namespace ixvenia.Module.DatabaseUpdate.CRM;

public class Seed0020_CompanyQualifications_Seed : IUpdateScript
{
    public string UpdateID => "f2c3b4a5-d6e7-48b9-c0d1-e2f3a4b5c6d7";

    public string Description => "Seed initial list of company qualifications";

    public DateTime CreatedDate => new DateTime(2026, 5, 22);

    public IUpdateScriptType ScriptType => IUpdateScriptType.PostUpdate;

    public string Run(IObjectSpace space, Version databaseVersion)
    {
        try
        {
            List<string> qualificationsToSeed = new List<string>
            {
                "Steigeberechtigung",
                "AuS",
                "Freikletterer",
                "Hubarbeitsbühnen"
            };

            int addedCount = 0;
            // The lookup is an exact Name match, so a name that differs only in case or spacing is
            // inserted as a new record. For example, with two of the four already present,
            // addedCount ends at 2.
            foreach (string qualificationName in qualificationsToSeed)
            {
                SpecialQualification existingQualification = space.FirstOrDefault<SpecialQualification>(x => x.Name == qualificationName);

                if (existingQualification == null)
                {
                    SpecialQualification newQualification = space.CreateObject<SpecialQualification>();
                    newQualification.Name = qualificationName;
                    // Each new record is committed inside the loop, so records added before a
                    // later exception stay saved.
                    space.CommitChanges();
                    addedCount++;
                }
            }

            return $"Success: Added {addedCount} new company qualifications.";
        }
        catch (Exception ex)
        {
            // Exceptions are caught and returned as the result text, so the caller learns of a
            // failure only from this string.
            return "Error: " + ex.Message;
        }
    }
}
