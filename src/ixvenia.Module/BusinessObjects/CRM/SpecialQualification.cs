/*
 * A CRM record of a special qualification with a required name, an optional note, and a date that
 * new records pre-fill with their creation time.
 */
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using ixvenia.Module.Code.Common;
using System;

namespace ixvenia.Module.BusinessObjects.CRM;

[DefaultClassOptions]
[NavigationItem("CRM")]
[XafDisplayName("Besondere Qualifikation")]
[Persistent("CRM_SpecialQualification")]
[ImageName("EmployeeQuickAward")]
public class SpecialQualification : ixveniaBaseObject
{
    public SpecialQualification(Session session)
        : base(session)
    {
    }

    public override void AfterConstruction()
    {
        base.AfterConstruction();
        // AfterConstruction runs only for newly created objects, never for loaded ones, so stored
        // dates are kept. DateTime.Now includes the time of day.
        Date = DateTime.Now;
    }

    /// <summary>
    /// Nullable, so the user may clear the pre-filled date.
    /// </summary>
    DateTime? _Date;

    [XafDisplayName("Datum")]
    public DateTime? Date
    {
        get { return _Date; }
        set { SetPropertyValue(nameof(Date), ref _Date, value); }
    }

    string _Name;

    [Size(255)]
    [XafDisplayName("Name")]
    [RuleRequiredField]
    public string Name
    {
        get { return _Name; }
        set { SetPropertyValue(nameof(Name), ref _Name, value); }
    }

    string _note;

    [Size(2000)]
    [XafDisplayName("Notiz")]
    public string Note
    {
        get { return _note; }
        set { SetPropertyValue(nameof(Note), ref _note, value); }
    }
}
