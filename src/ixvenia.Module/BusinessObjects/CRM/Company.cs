/*
 * Models a CRM company stored in the CRM_Company table, with address and contact data, a note,
 * owned certificates and employees, projects, and the onboardings it serves as a business unit
 * for. Editing Address, PostalCode or City rebuilds the hidden FullAddress in OnChanged, so the
 * derived text follows those three fields. The four contact references pick only from the
 * company's own Employees collection, and CompanyOnboarding copies them when the company is chosen
 * there. The ValnonoGroup flag decides whether the company can be picked as a business unit on an
 * onboarding record.
 */
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using ixvenia.Module.BusinessObjects.PM;
using ixvenia.Module.Code.Common;
using System;
using System.ComponentModel;

namespace ixvenia.Module.BusinessObjects.CRM
{
    [DefaultClassOptions]
    [NavigationItem("CRM")]
    [XafDisplayName("Firma")]
    [Persistent("CRM_Company")]
    [ImageName("BO_Organization")]
    public class Company : ixveniaBaseObject
    {
        bool _ValnonoGroup;
        string _Name;
        string _VAT;
        string _Email;
        string _Address;
        Country _Country;
        string _PostalCode;
        string _City;
        string _FullAddress;
        string _Note;
        Employee _PrimaryContact;
        Employee _ElectricalContact;
        Employee _HseqContact;
        Employee _CommercialContact;

        public Company(Session session) : base(session) { }

        /// <summary>
        /// Runs when a new company is created, not when one is loaded from the database. New
        /// companies therefore start outside the group and are not offered as business units on
        /// onboardings until the flag is set.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            ValnonoGroup = false;
        }

        /// <summary>
        /// Every SetPropertyValue call raises this hook, so the branch below filters on
        /// property-name strings. Renaming Address, PostalCode or City without updating these
        /// literals would stop FullAddress from being rebuilt.
        /// </summary>
        protected override void OnChanged(string propertyName, object oldValue, object newValue)
        {
            base.OnChanged(propertyName, oldValue, newValue);

            if (propertyName == "Address" || propertyName == "PostalCode" || propertyName == "City")
            {
                // For Address "Main St 1", PostalCode "12345" and City "Springfield" the result is
                // "Main St 1, 12345, Springfield". Trim strips outer whitespace, and Replace turns
                // each pair of spaces into one.
                FullAddress = $"{Address}, {PostalCode}, {City}".Trim().Replace("  ", " ");
            }
        }

        [XafDisplayName("VALNONO Gruppe")]
        public bool ValnonoGroup
        {
            get => _ValnonoGroup;
            set => SetPropertyValue(nameof(ValnonoGroup), ref _ValnonoGroup, value);
        }
        [RuleRequiredField]
        [XafDisplayName("Name")]
        public string Name
        {
            get => _Name;
            set => SetPropertyValue(nameof(Name), ref _Name, value);
        }
        /// <summary>
        /// Size(11) limits the stored VAT column to 11 characters.
        /// </summary>
        [XafDisplayName("Steuernummer")]
        [Index(1)]
        [Size(11)]
        public string VAT
        {
            get => _VAT;
            set => SetPropertyValue(nameof(VAT), ref _VAT, value);
        }
        [XafDisplayName("E-mail")]
        [Index(2)]
        [Size(100)]
        public string Email
        {
            get => _Email;
            set => SetPropertyValue(nameof(Email), ref _Email, value);
        }
        [XafDisplayName("Adresse")]
        public string Address
        {
            get => _Address;
            set => SetPropertyValue(nameof(Address), ref _Address, value);
        }
        [XafDisplayName("Land")]
        [ImmediatePostData]
        public Country Country
        {
            get => _Country;
            set => SetPropertyValue(nameof(Country), ref _Country, value);
        }
        [XafDisplayName("Postleitzahl")]
        public string PostalCode
        {
            get => _PostalCode;
            set => SetPropertyValue(nameof(PostalCode), ref _PostalCode, value);
        }
        [XafDisplayName("Stadt")]
        public string City
        {
            get => _City;
            set => SetPropertyValue(nameof(City), ref _City, value);
        }
        /// <summary>
        /// Hidden from the UI and written only by OnChanged. Size(500) leaves room for the three
        /// joined parts and their separators.
        /// </summary>
        [XafDisplayName("Vollständige Adresse")]
        [Browsable(false)]
        [Size(500)]
        public string FullAddress
        {
            get => _FullAddress;
            set => SetPropertyValue(nameof(FullAddress), ref _FullAddress, value);
        }
        [XafDisplayName("Notiz")]
        [Size(1000)]
        public string Note
        {
            get => _Note;
            set => SetPropertyValue(nameof(Note), ref _Note, value);
        }

