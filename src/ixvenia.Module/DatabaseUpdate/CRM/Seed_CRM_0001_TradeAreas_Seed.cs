/*
 * A post-update script that ensures a fixed list of trade areas exists, creating only names that
 * are not yet stored. Repeated runs therefore add nothing. It reports the count added, or an error
 * message when an exception occurs.
 */
using QuareRix.UpdateScripts.Interfaces;
using ixvenia.Module.BusinessObjects.CRM;

namespace ixvenia.Module.DatabaseUpdate.CRM;

public class Seed_CRM_0001_TradeAreas_Seed : IUpdateScript
{
    public string UpdateID => "a1b2c3d4-e5f6-47a8-b9c0-d1e2f3a4b5c8";

    public string Description => "Seed initial list of trade areas";

    public DateTime CreatedDate => new DateTime(2026, 5, 22);

    public IUpdateScriptType ScriptType => IUpdateScriptType.PostUpdate;

    public string Run(IObjectSpace space, Version databaseVersion)
    {
        try
        {
            List<string> tradeAreasToSeed = new List<string>
            {
                "Kaufmännisch",
                "Systemtechnik Mobilfunk",
                "Civil Works",
                "Elektrohandwerk",
                "Stahlbau",
                "Blitzschutz",
                "Tiefbau",
                "Straßenbau"
            };

            int addedCount = 0;
            // Names are compared exactly. If all eight already exist, nothing is created and the
            // result reports 0.
            foreach (string itemName in tradeAreasToSeed)
            {
                TradeArea existing = space.FirstOrDefault<TradeArea>(x => x.Name == itemName);
                if (existing == null)
                {
                    TradeArea newItem = space.CreateObject<TradeArea>();
                    newItem.Name = itemName;
                    // Committing per item means items saved before an exception remain in the
                    // database.
                    space.CommitChanges();
                    addedCount++;
                }
            }

            return $"Success: Added {addedCount} new trade areas.";
        }
        catch (Exception ex)
        {
            // The exception text becomes the return value instead of being rethrown.
            return "Error: " + ex.Message;
        }
    }
}
