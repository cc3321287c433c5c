/*
 * A dated free-text entry of up to 2000 characters, belonging to one CompanyOnboarding through the
 * CompanyOnboardingGeneralInfo-CompanyOnboarding association. GeneralInfo serves as the display
 * text, and new entries are dated with the current local time.
 */
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;
using ixvenia.Module.Code.Common;
using ixvenia.Module.Code.CRM;
using System;
using System.ComponentModel;

namespace ixvenia.Module.BusinessObjects.CRM
{
    [XafDisplayName("Allgemeine Infos")]
    [DefaultProperty("GeneralInfo")]
    [Persistent("CRM_CompanyOnboardingGeneralInfo")]
    public class CompanyOnboardingGeneralInfo : ixveniaBaseObject
    {

        CompanyOnboarding _CompanyOnboarding;
        /// <summary>
        /// Hidden from views, so the owning onboarding is set by code. As an association end,
        /// assigning it also updates the onboarding's matching collection.
        /// </summary>
        [Browsable(false)]
        [ImmediatePostData]
        [Association("CompanyOnboardingGeneralInfo-CompanyOnboarding")]
        public CompanyOnboarding CompanyOnboarding
        {
            get
            {
                return _CompanyOnboarding;
            }
            set
            {
                SetPropertyValue("CompanyOnboarding", ref _CompanyOnboarding, value);
            }
        }

        DateTime? _Date;
        [XafDisplayName("Datum")]
        public DateTime? Date
        {
            get
            {
                return _Date;
            }
            set
            {
                SetPropertyValue<DateTime?>("Date", ref _Date, value);
            }

        }

        string _GeneralInfo;
        [Size(2000)]
        [XafDisplayName("Info")]
        public string GeneralInfo
        {
            get
            {
                return _GeneralInfo;
            }
            set
            {
                SetPropertyValue("GeneralInfo", ref _GeneralInfo, value);
            }
        }


        public CompanyOnboardingGeneralInfo(Session session)
                    : base(session)
        {

        }
        /// <summary>
        /// Sets the date for new entries only; loaded entries keep their stored date.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            Date = DateTime.Now;
        }

    }
}
