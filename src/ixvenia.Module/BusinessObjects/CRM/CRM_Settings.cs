/*
 * Keeps a single CRM settings record whose key is always the same fixed Guid, so every instance
 * reports one identity. Callers get it through GetInstance, which loads the record by that key or,
 * if it is missing, creates a new unsaved instance in the caller's session. AfterConstruction,
 * OnSaving and OnDeleting stamp the time and user for creation, change and deletion.
 * InternalEmployees lists the employees of the company set in IXVENIA_Settings.
 */
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;
using QuareRix.Module.Attributes;
using ixvenia.Module.BusinessObjects.System;
using ixvenia.Module.Code.Attributes;
using ixvenia.Module.Code.Helpers;
using System;
using System.ComponentModel;

namespace ixvenia.Module.BusinessObjects.CRM
{
    [NavigationItem("CRM")]
    [XafDisplayName("CRM Einstellungen")]
    [Persistent("CRM_CRM_Settings")]
    [ImageName("Actions_Settings")]
    [SingletonBO]
    [DefaultClassOptions]
    public class CRM_Settings : XPCustomObject
    {
        #region variables
        int _NextOnboardingMonths;
        #endregion

        #region fields
        /// <summary>
        /// Shared key for all instances. The Oid getter returns it, which is how GetInstance can
        /// look up the record without knowing any stored value.
        /// </summary>
        private static Guid oid = Guid.Parse("68bcc931-a29b-45c4-bb2f-aa9391b7200b");
        #endregion

        #region constructors
        public CRM_Settings(Session session) : base(session) { }
        /// <summary>
        /// XPO calls this only for new objects, not for loaded ones, so the creation stamp is
        /// written once; times are local, from DateTime.Now.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            CreatedOn = DateTime.Now;
            CreatedBy = UserHelper.GetCurrentUser(Session);
        }
        #endregion

        #region methods
        /// <summary>
        /// The getter ignores stored data and the setter discards every value, so neither XPO
        /// loading nor an assignment can give an instance any key but the static one.
        /// </summary>
        [Key, VisibleInLookupListView(false), VisibleInDetailView(false), VisibleInListView(false)] public Guid Oid { get { return oid; } set { } }
        protected override void OnSaved()
        {
            base.OnSaved();
        }
        /// <summary>
        /// The object space must be an XPObjectSpace, because the cast throws InvalidCastException
        /// for any other kind; its Session is handed to the Session overload.
        /// </summary>
        public static CRM_Settings GetInstance(DevExpress.ExpressApp.IObjectSpace space)
        {
            return GetInstance(((DevExpress.ExpressApp.Xpo.XPObjectSpace)space).Session);
        }
        /// <summary>
        /// When no row with the fixed key exists, the new instance is returned without saving, so
        /// it persists only once the caller commits the session.
        /// </summary>
        public static CRM_Settings GetInstance(Session session)
        {
            CRM_Settings obj = session.GetObjectByKey<CRM_Settings>(oid);
            if (obj == null) obj = new CRM_Settings(session);
            return obj;
        }
        protected override void OnSaving()
        {
            base.OnSaving();
            // This check keeps a deletion save from overwriting ChangedOn and ChangedBy, so they
            // still show the last edit while OnDeleting records the deletion.
            if (!IsDeleted)
            {
                ChangedOn = DateTime.Now;
                ChangedBy = UserHelper.GetCurrentUser(Session);
            }
        }
        protected override void OnDeleting()
        {
            base.OnDeleting();
            DeletedOn = DateTime.Now;
            DeletedBy = UserHelper.GetCurrentUser(Session);
        }
        #endregion

        #region public members
        /// <summary>
        /// No range check is applied, so zero or negative month counts are stored as given.
        /// </summary>
        [XafDisplayName("Nächste Onboarding Monate"), ToolTip("Anzahl der Monate bis zum nächsten Onboarding")]
        public int NextOnboardingMonths
        {
            get
            {
                return _NextOnboardingMonths;
            }
            set
            {
                SetPropertyValue("NextOnboardingMonths", ref _NextOnboardingMonths, value);
            }
        }

