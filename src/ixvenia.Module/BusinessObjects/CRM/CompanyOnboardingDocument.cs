/*
 * A dated note with an optional delayed-loaded file, attached to one CompanyOnboarding through the
 * CompanyOnboarding-Documents association. Validation requires the onboarding link, and new
 * records start with the current local time as Date. Note is the text shown when the object is
 * displayed as a reference.
 */
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using ixvenia.Module.Code.Common;
using ixvenia.Module.Code.CRM;
using ixvenia.Module.Code.Helpers;
using System;
using System.ComponentModel;

namespace ixvenia.Module.BusinessObjects.CRM
{
    [DefaultProperty("Note")]
    [XafDisplayName("Onboarding Dokument")]
    [Persistent("CRM_CompanyOnboardingDocument")]
    public class CompanyOnboardingDocument : ixveniaBaseObject
    {
        CompanyOnboarding _companyOnboarding;
        /// <summary>
        /// Hidden from views yet required by validation, so the link cannot be picked in an editor
        /// and must be set before saving; ImmediatePostData posts a change to the view at once.
        /// </summary>
        [ImmediatePostData]
        [XafDisplayName("Onboarding Vorgang")]
        [Association("CompanyOnboarding-Documents")]
        [RuleRequiredField]
        [Browsable(false)]
        public CompanyOnboarding CompanyOnboarding
        {
            get
            {
                return _companyOnboarding;
            }
            set
            {
                SetPropertyValue("CompanyOnboarding", ref _companyOnboarding, value);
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

        string _note;
        [Size(2000)]
        [XafDisplayName("Notiz/Kommentar")]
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

        /// <summary>
        /// FileData is loaded on first access to File rather than with the row, and both accessors
        /// use the name File.
        /// </summary>
        [Delayed(true)]
        [XafDisplayName("Datei")]
        [ExpandObjectMembers(DevExpress.Persistent.Base.ExpandObjectMembers.Never)]
        public FileData File
        {
            get
            {
                return GetDelayedPropertyValue<FileData>("File");
            }
            set
            {
                SetDelayedPropertyValue<FileData>("File", value);
            }
        }

        public CompanyOnboardingDocument(Session session)
                    : base(session)
        {
           
        }
        /// <summary>
        /// Only new objects get the default date; loaded ones keep theirs.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            Date = DateTime.Now;
        }
    }
}
