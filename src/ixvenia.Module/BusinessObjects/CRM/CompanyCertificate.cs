/*
 * Stores one certificate of a company: name, number, issuer, expiry date, note and an optional
 * file that is loaded only when it is read. The certificate is owned by its Company through an
 * aggregated association. IsValid follows ValidUntil: it is recomputed when the date is edited and
 * again before every save. A certificate that has expired since its last edit is therefore marked
 * inactive the next time it is saved.
 */
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using ixvenia.Module.Code.Common;
using System;
using System.ComponentModel;

namespace ixvenia.Module.BusinessObjects.CRM
{
    [XafDisplayName("Firmenzertifikat")]
    [Persistent("CRM_CompanyCertificate")]
    public class CompanyCertificate : ixveniaBaseObject
    {
        Company _Company;
        string _CertificateName;
        string _CertificateNumber;
        string _IssuedBy;
        DateTime? _ValidUntil;
        string _Note;
        bool _IsValid;

        public CompanyCertificate(Session session) : base(session) { }


        [Association("Company-Certificates")]
        [Browsable(false)]
        public Company Company
        {
            get => _Company;
            set => SetPropertyValue(nameof(Company), ref _Company, value);
        }
        [XafDisplayName("Zertifikatsname")]
        [RuleRequiredField]
        [Size(500)]
        public string CertificateName
        {
            get => _CertificateName;
            set => SetPropertyValue(nameof(CertificateName), ref _CertificateName, value);
        }
        [XafDisplayName("Zertifikatsnummer")]
        [Size(255)]
        public string CertificateNumber
        {
            get => _CertificateNumber;
            set => SetPropertyValue(nameof(CertificateNumber), ref _CertificateNumber, value);
        }
        [XafDisplayName("Herausgeber")]
        [Size(255)]
        public string IssuedBy
        {
            get => _IssuedBy;
            set => SetPropertyValue(nameof(IssuedBy), ref _IssuedBy, value);
        }
        [XafDisplayName("Gültig bis")]
        [RuleRequiredField]
        public DateTime? ValidUntil
        {
            get => _ValidUntil;
            set
            {
                // SetPropertyValue returns true only when the value actually changed, so the
                // status is recomputed only on real edits.
                if (SetPropertyValue(nameof(ValidUntil), ref _ValidUntil, value))
                {
                    UpdateIsValidStatus();
                }
            }
        }
        [XafDisplayName("Notiz")]
        [Size(2000)]
        public string Note
        {
            get => _Note;
            set => SetPropertyValue(nameof(Note), ref _Note, value);
        }
        [XafDisplayName("Aktiv")]
        public bool IsValid
        {
            get => _IsValid;
            set => SetPropertyValue(nameof(IsValid), ref _IsValid, value);
        }

        void UpdateIsValidStatus()
        {
            // Wird nur aufgerufen, wenn das Feld ValidUntil geändert wird.
            if (!IsLoading && !IsSaving)
            {
                // A date of today still counts as valid, and a null date gives false. The check is
                // skipped while loading or saving, so reading a record never overwrites its stored
                // flag.
                IsValid = ValidUntil.HasValue && ValidUntil.Value >= DateTime.Today;
            }
        }

        /// <summary>
        /// Delayed loading fetches the file content only when the property is read, not with every
        /// certificate. ExpandObjectMembers.Never keeps the file's own members from appearing as
        /// separate fields.
        /// </summary>
        [DelayedAttribute(true)]
        [ExpandObjectMembers(ExpandObjectMembers.Never)]
        [XafDisplayName("Datei")]
        public FileData File
        {
            get => GetDelayedPropertyValue<FileData>(nameof(File));
            set => SetDelayedPropertyValue(nameof(File), value);
        }


        protected override void OnSaving()
        {
            base.OnSaving();
            // Applies the same rule as UpdateIsValidStatus here, because that method runs only
            // when ValidUntil is edited and does nothing during saving. Comparing first avoids
            // marking the object changed when the flag already matches.
            bool expected = ValidUntil.HasValue && ValidUntil.Value >= DateTime.Today;
            if (_IsValid != expected)
                IsValid = expected;
        }
    }
}
