/*
 * Project lifecycle states with German display names; Waiting, as value 0, is the default for an
 * unset field.
 */
using DevExpress.ExpressApp.DC;

namespace ixvenia.Module.Code.PM
{
    public enum ProjectStatus
    {
        [XafDisplayName("Ausstehend")] Waiting,
        [XafDisplayName("Aktiv")] Active,
        [XafDisplayName("Fertig")] Completed,
        [XafDisplayName("Ausgesetzt")] OnHold 
    }
}
