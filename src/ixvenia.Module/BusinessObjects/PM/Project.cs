/*
 * Defines the persisted project record stored in the CRM_Project table. A project has a required
 * name of up to 255 characters, optional start and end dates, and the companies linked through the
 * Company-Projects association. AfterConstruction sets no defaults, so a new project starts with
 * null dates, and nothing here compares EndDate with StartDate.
 */
using DevExpress.Xpo;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using System;
using System.ComponentModel;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.BaseImpl;
using ixvenia.Module.BusinessObjects.CRM;

namespace ixvenia.Module.BusinessObjects.PM
{
    [XafDisplayName("Projekt")]
    [DefaultProperty(nameof(Name))]
    [ImageName("BO_Project")]
    [NavigationItem("Projektmanagement")]
    [Persistent("CRM_Project")]
    public class Project : BaseObject
    {
        public Project(Session session) : base(session) { }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        [XafDisplayName("Name")]
        [RuleRequiredField]
        [Size(255)]
        public string Name
        {
            get { return _Name; }
            set { SetPropertyValue(nameof(Name), ref _Name, value); }
        }
        private string _Name;

        [XafDisplayName("Startdatum")]
        public DateTime? StartDate
        {
            get { return _StartDate; }
            set { SetPropertyValue(nameof(StartDate), ref _StartDate, value); }
        }
        private DateTime? _StartDate;

        [XafDisplayName("Enddatum")]
        public DateTime? EndDate
        {
            get { return _EndDate; }
            set { SetPropertyValue(nameof(EndDate), ref _EndDate, value); }
        }
        private DateTime? _EndDate;

        [Association("Company-Projects")]
        [XafDisplayName("Unternehmen")]
        public XPCollection<Company> Companies
        {
            // GetCollection loads the linked companies from the session on first access. XPO pairs
            // this side with the Company member that carries the same association name, so links
            // are added and removed through the returned collection, since the property has no
            // setter.
            get { return GetCollection<Company>(nameof(Companies)); }
        }
    }
}
