/*
 * A CRM lookup list of job titles, each holding a title name that must be filled before saving and
 * an active flag.
 */
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using ixvenia.Module.Code.Common;
using DevExpress.ExpressApp.DC;


namespace ixvenia.Module.BusinessObjects.CRM
{
    [DefaultClassOptions]
    [NavigationItem("CRM")]
    [XafDisplayName("Stellenbezeichnung")]
    [Persistent("CRM_JobTitle")]
    [ImageName("BO_Position")]
    public class JobTitle : ixveniaBaseObject
    {
        public JobTitle(Session session)
            : base(session)
        {
        }


        public override void AfterConstruction()
        {
            // Sets no defaults, so a new title starts with IsActive false.
            base.AfterConstruction();
        }


        private string _TitleName;
        [Size(255)]
        [VisibleInListView(true)]
        [RuleRequiredField(DefaultContexts.Save)]
        [XafDisplayName("Stellenbezeichnung")]
        [Index(0)]
        [Persistent("TitleName")]
        public string TitleName
        {
            get { return _TitleName; }
            set { SetPropertyValue(nameof(TitleName), ref _TitleName, value); }
        }

        private bool _IsActive;
        [XafDisplayName("Aktiv")]
        [Index(1)]
        public bool IsActive
        {
            get { return _IsActive; }
            set { SetPropertyValue(nameof(IsActive), ref _IsActive, value); }
        }
    }
}
