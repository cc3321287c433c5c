/*
 * Persists a department with a name, an active flag and a description, listed under the CRM
 * navigation group and stored in the HR_Department table. New departments start active. Name is
 * the display text used when a department is referenced, for example from Employee.
 */
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;
using ixvenia.Module.Code.Common;
using System.ComponentModel;

namespace ixvenia.Module.BusinessObjects.CRM
{
    [DefaultClassOptions]
    [NavigationItem("CRM"), DefaultProperty("Name")]
    [XafDisplayName("Abteilung")]
    [Persistent("HR_Department")]
    [ImageName("BO_Department")]
    public class Department : ixveniaBaseObject
    {
        string _Name;
        bool _IsActive;
        string _Description;

        [XafDisplayName("Name"), ToolTip("Geben Sie den Namen der Abteilung ein.")]
        public string Name
        {
            get
            {
                return _Name;
            }

            set
            {
                // nameof keeps the change-notification name in step with the property if it is
                // renamed.
                SetPropertyValue(nameof(Name), ref _Name, value);
            }
        }
        [XafDisplayName("Aktiv")]
        public bool IsActive
        {
            get
            {
                return _IsActive;
            }
            set
            {
                SetPropertyValue(nameof(IsActive), ref _IsActive, value);
            }
        }
        [XafDisplayName("Beschreibung")]
        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                SetPropertyValue(nameof(Description), ref _Description, value);
            }
        }

        public Department(Session session) : base(session) { }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            // Only new departments are set active; loaded ones keep their stored flag.
            IsActive = true;

        }
    }
}
