/*
 * Tracks the onboarding of a subcontractor company: its contacts, last and next onboarding dates,
 * statuses, trades, qualifications, general info, site checks, documents, and the group companies
 * it works for. OnChanged reacts to edits made outside loading and saving. Choosing a Company sets
 * DisplayName and copies that company's four contacts, and setting LastOnboarding derives
 * NextOnboarding from CRM_Settings. ConstructionSiteLastCheck caches the latest site-check date,
 * and child check records refresh it by calling UpdateConstructionSiteLastCheck. Internal contacts
 * are chosen from InternalEmployees, which is built from the company set in IXVENIA_Settings.
 */
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using ixvenia.Module.BusinessObjects.System;
using ixvenia.Module.Code.Common;
using ixvenia.Module.Code.CRM;
using System;
using System.ComponentModel;
using System.Linq;

namespace ixvenia.Module.BusinessObjects.CRM
{
    [DefaultClassOptions]
    [NavigationItem("CRM")]
    [XafDisplayName("Nachunternehmer - Management")]
    [Persistent("CRM_CompanyOnboarding")]
    [ImageName("AssignTask")]
    [DefaultProperty("DisplayName")]
    public class CompanyOnboarding : ixveniaBaseObject
    {
        string _DisplayName;
        CurrenStatus _ActivePasiveStatus;
        Company _Company;
        Employee _PrimaryContact;
        Employee _ElectricalContact;
        Employee _HseqContact;
        Employee _CommercialContact;
        Employee _InternalContact1;
        Employee _InternalContact2;
        DateTime? _LastOnboarding;
        DateTime? _NextOnboarding;
        OnboardingStatus _OnboardingStatus;
        OnboardingGeneralStatus _OverallStatus;
        DateTime? _ConstructionSiteLastCheck;

        public CompanyOnboarding(Session session) : base(session) { }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
            // Runs only for newly created records, so each new onboarding starts as ongoing while
            // loaded records keep their stored status.
            OverallStatus = OnboardingGeneralStatus.Ongoing;
        }
        protected override void OnChanged(string propertyName, object oldValue, object newValue)
        {
            base.OnChanged(propertyName, oldValue, newValue);
            // Derived values are not recomputed while XPO loads or saves, so the stored
            // DisplayName, contacts and NextOnboarding come back exactly as persisted.
            if (IsLoading || IsSaving) return;
            if (oldValue == newValue) return;

            // This overwrites any contacts chosen by hand with the company's current defaults.
            // Clearing Company clears all four contacts and leaves DisplayName as "Onboarding "
            // with a trailing space.
            if (propertyName == nameof(Company))
            {
                // Wenn Firma gesetzt ist, setze Displayname auf Firmenname
                this.DisplayName = "Onboarding " + this.Company?.Name;
                PrimaryContact = this.Company?.PrimaryContact;
                ElectricalContact = this.Company?.ElectricalContact;
                HseqContact = this.Company?.HseqContact;
                CommercialContact = this.Company?.CommercialContact;
            }

            // With NextOnboardingMonths = 12, the next date is the same day one year later;
            // AddMonths moves to the month's last day when that day does not exist. Clearing
            // LastOnboarding clears NextOnboarding. If the settings are missing or the month count
            // is 0 or less, NextOnboarding is left unchanged.
            if (propertyName == nameof(LastOnboarding) && oldValue != newValue)
            {
                CRM_Settings settings = CRM_Settings.GetInstance(this.Session);
                if (settings != null && settings.NextOnboardingMonths > 0)
                {
                    NextOnboarding = LastOnboarding?.AddMonths(settings.NextOnboardingMonths);
                }
            }
        }

        /// <summary>
        /// Serves as the object's caption through DefaultProperty. It is hidden, not editable in
        /// the model, and set only by OnChanged.
        /// </summary>
        [Browsable(false)]
        [ModelDefault("AllowEdit", "false")]
        [Size(500)]
        [ImmediatePostData()]
        public string DisplayName
        {
            get => _DisplayName;
            set => SetPropertyValue(nameof(DisplayName), ref _DisplayName, value);
        }

