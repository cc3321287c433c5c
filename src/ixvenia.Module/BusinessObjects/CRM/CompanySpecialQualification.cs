/*
 * Records that a CompanyOnboarding has a particular SpecialQualification, with a date and a note
 * of up to 2000 characters. It derives from the DevExpress BaseObject rather than
 * ixveniaBaseObject, so it takes its Guid key from that class. Validation requires the
 * qualification before saving.
 */
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using ixvenia.Module.Code.CRM;
using System;
using System.ComponentModel;

namespace ixvenia.Module.BusinessObjects.CRM
{
    [XafDisplayName("besondere Qualifikation")]
    [Persistent("CRM_CompanySpecialQualificatiton")]
    public class CompanySpecialQualificatiton : DevExpress.Persistent.BaseImpl.BaseObject
    {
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

        CompanyOnboarding _CompanyOnboarding;
        /// <summary>
        /// Hidden association end. Assigning it also updates the onboarding's collection declared
        /// with the same association name.
        /// </summary>
        [Browsable(false)]
        [ImmediatePostData]
        [Association("CompanySpecialQualification-CompanyOnboarding")]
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

        SpecialQualification _Qualification;
        /// <summary>
        /// Required by validation, so a record without a qualification cannot be saved.
        /// </summary>
        [XafDisplayName("besondere Qualifikation")]
        [RuleRequiredField]
        public SpecialQualification Qualification
        {
            get
            {
                return _Qualification;
            }
            set
            {
                SetPropertyValue<SpecialQualification>("Qualification", ref _Qualification, value);
            }
        }

        string _note;
        [Size(2000)]
        [XafDisplayName("Notiz")]
        public string Note
        {
            get
            {
                return _note;
            }
            set
            {
                SetPropertyValue("Note", ref _note, value);
            }
        }


        public CompanySpecialQualificatiton(Session session)
              : base(session)
        {

        }
        /// <summary>
        /// Applies to new records only; the date defaults to the current local time.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            Date = DateTime.Now;
        }
    }
}
