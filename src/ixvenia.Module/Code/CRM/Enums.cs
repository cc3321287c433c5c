/*
 * Status enumerations for CRM records, each member with a German display name and an icon.
 * CurrenStatus starts at 0, while both onboarding enums start at 1. For those two, the default
 * value 0 of an unset field is not a named member.
 */
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;

namespace ixvenia.Module.Code.CRM
{
    public enum CurrenStatus
    {
        [XafDisplayName("Aktiv"), ImageName("Actions_Check")]
        Active,
        [XafDisplayName("Passiv"), ImageName("Actions_Remove")]
        Pasive,
        [XafDisplayName("Gesperrt"), ImageName("Actions_Forbid")]
        Closed
    }

    /// <summary>
    /// NotRelevant has no explicit value, so it follows Released and equals 4.
    /// </summary>
    public enum OnboardingGeneralStatus
    {
        [XafDisplayName("Gesperrt"), ImageName("Actions_Forbid")]
        Locked = 1,
        [XafDisplayName("Ongoing"), ImageName("BO_Audit_ChangeHistory")]
        Ongoing = 2,
        [XafDisplayName("Freigegeben"), ImageName("Actions_CheckCircled")]
        Released = 3,
        [XafDisplayName("Nicht relevant"), ImageName("PageSize_A4")]
        NotRelevant
    }

    /// <summary>
    /// Values 1 to 8 are stated explicitly. Enums are stored as their numbers, so renumbering would
    /// change the meaning of saved records. Released and PartialRelease share one icon and differ
    /// only by display name.
    /// </summary>
    public enum OnboardingStatus
    {
        [XafDisplayName("Offen"), ImageName("Actions_EnvelopeOpen")]
        Open = 1,
        [XafDisplayName("Gestartet"), ImageName("GettingStarted")]
        Started = 2,
        [XafDisplayName("Erledigt"), ImageName("Actions_EnvelopeClose")]
        Completed = 3,
        [XafDisplayName("Unbekannt"), ImageName("Actions_Question")]
        Unknown = 4,
        [XafDisplayName("Abgelaufen"), ImageName("Actions_RemoveCircled")]
        Expired = 5,
        [XafDisplayName("Freigegeben"), ImageName("Actions_CheckCircled")]
        Released = 6,
        [XafDisplayName("Teilweise freigegeben"), ImageName("Actions_CheckCircled")]
        PartialRelease = 7,

        [XafDisplayName("Gesperrt"), ImageName("Actions_Forbid")]
        Locked = 8
    }
}