        [CaptionsForBoolValues("Aktiv", "Passiv")]
        [XafDisplayName("Firmen Status")]
        public CurrenStatus ActivePasiveStatus
        {
            get => _ActivePasiveStatus;
            set => SetPropertyValue(nameof(ActivePasiveStatus), ref _ActivePasiveStatus, value);
        }
        [RuleRequiredField]
        [ImmediatePostData]
        [XafDisplayName("Firma")]
        public Company Company
        {
            get => _Company;
            set => SetPropertyValue(nameof(Company), ref _Company, value);
        }
        /// <summary>
        /// The "Company.Employees" path offers only employees of the selected company. This applies
        /// to all four external contact lookups below.
        /// </summary>
        [XafDisplayName("Hauptansprechpartner")]
        [DataSourceProperty("Company.Employees")]
        [ImmediatePostData]
        public Employee PrimaryContact
        {
            get => _PrimaryContact;
            set => SetPropertyValue(nameof(PrimaryContact), ref _PrimaryContact, value);
        }

        [XafDisplayName("Ansprechpartner (Elektro)")]
        [DataSourceProperty("Company.Employees")]
        [ImmediatePostData]
        public Employee ElectricalContact
        {
            get => _ElectricalContact;
            set => SetPropertyValue(nameof(ElectricalContact), ref _ElectricalContact, value);
        }

        [XafDisplayName("Ansprechpartner (HSEQ)")]
        [DataSourceProperty("Company.Employees")]
        [ImmediatePostData]
        public Employee HseqContact
        {
            get => _HseqContact;
            set => SetPropertyValue(nameof(HseqContact), ref _HseqContact, value);
        }

        [XafDisplayName("Ansprechpartner (kaufmännisch)")]
        [DataSourceProperty("Company.Employees")]
        [ImmediatePostData]
        public Employee CommercialContact
        {
            get => _CommercialContact;
            set => SetPropertyValue(nameof(CommercialContact), ref _CommercialContact, value);
        }
        /// <summary>
        /// Both internal contacts are chosen from InternalEmployees, meaning employees of the
        /// company configured in IXVENIA_Settings rather than the subcontractor's own staff.
        /// </summary>
        [XafDisplayName("VALNONO interne Ansprechpartner")]
        [DataSourceProperty(nameof(InternalEmployees))]
        public Employee InternalContact1
        {
            get => _InternalContact1;
            set => SetPropertyValue(nameof(InternalContact1), ref _InternalContact1, value);
        }
        [XafDisplayName("VALNONO interne Ansprechpartner")]
        [DataSourceProperty(nameof(InternalEmployees))]
        public Employee InternalContact2
        {
            get => _InternalContact2;
            set => SetPropertyValue(nameof(InternalContact2), ref _InternalContact2, value);
        }

        [XafDisplayName("letztes Onboarding am")]
        public DateTime? LastOnboarding
        {
            get => _LastOnboarding;
            set => SetPropertyValue(nameof(LastOnboarding), ref _LastOnboarding, value);
        }
        [XafDisplayName("nächstes Onboarding am")]
        public DateTime? NextOnboarding
        {
            get => _NextOnboarding;
            set => SetPropertyValue(nameof(NextOnboarding), ref _NextOnboarding, value);
        }
        [XafDisplayName("Status onboarding")]
        public OnboardingStatus OnboardingStatus
        {
            get => _OnboardingStatus;
            set => SetPropertyValue(nameof(OnboardingStatus), ref _OnboardingStatus, value);
        }
        [XafDisplayName("Gesamtstatus ")]
        public OnboardingGeneralStatus OverallStatus
        {
            get => _OverallStatus;
            set => SetPropertyValue(nameof(OverallStatus), ref _OverallStatus, value);
        }

        [XafDisplayName("letzte Überprüfung Baustelle")]
        public DateTime? ConstructionSiteLastCheck
        {
            get => _ConstructionSiteLastCheck;
            set => SetPropertyValue(nameof(ConstructionSiteLastCheck), ref _ConstructionSiteLastCheck, value);
        }

