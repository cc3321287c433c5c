/*
 * Stores one dated note with an optional attached file for a
 * CompanyOnboardingConstructionSiteLastCheck, linked through a named XPO association. New records
 * default their Date to the current local time. The file reference is delayed, so reading a
 * document does not load its FileData until File is accessed.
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

namespace ixvenia.Module.BusinessObjects.CRM
{
    [Persistent("CRM_CompanyOnboardingConstructionSiteLastCheckDocument")]
    [ImageName("BO_FileAttachment")]
    public class CompanyOnboardingConstructionSiteLastCheckDocument : ixveniaBaseObject
    {                      
        CompanyOnboardingConstructionSiteLastCheck _companyOnboardingConstructionSiteLastCheck;
        /// <summary>
        /// The association name must match the one on the owning side; assigning this property also
        /// adds the document to that object's matching collection, and clearing it removes it.
        /// </summary>
        [Association("CompanyOnboardingConstructionSiteLastCheck-Documents")]
        public CompanyOnboardingConstructionSiteLastCheck CompanyOnboardingConstructionSiteLastCheck
        {
            get
            {
                return _companyOnboardingConstructionSiteLastCheck;
            }
            set
            {
                SetPropertyValue("CompanyOnboardingConstructionSiteLastCheck", ref _companyOnboardingConstructionSiteLastCheck, value);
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
        /// <summary>
        /// Limits the stored column to 2000 characters.
        /// </summary>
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
        /// GetDelayedPropertyValue and SetDelayedPropertyValue must use the same name, File.
        /// ExpandObjectMembers.Never keeps FileData's members out of this object's views.
        /// </summary>
        [Delayed(true)]
        [ExpandObjectMembers(ExpandObjectMembers.Never)]
        [XafDisplayName("Datei")]
        public FileData File
        {
            get
            {
                return GetDelayedPropertyValue<FileData>("File");
            }
            set
            {
                SetDelayedPropertyValue("File", value);
            }
        }

        public CompanyOnboardingConstructionSiteLastCheckDocument(Session session)
                    : base(session)
        {

        }
        /// <summary>
        /// Runs only for new objects, so loaded documents keep their stored date.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            Date = DateTime.Now;
        }
    }
}