        /// <summary>
        /// Aggregated means the certificates belong to the company and are deleted with it. The
        /// association name has to match CompanyCertificate.Company.
        /// </summary>
        [XafDisplayName("Zertifikate"), Association("Company-Certificates"), Aggregated]
        public XPCollection<CompanyCertificate> Certificates { get { return GetCollection<CompanyCertificate>(nameof(Certificates)); } }

        /// <summary>
        /// Employees are owned by the company, so they are deleted along with it. ImmediatePostData
        /// posts changes at once, so the contact lookups below, which read this collection, can see
        /// them.
        /// </summary>
        [XafDisplayName("Mitarbeiter"), Aggregated, Association("Employee-Firma"), ImmediatePostData]
        public XPCollection<Employee> Employees { get { return GetCollection<Employee>(nameof(Employees)); } }
        /// <summary>
        /// DataSourceProperty limits the lookup to this company's Employees. CompanyOnboarding
        /// copies this value and the three contacts below when this company is selected there.
        /// </summary>
        [XafDisplayName("Hauptansprechpartner")]
        [DataSourceProperty(nameof(Employees))]
        [ImmediatePostData]
        public Employee PrimaryContact
        {
            get => _PrimaryContact;
            set => SetPropertyValue(nameof(PrimaryContact), ref _PrimaryContact, value);
        }

        [XafDisplayName("Ansprechpartner (Elektro)")]
        [DataSourceProperty(nameof(Employees))]
        [ImmediatePostData]
        public Employee ElectricalContact
        {
            get => _ElectricalContact;
            set => SetPropertyValue(nameof(ElectricalContact), ref _ElectricalContact, value);
        }

        [XafDisplayName("Ansprechpartner (HSEQ)")]
        [DataSourceProperty(nameof(Employees))]
        [ImmediatePostData]
        public Employee HseqContact
        {
            get => _HseqContact;
            set => SetPropertyValue(nameof(HseqContact), ref _HseqContact, value);
        }

        [XafDisplayName("Ansprechpartner (kaufmännisch)")]
        [DataSourceProperty(nameof(Employees))]
        [ImmediatePostData]
        public Employee CommercialContact
        {
            get => _CommercialContact;
            set => SetPropertyValue(nameof(CommercialContact), ref _CommercialContact, value);
        }

        [Association("Company-Projects"), XafDisplayName("Projekte")]
        public XPCollection<Project> Projects { get { return GetCollection<Project>(nameof(Projects)); } }
         
        /// <summary>
        /// The other end of CompanyOnboarding.BusinessUnits, a many-to-many association. It lists
        /// the onboardings that name this company as a business unit and is hidden from the UI.
        /// </summary>
        [Association("Company-CompanyOnboardingBusinessUnits")]
        [Browsable(false)]
        [XafDisplayName("Onboardings (Geschäftseinheit)")]
        public XPCollection<CompanyOnboarding> OnboardingsAsBusinessUnit { get { return GetCollection<CompanyOnboarding>(nameof(OnboardingsAsBusinessUnit)); } }
    }
}