        [Browsable(false)]
        public XPCollection<Employee> InternalEmployees
        {
            get
            {
                // Returns null, not an empty collection, when there is no session or XPO is saving
                // or loading objects, so no query is built in those phases; callers must handle
                // null.
                if (Session == null || Session.IsObjectsSaving || Session.IsObjectsLoading)
                {
                    return null;
                }

                // The company is read from IXVENIA_Settings on every access, so a change there
                // shows on the next read.
                var ixveniaSettings = IXVENIA_Settings.GetInstance(Session);
                if (ixveniaSettings == null || ixveniaSettings.Company == null)
                {
                    // Return empty collection
                    return new XPCollection<Employee>(Session, CriteriaOperator.Parse("1=0"), Array.Empty<SortProperty>());
                }
                // A new collection is built on each read, and the company's Oid goes in as a query
                // parameter rather than being formatted into the criterion text.
                return new XPCollection<Employee>(Session,CriteriaOperator.Parse("Company.Oid = ?", ixveniaSettings.Company.Oid), Array.Empty<SortProperty>());
            }
        }

        #region Audit Trail
        /// <summary>
        /// These audit stamps are set by AfterConstruction, OnSaving and OnDeleting, and AllowEdit
        /// False keeps them read-only in generated views.
        /// </summary>
        [ModelDefault("AllowEdit", "False")]
        [Browsable(false)]
        [DocumentSignatureIgnoreProperty]
        [VisibleInListView(false)]
        [XafDisplayName("Kreirano dana")]
        public DateTime? CreatedOn
        {
            get
            {
                return createdOn;
            }
            set
            {
                SetPropertyValue<DateTime?>("CreatedOn", ref createdOn, value);
            }
        }
        [ModelDefault("AllowEdit", "False")]
        [Browsable(false)]
        [DocumentSignatureIgnoreProperty]
        [VisibleInListView(false)]
        [XafDisplayName("Kreirao")]
        public ApplicationUser CreatedBy
        {
            get
            {
                return createdBy;
            }
            set
            {
                SetPropertyValue<ApplicationUser>("CreatedBy", ref createdBy, value);
            }
        }
        [ModelDefault("AllowEdit", "False")]
        [Browsable(false)]
        [DocumentSignatureIgnoreProperty]
        [VisibleInListView(false)]
        [XafDisplayName("Izmijenjeno dana")]
        public DateTime? ChangedOn
        {
            get
            {
                return changedOn;
            }
            set
            {
                SetPropertyValue<DateTime?>("ChangedOn", ref changedOn, value);
            }
        }
        [ModelDefault("AllowEdit", "False")]
        [Browsable(false)]
        [DocumentSignatureIgnoreProperty]
        [VisibleInListView(false)]
        [XafDisplayName("Izmijenio")]
        public ApplicationUser ChangedBy
        {
            get
            {
                return changedBy;
            }
            set
            {
                SetPropertyValue<ApplicationUser>("ChangedBy", ref changedBy, value);
            }
        }
        [ModelDefault("AllowEdit", "False")]
        [Browsable(false)]
        [DocumentSignatureIgnoreProperty]
        [VisibleInListView(false)]
        [XafDisplayName("Obrisano dana")]
        public DateTime? DeletedOn
        {
            get
            {
                return deletedOn;
            }
            set
            {
                SetPropertyValue<DateTime?>("DeletedOn", ref deletedOn, value);
            }
        }
        [ModelDefault("AllowEdit", "False")]
        [Browsable(false)]
        [DocumentSignatureIgnoreProperty]
        [VisibleInListView(false)]
        [XafDisplayName("Obrisao")]
        public ApplicationUser DeletedBy
        {
            get
            {
                return deletedBy;
            }
            set
            {
                SetPropertyValue<ApplicationUser>("DeletedBy", ref deletedBy, value);
            }
        }
        DateTime? createdOn;
        ApplicationUser createdBy;
        DateTime? changedOn;
        ApplicationUser changedBy;
        DateTime? deletedOn;
        ApplicationUser deletedBy;
        #endregion
        #endregion
    }
}
