/*
 * Holds the application-wide settings as one persisted record: the integration choice (none,
 * Google Workspace or Microsoft 365), Microsoft Graph credentials for app-only and delegated
 * access, calendar targets, server addresses, the mail switch, a default role and company, and
 * audit fields. Every instance reports the same fixed Oid, so GetInstance looks that key up in a
 * session and builds a new unsaved object when no row exists. AfterConstruction fills placeholders
 * and defaults, OnSaving and OnDeleting stamp the audit fields, and OnSaved copies
 * ActivateMailFunction into GlobalValues. Appearance rules read IntegrationProvider,
 * AuthenticationMode and EnableM365Calendar to hide tabs and fields in the detail view.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Persistent.BaseImpl.PermissionPolicy;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using ixvenia.Module.BusinessObjects.CRM;
using ixvenia.Module.Code.Attributes;
using ixvenia.Module.Code.Helpers;
using ixvenia.Module.Code.System;
using ixvenia.Module.Code.ValueManagers;
using QuareRix.Module.Attributes;
using System;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;

namespace ixvenia.Module.BusinessObjects.System
{
    // The four tab rules below combine to give these results: Microsoft365 with Delegated shows
    // IntegrationSettings, M365General and M365Delegated and hides M365App; Microsoft365 with
    // AppOnly shows M365App in place of M365Delegated; GoogleWorkspace shows only
    // IntegrationSettings; None hides all four. The criteria compare against enum member names
    // written as strings, so they must be changed by hand if a member is renamed.
    [DefaultClassOptions]
    [NavigationItem("System")]
    [XafDisplayName("IXVENIA Einstellungen")]
    [SingletonBO]
    [Persistent("System_IXVENIA_Settings")]
    [ImageName("Actions_Settings")]
    // --- TAB VISIBILITY LOGIC ---
    // These attributes control which tabs (ViewItems) are visible based on the selected IntegrationProvider.
    // Tab visibility is controlled by TWO key fields:
    // - IntegrationProvider: Which external system to access (None/GoogleWorkspace/Microsoft365)
    // - AuthenticationMode: How to authenticate with M365 (AppOnly/Delegated) - only matters when Microsoft365 is selected
    // Hide Integration Settings tab when IntegrationProvider is None (no external system configured).
    // This tab becomes visible when Google Workspace or Microsoft 365 is selected.
    [Appearance("HideIntegrationSettingsTab", AppearanceItemType = "LayoutItem", TargetItems = "IntegrationSettings", Criteria = "IntegrationProvider = 'None'", Visibility = DevExpress.ExpressApp.Editors.ViewItemVisibility.Hide)]
    //
    // Hide M365 General tab unless Microsoft 365 is selected.
    [Appearance("HideM365GeneralTab", AppearanceItemType = "LayoutItem", TargetItems = "M365General", Criteria = "IntegrationProvider != 'Microsoft365'", Visibility = DevExpress.ExpressApp.Editors.ViewItemVisibility.Hide)]
    //
    // Hide M365 Delegated Settings tab unless Microsoft 365 + Delegated mode.
    [Appearance("HideM365DelegatedTab", AppearanceItemType = "LayoutItem", TargetItems = "M365Delegated", Criteria = "IntegrationProvider != 'Microsoft365' Or AuthenticationMode = 'AppOnly'", Visibility = DevExpress.ExpressApp.Editors.ViewItemVisibility.Hide)]
    //
    // Hide M365 App Settings tab unless Microsoft 365 + AppOnly mode.
    [Appearance("HideM365AppTab", AppearanceItemType = "LayoutItem", TargetItems = "M365App", Criteria = "IntegrationProvider != 'Microsoft365' Or AuthenticationMode = 'Delegated'", Visibility = DevExpress.ExpressApp.Editors.ViewItemVisibility.Hide)]
    public class IXVENIA_Settings : XPCustomObject
    {
        /// <summary>
        /// This is the single key shared by every instance. The Oid getter always returns it, so
        /// every object of this class maps to the same row and GetInstance can find that row by
        /// this value.
        /// </summary>
        private static Guid oid = Guid.Parse("3a58c6ae-811a-4a62-a15a-24856f1bec0b");
        /// <summary>
        /// The setter discards every value, so neither XPO loading a row nor code assigning a key
        /// can change the Oid. The property is hidden from detail, list and lookup views.
        /// </summary>
        [VisibleInDetailView(false), VisibleInListView(false), VisibleInLookupListView(false), Key]
        public Guid Oid
        {
            get { return oid; }
            set { }
        }
        public IXVENIA_Settings(Session session) : base(session)
        {
        }
        /// <summary>
        /// XPO calls this only for newly created objects, not for objects loaded from the database.
        /// The "n/a" placeholders give AppOnlyClientId and AppOnlyClientSecret non-empty values, so
        /// their RuleRequiredField checks pass on the first save before real credentials are
        /// entered. The delegated IDs get the same placeholder. IntegrationProvider None keeps
        /// every integration tab hidden until a provider is chosen.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            ActivateMailFunction = false;
            AppOnlyClientId = "n/a";
            AppOnlyClientSecret = "n/a";
            AppOnlyTenantId = "n/a";
            SharePointSiteUrl = "n/a";
            FromEmailAddress = "n/a";
            // M365 Integration defaults
            DelegatedClientId = "n/a";          // Placeholder until M365 app is configured
            DelegatedTenantId = "n/a";          // Placeholder until M365 app is configured
            IntegrationProvider = IntegrationProvider.None;  // default to None (no external system)
            AuthenticationMode = M365AuthenticationMode.AppOnly;  // default to AppOnly
            GraphRedirectUri = "https://localhost:44300/api/m365auth/callback";
            DelegatedScopes = "offline_access Mail.ReadWrite Mail.Send User.Read";  // Default scopes
            // CreatedOn uses local time, as do ChangedOn and DeletedOn.
            CreatedOn = DateTime.Now;
            // The user is resolved through UserHelper using this object's own Session.
            CreatedBy = UserHelper.GetCurrentUser(Session);
        }

        //BASIC
        [XafDisplayName("Zielkalender – E-Mail (Nur App)")]
        [ToolTip("Geben Sie die E-Mail-Adresse des Benutzers oder des freigegebenen Postfachs ein, auf dessen Kalender der Dienst zugreift.")]
        [Appearance("ShowAppTargetCalendarEmail", Criteria = "IntegrationProvider != 'Microsoft365' Or EnableM365Calendar = False", Visibility = DevExpress.ExpressApp.Editors.ViewItemVisibility.Hide)]
        [Size(255)]
        public string AppTargetCalendarEmail
        {
            // This field is hidden unless IntegrationProvider is Microsoft365 and
            // EnableM365Calendar is true; Microsoft365 with the calendar switch off still hides
            // it. The two calendar-name fields below use the same criterion, whatever
            // AuthenticationMode is set to.
            get { return _appTargetCalendarEmail; }
            set { SetPropertyValue(nameof(AppTargetCalendarEmail), ref _appTargetCalendarEmail, value); }
        }
        private string _appTargetCalendarEmail;
        [XafDisplayName("Name des gewünschten Kalenders (nur in der App)")]
        [ToolTip("Lassen Sie das Feld für den primären (Standard-)Kalender leer. Geben Sie den Namen des gewünschten Kalenders in das dafür vorgesehene Feld ein (z. B. 'Besprechungen').")]
        [Appearance("ShowAppTargetCalendarName", Criteria = "IntegrationProvider != 'Microsoft365' Or EnableM365Calendar = False", Visibility = DevExpress.ExpressApp.Editors.ViewItemVisibility.Hide)]
        [Size(255)]
        public string AppTargetCalendarName
        {
            get { return _appTargetCalendarName; }
            set { SetPropertyValue(nameof(AppTargetCalendarName), ref _appTargetCalendarName, value); }
        }
        private string _appTargetCalendarName;
        [XafDisplayName("Delegierter Kalendername")]
        [ToolTip("Lassen Sie dieses Feld leer, um den primären (Standard-)Kalender zu verwenden. Geben Sie den genauen Namen eines anderen Kalenders innerhalb desselben Kontos ein (z. B. 'Urlaub' oder 'Arbeit').")]
        [Appearance("ShowDelegatedTargetCalendarName", Criteria = "IntegrationProvider != 'Microsoft365' Or EnableM365Calendar = False", Visibility = DevExpress.ExpressApp.Editors.ViewItemVisibility.Hide)]
        [Size(255)]
        public string DelegatedTargetCalendarName
        {
            get { return _delegatedTargetCalendarName; }
            set { SetPropertyValue(nameof(DelegatedTargetCalendarName), ref _delegatedTargetCalendarName, value); }
        }
        private string _delegatedTargetCalendarName;
        /// <summary>
        /// ServerUri and MiddleTierUri have no Size attribute, so they use XPO's default string
        /// column length.
        /// </summary>
        [XafDisplayName("Webserver/API-Server")]
        [ToolTip("Standort des Webservers und des API-Servers für mobile Anwendungen")]
        public string ServerUri
        {
            get { return _ServerUri; }
            set { SetPropertyValue(nameof(ServerUri), ref _ServerUri, value); }
        }
        private string _ServerUri;
        [XafDisplayName("Desktop Application Server")]
        public string MiddleTierUri
        {
            get { return _MiddleTierUri; }
            set { SetPropertyValue(nameof(MiddleTierUri), ref _MiddleTierUri, value); }
        }
        private string _MiddleTierUri;
        /// <summary>
        /// OnSaved copies this flag into GlobalValues.ActivatedMailService. The static value
        /// therefore changes only after a save, not while the checkbox is being edited.
        /// </summary>
        [XafDisplayName("E-Mail-Funktion aktivieren")]
        public bool ActivateMailFunction
        {
            get { return _ActivateMailFunction; }
            set { SetPropertyValue(nameof(ActivateMailFunction), ref _ActivateMailFunction, value); }
        }
        private bool _ActivateMailFunction;
        /// <summary>
        /// The value is persisted through EncryptedValueConverter&lt;string&gt;, so the column
        /// holds the converter's output rather than the typed text. DbType sets the column type to
        /// VARCHAR(1000) in place of the length Size(255) would give. A non-empty value is required
        /// on save, and the "n/a" default meets that requirement.
        /// </summary>
        [XafDisplayName("Microsoft Client ID")]
        [ToolTip("Eindeutige Kennung der Anwendung aus dem Azure-Portal")]
        [Index(1)]
        [VisibleInListView(true)]
        [ValueConverter(typeof(EncryptedValueConverter<string>))]
        [RuleRequiredField(DefaultContexts.Save)]
        [Size(255), DbType("VARCHAR(1000)")]
        public string AppOnlyClientId
        {
            get { return _AppOnlyClientId; }
            set { SetPropertyValue(nameof(AppOnlyClientId), ref _AppOnlyClientId, value); }
        }
        private string _AppOnlyClientId;
        /// <summary>
        /// PasswordMode masks the value in the editor. Like the client ID, it passes through
        /// EncryptedValueConverter and must be non-empty on save. Unlike the ID and tenant, it is
        /// excluded from list views.
        /// </summary>
        [XafDisplayName("Microsoft Client Secret")]
        [ToolTip("Geheimer Anwendungsschlüssel aus dem Azure-Portal")]
        [Index(2)]
        [VisibleInListView(false)]
        [ValueConverter(typeof(EncryptedValueConverter<string>))]
        [ModelDefault("PasswordMode", "true")]
        [RuleRequiredField(DefaultContexts.Save)]
        [Size(255), DbType("VARCHAR(1000)")]
        public string AppOnlyClientSecret
        {
            get { return _AppOnlyClientSecret; }
            set { SetPropertyValue(nameof(AppOnlyClientSecret), ref _AppOnlyClientSecret, value); }
        }
        private string _AppOnlyClientSecret;
        /// <summary>
        /// Unlike the client ID and secret, the tenant has no RuleRequiredField, so an empty value
        /// can be saved.
        /// </summary>
        [XafDisplayName("Microsoft Tenant ID")]
        [Index(3)]
        [VisibleInListView(true)]
        [ValueConverter(typeof(EncryptedValueConverter<string>))]
        [Size(255), DbType("VARCHAR(1000)")]
        public string AppOnlyTenantId
        {
            get { return _AppOnlyTenantId; }
            set { SetPropertyValue(nameof(AppOnlyTenantId), ref _AppOnlyTenantId, value); }
        }
        private string _AppOnlyTenantId;
        /// <summary>
        /// Stored as plain text without a converter. The Index values 1 to 5 set the order of these
        /// app-only fields in generated layouts.
        /// </summary>
        [XafDisplayName("SharePoint-Website-URL")]
        [ToolTip("SharePoint-Website-URL (z. B. https://sharepoint.com)")]
        [Index(4)]
        [VisibleInListView(true)]
        [Size(255)]
        public string SharePointSiteUrl
        {
            get { return _sharePointSiteUrl; }
            set { SetPropertyValue(nameof(SharePointSiteUrl), ref _sharePointSiteUrl, value); }
        }
        private string _sharePointSiteUrl;
        [XafDisplayName("E-Mail-Adresse des Dienstabsenders")]
        [ToolTip("E-Mail-Adresse, von der der Dienst Nachrichten sendet")]
        [Index(5)]
        [VisibleInListView(true)]
        [Size(255)]
        public string FromEmailAddress
        {
            get { return _fromEmailAddress; }
            set { SetPropertyValue(nameof(FromEmailAddress), ref _fromEmailAddress, value); }
        }
        private string _fromEmailAddress;

        // --- Role ---
        [XafDisplayName("Basisrolle")]
        public PermissionPolicyRole DefaultRole
        {
            // Stored as a reference to an existing PermissionPolicyRole; assigning it neither
            // creates nor changes the role.
            get { return _DefaultRole; }
            set { SetPropertyValue<PermissionPolicyRole>(nameof(DefaultRole), ref _DefaultRole, value); }
        }
        private PermissionPolicyRole _DefaultRole;

        // --- Supplier ---
        [XafDisplayName("Firmaname")]
        public Company Company
        {
            // This is a plain reference with no Association attribute, so the Company side has no
            // collection pointing back to these settings.
            get { return _Company; }
            set { SetPropertyValue<Company>(nameof(Company), ref _Company, value); }
        }
        private Company _Company;

        // --- M365 Integration Settings ---
        // Controls which authentication strategy to use when communicating with Microsoft Graph API.
        // AppOnly: uses client credentials (client ID + client secret) for app-level access
        // Delegated: uses delegated OAuth for user-level access
        [XafDisplayName("M365-Authentifizierungsstrategie")]
        [Index(10)]
        [ImmediatePostData]
        public M365AuthenticationMode AuthenticationMode
        {
            // ImmediatePostData posts a changed value at once, so the tab Appearance rules that
            // test AuthenticationMode re-evaluate without a save. The stored mode is kept even
            // when IntegrationProvider is not Microsoft365.
            get { return _authenticationMode; }
            set { SetPropertyValue<M365AuthenticationMode>(nameof(AuthenticationMode), ref _authenticationMode, value); }
        }
        private M365AuthenticationMode _authenticationMode;

        // The redirect URI registered in the Azure portal for OAuth callback handling.
        // Must match the URI entered when registering the app (e.g. https://localhost:44300/api/m365auth/callback).
        [XafDisplayName("Graph Redirect URI")]
        [ToolTip("Muss mit der bei der Azure-App-Registrierung eingegebenen URI übereinstimmen")]
        [Index(11)]
        [Size(255)]
        public string GraphRedirectUri
        {
            get { return _graphRedirectUri; }
            set { SetPropertyValue(nameof(GraphRedirectUri), ref _graphRedirectUri, value); }
        }
        private string _graphRedirectUri;

        // The M365 account that authorized delegated access. Read-only in the UI.
        [XafDisplayName("Autorisiertes Konto")]
        [ToolTip("Benutzerkonto, dem delegierter Zugriff gewährt wurde")]
        [Index(12)]
        [Appearance("UserAccountReadOnly", Enabled = false)]
        public string AuthorizedUserAccount
        {
            // The Appearance rule has no Criteria, so the field is disabled in every state and
            // only changes when code assigns the property.
            get { return _authorizedUserAccount; }
            set { SetPropertyValue(nameof(AuthorizedUserAccount), ref _authorizedUserAccount, value); }
        }
        private string _authorizedUserAccount;

        // The refresh token in encrypted form, hidden from the UI.
        [XafDisplayName("Verschlüsseltes Aktualisierungstoken")]
        [Size(SizeAttribute.Unlimited)]
        [Browsable(false)]
        public string EncryptedRefreshToken
        {
            // No ValueConverter is applied here, so the string that is assigned is the string
            // stored. Unlimited size maps the value to a large text column, and Browsable(false)
            // keeps it out of every view.
            get { return _encryptedRefreshToken; }
            set { SetPropertyValue(nameof(EncryptedRefreshToken), ref _encryptedRefreshToken, value); }
        }
        private string _encryptedRefreshToken;

        // Space-separated list of Azure permission scopes for delegated token grants.
        // Example: "offline_access Mail.ReadWrite Mail.Send User.Read"
        [XafDisplayName("Delegierte Bereiche")]
        [ToolTip("Liste der Berechtigungen, durch Leerzeichen getrennt")]
        [Index(14)]
        [Size(1000)]
        public string DelegatedScopes
        {
            // The scopes are kept as one string, and splitting it on spaces is left to whoever
            // reads the property. Size(1000) caps the column.
            get { return _delegatedScopes; }
            set { SetPropertyValue(nameof(DelegatedScopes), ref _delegatedScopes, value); }
        }
        private string _delegatedScopes;

        // Client ID used for delegated token acquisition. Separate from AppOnlyClientId to allow
        // different app registrations per auth mode.
        [XafDisplayName("Delegierte Client-ID")]
        [ValueConverter(typeof(EncryptedValueConverter<string>))]
        [Size(255), DbType("VARCHAR(1000)")]
        public string DelegatedClientId
        {
            // Unlike AppOnlyClientId, this field has no RuleRequiredField, so it can be saved
            // empty once the "n/a" default is cleared.
            get { return _delegatedClientId; }
            set { SetPropertyValue(nameof(DelegatedClientId), ref _delegatedClientId, value); }
        }
        private string _delegatedClientId;

        // Tenant ID for delegated token acquisition (separate from AppOnlyTenantId).
        [XafDisplayName("Delegierte Mandanten-ID")]
        [ValueConverter(typeof(EncryptedValueConverter<string>))]
        [Size(255), DbType("VARCHAR(1000)")]
        public string DelegatedTenantId
        {
            get { return _delegatedTenantId; }
            set { SetPropertyValue(nameof(DelegatedTenantId), ref _delegatedTenantId, value); }
        }
        private string _delegatedTenantId;

        // The main external system this CRM connects to: None, GoogleWorkspace, or Microsoft365.
        // This is a SEPARATE concept from AuthenticationMode:
        // - IntegrationProvider = Which external system
        // - AuthenticationMode = How to authenticate with M365 Microsoft Graph when that system is M365
        // Defaults to None (no external integration configured).
        [XafDisplayName("Hauptintegrationssystem")]
        [ToolTip("Wählen Sie das externe System aus, das Sie für E-Mails, Kalender und Dateien verwenden möchten.")]
        [ImmediatePostData]
        public IntegrationProvider IntegrationProvider
        {
            // ImmediatePostData posts each change at once, so the class-level tab rules and the
            // property-level toggle rules re-evaluate while the user is editing. Switching back to
            // None only hides the M365 fields; their stored values and the EnableM365 flags stay
            // as they are.
            get { return _integrationProvider; }
            set { SetPropertyValue<IntegrationProvider>(nameof(IntegrationProvider), ref _integrationProvider, value); }
        }
        private IntegrationProvider _integrationProvider;

        // Enable/disable M365 Exchange Mail integration. Only visible when Microsoft365 is selected.
        [XafDisplayName("M365 Mail (Exchange) aktivieren")]
        [Appearance("ShowM365MailToggle", Criteria = "IntegrationProvider != 'Microsoft365'", Visibility = DevExpress.ExpressApp.Editors.ViewItemVisibility.Hide)]
        public bool EnableM365Mail
        {
            // This only stores a flag; nothing in this class reads it. It starts false on new
            // objects because AfterConstruction does not set it.
            get { return _enableM365Mail; }
            set { SetPropertyValue(nameof(EnableM365Mail), ref _enableM365Mail, value); }
        }
        private bool _enableM365Mail;

        // Enable/disable M365 Calendar integration. Only visible when Microsoft365 is selected.
        [XafDisplayName("M365-Kalender aktivieren")]
        [Appearance("ShowM365CalendarToggle", Criteria = "IntegrationProvider != 'Microsoft365'", Visibility = DevExpress.ExpressApp.Editors.ViewItemVisibility.Hide)]
        public bool EnableM365Calendar
        {
            // Besides controlling its own visibility, this flag drives the three calendar target
            // fields. Those fields stay hidden while it is false, even when Microsoft365 is
            // selected.
            get { return _enableM365Calendar; }
            set { SetPropertyValue(nameof(EnableM365Calendar), ref _enableM365Calendar, value); }
        }
        private bool _enableM365Calendar;

        // Enable/disable M365 SharePoint integration. Only visible when Microsoft365 is selected.
        [XafDisplayName("Enable M365 SharePoint")]
        [Appearance("ShowM365SharePointToggle", Criteria = "IntegrationProvider != 'Microsoft365'", Visibility = DevExpress.ExpressApp.Editors.ViewItemVisibility.Hide)]
        public bool EnableM365SharePoint
        {
            // No Appearance rule here ties SharePointSiteUrl to this toggle.
            get { return _enableM365SharePoint; }
            set { SetPropertyValue(nameof(EnableM365SharePoint), ref _enableM365SharePoint, value); }
        }
        private bool _enableM365SharePoint;

        // --- Audit Fields ---
        [ModelDefault("AllowEdit", "False"), DocumentSignatureIgnoreProperty, VisibleInListView(false)]
        [XafDisplayName("Kreirano dana")]
        [Browsable(false)]
        public DateTime? CreatedOn
        {
            // The audit fields are hidden by Browsable(false) and marked not editable. CreatedOn
            // and CreatedBy are set once in AfterConstruction, ChangedOn and ChangedBy on each
            // save, and DeletedOn and DeletedBy when deletion starts.
            get { return createdOn; }
            set { SetPropertyValue(nameof(CreatedOn), ref createdOn, value); }
        }
        DateTime? createdOn;
           
        [ModelDefault("AllowEdit", "False"), DocumentSignatureIgnoreProperty, VisibleInListView(false)]
        [XafDisplayName("Kreirao")]
        [Browsable(false)]
        public ApplicationUser CreatedBy
        {
            get { return createdBy; }
            set { SetPropertyValue<ApplicationUser>(nameof(CreatedBy), ref createdBy, value); }
        }
        ApplicationUser createdBy;

        [ModelDefault("AllowEdit", "False"), DocumentSignatureIgnoreProperty, VisibleInListView(false)]
        [XafDisplayName("Izmijenjeno dana")]
        [Browsable(false)]
        public DateTime? ChangedOn
        {
            get { return changedOn; }
            set { SetPropertyValue(nameof(ChangedOn), ref changedOn, value); }
        }
        DateTime? changedOn;

        [ModelDefault("AllowEdit", "False"), DocumentSignatureIgnoreProperty, VisibleInListView(false)]
        [XafDisplayName("Izmijenio")]
        [Browsable(false)]
        public ApplicationUser ChangedBy
        {
            get { return changedBy; }
            set { SetPropertyValue<ApplicationUser>(nameof(ChangedBy), ref changedBy, value); }
        }
        ApplicationUser changedBy;

       
        [ModelDefault("AllowEdit", "False"), DocumentSignatureIgnoreProperty, VisibleInListView(false)]
        [Browsable(false)]
        [XafDisplayName("Obrisano dana")]
        public DateTime? DeletedOn
        {
            get { return deletedOn; }
            set { SetPropertyValue(nameof(DeletedOn), ref deletedOn, value); }
        }
        DateTime? deletedOn;

        [ModelDefault("AllowEdit", "False"), DocumentSignatureIgnoreProperty, VisibleInListView(false)]
        [XafDisplayName("Obrisao")]
        [Browsable(false)]
        public ApplicationUser DeletedBy
        {
            get { return deletedBy; }
            set { SetPropertyValue<ApplicationUser>(nameof(DeletedBy), ref deletedBy, value); }
        }
        ApplicationUser deletedBy;

        /// <summary>
        /// This runs after the object has been saved, so GlobalValues receives the flag only once
        /// the save has gone through. The assignment changes a static value in this process only.
        /// </summary>
        protected override void OnSaved()
        {
            base.OnSaved();
            GlobalValues.ActivatedMailService = ActivateMailFunction;
        }

        /// <summary>
        /// Requires an XPObjectSpace. With any other object space the as-cast yields null and
        /// reading Session throws a NullReferenceException. The lookup itself is handed to the
        /// Session overload.
        /// </summary>
        public static IXVENIA_Settings GetInstance(IObjectSpace space)
        {
            var session = (space as XPObjectSpace).Session;
            return GetInstance(session);
        }
        
        /// <summary>
        /// Looks up the fixed oid in the given session. If no row exists, it returns a new,
        /// uncommitted object whose AfterConstruction defaults are already set. That object already
        /// carries the fixed key, so committing the session creates the single row.
        /// </summary>
        public static IXVENIA_Settings GetInstance(Session session)
        {
            var instance = session.GetObjectByKey<IXVENIA_Settings>(oid);
            if (instance == null)
            {
                instance = new IXVENIA_Settings(session);
            }
            return instance;
        }

        /// <summary>
        /// When OnSaving runs for an object that is already marked deleted, the IsDeleted check
        /// leaves ChangedOn and ChangedBy untouched. This keeps the stamps from OnDeleting as the
        /// last audit change.
        /// </summary>
        protected override void OnSaving()
        {
            base.OnSaving();
            if (!IsDeleted)
            {
                ChangedOn = DateTime.Now;
                ChangedBy = UserHelper.GetCurrentUser(Session);
            }
        }

        /// <summary>
        /// Stamps the deleting user and the local time when deletion starts, after the base handler
        /// has run.
        /// </summary>
        protected override void OnDeleting()
        {
            base.OnDeleting();
            DeletedOn = DateTime.Now;
            DeletedBy = UserHelper.GetCurrentUser(Session);
        }

    }
}