        [XafDisplayName("Gewerk")]
        [Association("CompanyTradeArea-CompanyOnboarding"), Aggregated]
        public XPCollection<CompanyTradeArea> Trades { get { return GetCollection<CompanyTradeArea>(nameof(Trades)); } }

        [XafDisplayName("besondere Qualifikation")]
        [Association("CompanySpecialQualification-CompanyOnboarding"), Aggregated]
        public XPCollection<CompanySpecialQualificatiton> SpecialQualificatitons { get { return GetCollection<CompanySpecialQualificatiton>(nameof(SpecialQualificatitons)); } }

        [XafDisplayName("Infos Allgemein")]
        [Association("CompanyOnboardingGeneralInfo-CompanyOnboarding"), Aggregated]
        public XPCollection<CompanyOnboardingGeneralInfo> GeneralInfos { get { return GetCollection<CompanyOnboardingGeneralInfo>(nameof(GeneralInfos)); } }

        [XafDisplayName("Überprüfung Baustelle")]
        [Association("CompanyOnboardingConstructionSiteLastCheck-CompanyOnboarding"), Aggregated]
        public XPCollection<CompanyOnboardingConstructionSiteLastCheck> ConstructionSiteLastChecks { get { return GetCollection<CompanyOnboardingConstructionSiteLastCheck>(nameof(ConstructionSiteLastChecks)); } }

        [Association("CompanyOnboarding-Documents"), Aggregated, XafDisplayName("Dokumente & Notizen")]
        public XPCollection<CompanyOnboardingDocument> Documents { get { return GetCollection<CompanyOnboardingDocument>(nameof(Documents)); } }
        /// <summary>
        /// CompanyOnboardingConstructionSiteLastCheck calls this when a check's date changes, a
        /// check is moved to another onboarding, or a check is deleted. It scans every check, skips
        /// deleted ones and keeps the latest DateOfCheck. For example, checks dated in March and in
        /// February give the March date, and no remaining checks give null. It does nothing while
        /// loading or saving.
        /// </summary>
        public void UpdateConstructionSiteLastCheck()
        {
            if (IsLoading || IsSaving) return;
            DateTime? max = null;
            foreach (CompanyOnboardingConstructionSiteLastCheck check in ConstructionSiteLastChecks)
            {
                if (check.IsDeleted) continue;
                if (max == null || check.DateOfCheck > max.Value)
                    max = check.DateOfCheck;
            }
            ConstructionSiteLastCheck = max;
        }

        [Browsable(false)]
        public XPCollection<Employee> InternalEmployees
        {
            get
            {
                // Returns null during loading or saving, so no query collection is built in those
                // phases. Otherwise each read builds a new collection.
                if (Session == null || Session.IsObjectsSaving || Session.IsObjectsLoading) return null;
                IXVENIA_Settings settings = IXVENIA_Settings.GetInstance(Session);
                if (settings?.Company == null)
                    return new XPCollection<Employee>(Session, CriteriaOperator.Parse("1=0"));
                return new XPCollection<Employee>(Session,
                    CriteriaOperator.Parse("Company.Oid = ?", settings.Company.Oid));
            }
        }

        /// <summary>
        /// This is the many-to-many partner of Company.OnboardingsAsBusinessUnit.
        /// DataSourceCriteria offers only companies whose ValnonoGroup flag is set.
        /// </summary>
        [Association("Company-CompanyOnboardingBusinessUnits")]
        [XafDisplayName("Nachunternehmer von")]
        [DataSourceCriteria("ValnonoGroup = true")]
        [ImmediatePostData]
        public XPCollection<Company> BusinessUnits
        {
            get { return GetCollection<Company>(nameof(BusinessUnits)); }
        }

        [XafDisplayName("Nachunternehmer von")]
        [VisibleInDetailView(false)]
        [VisibleInListView(true)]
        public string BusinessUnitsList
        {
            get
            {
                // Two units named "Alpha" and "Beta" give "Alpha, Beta", and no units give an
                // empty string. The value is not stored; it is rebuilt on each read for the list
                // view.
                if (this.BusinessUnits == null || this.BusinessUnits.Count == 0)
                    return string.Empty;

                return string.Join(", ", this.BusinessUnits.Select(c => c.Name));
            }
        }
    }
}
