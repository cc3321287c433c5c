/*
 * A free-text note of up to 2000 characters referring to one CompanyOnboarding and shown by its
 * InfoRelevant text. Unlike the sibling onboarding entries, it carries no date.
 */
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;
using ixvenia.Module.Code.Common;
using ixvenia.Module.Code.CRM;
using System.ComponentModel;

namespace ixvenia.Module.BusinessObjects.CRM
{
    [XafDisplayName("Relevant Information")]
    [DefaultProperty("InfoRelevant")]
    [Persistent("CRM_CompanyOnboardingRelevantInfo")]
    public class CompanyOnboardingRelevantInfo : ixveniaBaseObject
    {
        CompanyOnboarding _CompanyOnboarding;
        /// <summary>
        /// A plain reference with no Association attribute, so XPO keeps no collection on
        /// CompanyOnboarding in step with it; it is hidden from views and set by code.
        /// </summary>
        [Browsable(false)]
        [ImmediatePostData]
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

        string _InfoRelevant;
        [Size(2000)]
        [XafDisplayName("Info")]
        public string InfoRelevant
        {
            get
            {
                return _InfoRelevant;
            }
            set
            {
                SetPropertyValue("InfoRelevant", ref _InfoRelevant, value);
            }
        }

        public CompanyOnboardingRelevantInfo(Session session)
           : base(session)
        {

        }
        /// <summary>
        /// Adds no defaults beyond those of the base class.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            
        }
    }
}
