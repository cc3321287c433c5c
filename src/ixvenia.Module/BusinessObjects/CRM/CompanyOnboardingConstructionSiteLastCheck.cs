/*
 * Records one dated construction-site check, with free text and documents, under a
 * CompanyOnboarding. Whenever the check's date, its parent or its existence changes, it asks the
 * affected parent or parents to recompute CompanyOnboarding.ConstructionSiteLastCheck, so that
 * cached latest date stays current.
 */
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;
using ixvenia.Module.Code.Common;
using System;
using System.ComponentModel;

namespace ixvenia.Module.BusinessObjects.CRM
{
    [XafDisplayName("Letzte Überprüfung Baustelle")]
    [Persistent("CRM_CompanyOnboardingConstructionSiteLastCheck")]
    public class CompanyOnboardingConstructionSiteLastCheck : ixveniaBaseObject
    {
        CompanyOnboarding _CompanyOnboarding;
        string _Info;
        DateTime _DateOfCheck;

        public CompanyOnboardingConstructionSiteLastCheck(Session session) : base(session) { }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        protected override void OnChanged(string propertyName, object oldValue, object newValue)
        {
            base.OnChanged(propertyName, oldValue, newValue);
            if (IsLoading || IsSaving)
                return;
            if (oldValue == newValue)
                return;

            // When the check moves to another onboarding, the new parent recomputes and the
            // previous parent is recomputed too, so it can drop this check's date.
            if (propertyName == nameof(DateOfCheck) || propertyName == nameof(CompanyOnboarding))
            {
                CompanyOnboarding?.UpdateConstructionSiteLastCheck();
                if (propertyName == nameof(CompanyOnboarding) && oldValue is CompanyOnboarding prev)
                    prev.UpdateConstructionSiteLastCheck();
            }
        }

        /// <summary>
        /// The parent's scan skips records marked IsDeleted, so a deleted check's date no longer
        /// counts toward the latest check.
        /// </summary>
        protected override void OnDeleted()
        {
            base.OnDeleted();
            CompanyOnboarding?.UpdateConstructionSiteLastCheck();
        }

        [Association("CompanyOnboardingConstructionSiteLastCheck-CompanyOnboarding")]
        [Browsable(false)]
        [ImmediatePostData]
        public CompanyOnboarding CompanyOnboarding
        {
            get => _CompanyOnboarding;
            set => SetPropertyValue(nameof(CompanyOnboarding), ref _CompanyOnboarding, value);
        }

        [XafDisplayName("Info")]
        [Size(2000)]
        public string Info
        {
            get => _Info;
            set => SetPropertyValue(nameof(Info), ref _Info, value);
        }

        /// <summary>
        /// ImmediatePostData posts date edits at once, so OnChanged updates the parent's
        /// latest-check date while the view is still open.
        /// </summary>
        [XafDisplayName("Überprüfung Baustelle")]
        [ImmediatePostData]
        public DateTime DateOfCheck
        {
            get => _DateOfCheck;
            set => SetPropertyValue(nameof(DateOfCheck), ref _DateOfCheck, value);
        }

        [Association("CompanyOnboardingConstructionSiteLastCheck-Documents"), Aggregated]
        public XPCollection<CompanyOnboardingConstructionSiteLastCheckDocument> Documents { get { return GetCollection<CompanyOnboardingConstructionSiteLastCheckDocument>(nameof(Documents)); } }
    }
}
