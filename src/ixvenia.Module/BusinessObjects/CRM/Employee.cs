/*
 * Extends ApplicationUser with personal, contact and company data, storing the extra columns in
 * the parent user table. A new employee starts active and receives the default role from
 * IXVENIA_Settings when one is set. OnChanged keeps two derived values current as properties are
 * edited: FullName is rebuilt from the name parts, and UserName follows the e-mail address.
 */
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Security;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl.PermissionPolicy;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using ixvenia.Module.BusinessObjects.System;
using ixvenia.Module.Code.Common;
using System;
using System.ComponentModel;

namespace ixvenia.Module.BusinessObjects.CRM
{
    [MapInheritance(MapInheritanceType.ParentTable)]
    [ImageName("BO_Employee")]
    [XafDisplayName("Angestellte"), DefaultProperty("FullName")]
    public class Employee : ApplicationUser
    {
        Company _Company;
        /// <summary>
        /// Hidden from views but required on save, so code must assign the company before commit;
        /// the Employee-Firma association links the employee to the company's matching collection.
        /// </summary>
        [XafDisplayName("Firma"), Browsable(false), ImmediatePostData, Association("Employee-Firma")]
        [RuleRequiredField(DefaultContexts.Save)]
        public Company Company
        {
            get
            {
                return _Company;
            }
            set
            {
                SetPropertyValue(nameof(Company), ref _Company, value);
            }
        }

        #region variables
        string _FirstName;
        string _LastName;
        string _MiddleName;
        Department _Department;
        JobTitle _JobTitle;
        string _City;
        string _PhoneNumber;
        string _MobilePhoneNumber;
        string _Email;
        #endregion

        #region constructors
        public Employee(Session session) : base(session) { }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            // The settings may be absent or carry no default role, and in that case the
            // null-conditional check skips the role instead of throwing.
            var ixveniaSettings = IXVENIA_Settings.GetInstance(Session);
            IsActive = true;
            if (ixveniaSettings?.DefaultRole != null)
                Roles.Add(ixveniaSettings.DefaultRole);
        }
        protected override void OnChanged(string propertyName, object oldValue, object newValue)
        {
            base.OnChanged(propertyName, oldValue, newValue);
            // Skips derivation while XPO loads or saves the object, so values read from the
            // database are not recomputed and saving triggers no further edits.
            if (IsLoading || IsSaving) return;

            // With no middle name and both first and last names present, FullName becomes first
            // plus last: Max and Mustermann give Max Mustermann. If either required name is blank,
            // neither branch runs and FullName keeps its previous value.
            if ((propertyName == nameof(FirstName)
                || propertyName == nameof(LastName)
                || propertyName == nameof(MiddleName))
                && string.IsNullOrWhiteSpace(MiddleName) && !string.IsNullOrWhiteSpace(FirstName) && !string.IsNullOrWhiteSpace(LastName))
            {
                FullName = (FirstName  + " " + LastName).Trim();
            }

            // With a middle name, the three parts are joined and each pair of spaces is replaced
            // by one: Max, Paul and Mustermann give Max Paul Mustermann. Setting FullName or
            // UserName re-enters OnChanged, but those names match no branch, so there is no loop.
            if ((propertyName == nameof(FirstName) || propertyName == nameof(LastName) || propertyName == nameof(MiddleName)) && !string.IsNullOrWhiteSpace(MiddleName) && !string.IsNullOrWhiteSpace(FirstName) && !string.IsNullOrWhiteSpace(LastName))
            {
                FullName = $"{FirstName} {MiddleName} {LastName}".Trim().Replace("  ", " ");
            }
            // UserName is trimmed and lower-cased, so surrounding spaces or capitals in the e-mail
            // do not produce a different user name; a blank e-mail leaves UserName unchanged.
            if (propertyName == "Email" && !string.IsNullOrWhiteSpace(Email))
            {
                UserName = Email.Trim().ToLower();
            }
        }
        #endregion

        /// <summary>
        /// Index values put the name fields first in generated layouts.
        /// </summary>
        [XafDisplayName("Vorname"), RuleRequiredField(DefaultContexts.Save), Index(1)]
        public string FirstName
        {
            get
            {
                return _FirstName;
            }
            set
            {
                SetPropertyValue(nameof(FirstName), ref _FirstName, value);
            }
        }

        [XafDisplayName("Zweiter Vorname"), Index(2)]
        public string MiddleName
        {
            get
            {
                return _MiddleName;
            }
            set
            {
                SetPropertyValue(nameof(MiddleName), ref _MiddleName, value);
            }
        }

        [XafDisplayName("Nachname"), RuleRequiredField(DefaultContexts.Save), Index(3)]
        public string LastName
        {
            get
            {
                return _LastName;
            }
            set
            {
                SetPropertyValue(nameof(LastName), ref _LastName, value);
            }
        }
        [XafDisplayName("Abteilung"), Index(4)]
        public Department Department
        {
            get
            {
                return _Department;
            }
            set
            {
                SetPropertyValue(nameof(Department), ref _Department, value);
            }
        }
        [XafDisplayName("Stellenbezeichnung"), Index(5)]
        public JobTitle JobTitle
        {
            get
            {
                return _JobTitle;
            }
            set
            {
                SetPropertyValue(nameof(JobTitle), ref _JobTitle, value);
            }
        }
        [XafDisplayName("Stadt")]
        public string City
        {
            get
            {
                return _City;
            }
            set
            {
                SetPropertyValue(nameof(City), ref _City, value);
            }
        }
        [XafDisplayName("Telefonnummer")]
        public string PhoneNumber
        {
            get
            {
                return _PhoneNumber;
            }
            set
            {
                SetPropertyValue(nameof(PhoneNumber), ref _PhoneNumber, value);
            }
        }
        [XafDisplayName("Handynummer")]
        public string MobilePhoneNumber
        {
            get
            {
                return _MobilePhoneNumber;
            }
            set
            {
                SetPropertyValue(nameof(MobilePhoneNumber), ref _MobilePhoneNumber, value);
            }
        }
        [XafDisplayName("E-Mail")]
        public string Email
        {
            get
            {
                return _Email;
            }
            set
            {
                SetPropertyValue(nameof(Email), ref _Email, value);
            }
        }

        /// <summary>
        /// Aggregated, so certificates belong to this employee, are edited as part of it and are
        /// deleted with it.
        /// </summary>
        [XafDisplayName("Zertifikate"), Association("Employee-Certificates"), Aggregated]
        public XPCollection<EmployeeCertificate> Certificates
        {
            get
            {
                return GetCollection<EmployeeCertificate>("Certificates");
            }
        }
        /// <summary>
        /// Delayed, so the image bytes are fetched on first access rather than when the employee is
        /// loaded.
        /// </summary>
        [XafDisplayName("Foto"), Delayed(true), ImageEditor]
        public Byte[] Photo
        {
            get
            {
                return GetDelayedPropertyValue<Byte[]>("Photo");
            }
            set
            {
                SetDelayedPropertyValue("Photo", value);
            }
        }
    }
}
