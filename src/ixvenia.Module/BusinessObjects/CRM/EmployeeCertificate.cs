/*
 * Stores one certificate held by an employee: name, number, issuer, expiry date, note and an
 * attached file. It is tied to its employee through the "Employee-Certificates" association. The
 * IsValid flag is derived from ValidUntil and set in two places. It is recomputed whenever
 * ValidUntil really changes outside loading and saving, and again in OnSaving, so the stored flag
 * matches the date of the last save. Loading or reading a record never re-evaluates it, so an
 * expired certificate keeps IsValid true until it is saved again.
 */
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using ixvenia.Module.Code.Common;
using System;
using System.ComponentModel;

namespace ixvenia.Module.BusinessObjects.CRM;

[XafDisplayName("Mitarbeiter Zertifikat")]
[Persistent("CRM_EmployeeCertificate")]
public class EmployeeCertificate : ixveniaBaseObject
{
    public EmployeeCertificate(Session session)
        : base(session)
    {
    }

    Employee _Employee;
    [Association("Employee-Certificates")]
    [Browsable(false)]
    [ImmediatePostData]
    public Employee Employee
    {
        get { return _Employee; }
        set { SetPropertyValue(nameof(Employee), ref _Employee, value); }
    }

    string _CertificateName;
    [Size(500)]
    [XafDisplayName("Zertifikatsname")]
    [RuleRequiredField]
    public string CertificateName
    {
        get { return _CertificateName; }
        set { SetPropertyValue(nameof(CertificateName), ref _CertificateName, value); }
    }

    string _CertificateNumber;
    [Size(255)]
    [XafDisplayName("Zertifikatsnummer")]
    public string CertificateNumber
    {
        get { return _CertificateNumber; }
        set { SetPropertyValue(nameof(CertificateNumber), ref _CertificateNumber, value); }
    }

    string _IssuedBy;
    [Size(255)]
    [XafDisplayName("Herausgeber")]
    public string IssuedBy
    {
        get { return _IssuedBy; }
        set { SetPropertyValue(nameof(IssuedBy), ref _IssuedBy, value); }
    }

    DateTime? _ValidUntil;
    [XafDisplayName("Gültig bis")]
    [RuleRequiredField]
    public DateTime? ValidUntil
    {
        get { return _ValidUntil; }
        set
        {
            // SetPropertyValue returns true only when the value actually changed, so assigning the
            // same date again skips the recomputation.
            if (SetPropertyValue(nameof(ValidUntil), ref _ValidUntil, value))
            {
                UpdateIsValidStatus();
            }
        }
    }

    string _Note;
    [Size(2000)]
    [XafDisplayName("Notiz")]
    public string Note
    {
        get { return _Note; }
        set { SetPropertyValue(nameof(Note), ref _Note, value); }
    }

    bool _IsValid;
    [XafDisplayName("Aktiv")]
    public bool IsValid
    {
        get { return _IsValid; }
        set { SetPropertyValue(nameof(IsValid), ref _IsValid, value); }
    }

    void UpdateIsValidStatus()
    {
        // Skipped while XPO populates the object from the database, so loading keeps the stored
        // flag instead of re-evaluating it against today; during a save, OnSaving does the work.
        if (!IsLoading && !IsSaving)
        {
            // The comparison is inclusive and DateTime.Today is midnight. ValidUntil set to today
            // (any time of day) gives true, yesterday gives false, and null gives false.
            IsValid = ValidUntil.HasValue && ValidUntil.Value >= DateTime.Today;
        }
    }

    /// <summary>
    /// Delayed loading fetches the FileData reference only on first access, so listing certificates
    /// does not load the files.
    /// </summary>
    [Delayed(true)]
    [XafDisplayName("Datei")]
    [ExpandObjectMembers(ExpandObjectMembers.Never)]
    public FileData File
    {
        get { return GetDelayedPropertyValue<FileData>(nameof(File)); }
        set { SetDelayedPropertyValue(nameof(File), value); }
    }

    protected override void OnSaving()
    {
        base.OnSaving();

        // Applies the same rule as UpdateIsValidStatus but without the loading guard. A
        // certificate saved after its expiry day therefore gets IsValid switched to false.
        bool calculatedValid = ValidUntil.HasValue && ValidUntil.Value >= DateTime.Today;
        // Compares the backing field so the property setter, and its change notification, runs
        // only when the flag really differs.
        if (_IsValid != calculatedValid)
        {
            IsValid = calculatedValid;
        }
    }
}
