/*
 * Collects string constants naming the database prefixes of each module area. The Persistent table
 * names elsewhere, such as "CRM_JobTitle", spell their prefixes as literals rather than using
 * these constants. Because they are const, their values are compiled into every caller, so
 * changing one requires rebuilding all assemblies that use it.
 */
namespace ixvenia.Module.Code.System
{
    public static class DbPrefix
    {
        public const string Accounting = "Accounting";
        public const string Communication = "Communication";
        public const string CRM = "CRM";
        public const string HR = "HR";
        public const string Inventory = "Inventory";
        public const string PM = "PM";
        public const string Production = "Production";
        public const string Purchasing = "Purchasing";
        public const string Sales = "Sales";
        public const string Security = "Security";
        public const string System = "System";
        public const string PermissionPolicy = "PermissionPolicy";
    }
}
