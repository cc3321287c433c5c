/*
 * Gives the PostUpdate script kind the alias SeedData.
 */
using QuareRix.UpdateScripts.Interfaces;

namespace QuareRix.UpdateScripts.Enums
{
    public static class UpdateScriptType
    {
        public const IUpdateScriptType SeedData = IUpdateScriptType.PostUpdate;
    }
}
