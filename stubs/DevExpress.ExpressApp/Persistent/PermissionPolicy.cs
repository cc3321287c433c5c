// Stand-in for the DevExpress.Persistent.BaseImpl.PermissionPolicy users, roles and stored permissions (not enforced) (plain replacement, see README).
using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using DevExpress.ExpressApp.Security;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;

namespace DevExpress.Persistent.BaseImpl.PermissionPolicy
{
    [DefaultProperty(nameof(UserName))]
    public class PermissionPolicyUser : BaseObject, ISecurityUserWithRoles
    {
        const int Iterations = 1000;
        string userName, storedPassword;
        bool isActive, changePasswordOnFirstLogon;

        public PermissionPolicyUser(Session session) : base(session) { }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
            IsActive = true;
        }

        [Size(100)]
        public string UserName { get => userName; set => SetPropertyValue(nameof(UserName), ref userName, value); }
        public bool IsActive { get => isActive; set => SetPropertyValue(nameof(IsActive), ref isActive, value); }
        public bool ChangePasswordOnFirstLogon { get => changePasswordOnFirstLogon; set => SetPropertyValue(nameof(ChangePasswordOnFirstLogon), ref changePasswordOnFirstLogon, value); }

        [Size(SizeAttribute.Unlimited), Browsable(false)]
        public string StoredPassword { get => storedPassword; set => SetPropertyValue(nameof(StoredPassword), ref storedPassword, value); }

        [Association("PermissionPolicyRoles-PermissionPolicyUsers")]
        public XPCollection<PermissionPolicyRole> Roles => GetCollection<PermissionPolicyRole>(nameof(Roles));

        public bool IsUserInRole(string roleName) => Roles.Any(r => r != null && r.Name == roleName);

        /// <summary>
        /// XAF's user hashes and compares passwords through PasswordCryptographer. This stub
        /// instead derives its own PBKDF2-SHA256 value from a 16-byte random salt and stores the
        /// base64 salt, an asterisk, then the base64 hash.
        /// </summary>
        public void SetPassword(string password)
        {
            var salt = new byte[16];
            using (var random = RandomNumberGenerator.Create()) random.GetBytes(salt);
            StoredPassword = Convert.ToBase64String(salt) + "*" + Convert.ToBase64String(Derive(password, salt));
        }

        public bool ComparePassword(string password)
        {
            if (string.IsNullOrEmpty(StoredPassword)) return string.IsNullOrEmpty(password);
            var parts = StoredPassword.Split('*');
            if (parts.Length != 2) return false;
            var expected = Convert.FromBase64String(parts[1]);
            var actual = Derive(password, Convert.FromBase64String(parts[0]));
            int diff = expected.Length ^ actual.Length;
            for (int i = 0; i < Math.Min(expected.Length, actual.Length); i++) diff |= expected[i] ^ actual[i];
            return diff == 0;
        }

        static byte[] Derive(string password, byte[] salt)
        {
            using (var kdf = new Rfc2898DeriveBytes(password ?? string.Empty, salt, Iterations, HashAlgorithmName.SHA256))
                return kdf.GetBytes(32);
        }
    }

    [DefaultProperty(nameof(Name))]
    public class PermissionPolicyRole : BaseObject
    {
        string name;
        bool isAdministrative;

        public PermissionPolicyRole(Session session) : base(session) { }

        public string Name { get => name; set => SetPropertyValue(nameof(Name), ref name, value); }
        public bool IsAdministrative { get => isAdministrative; set => SetPropertyValue(nameof(IsAdministrative), ref isAdministrative, value); }

        [Association("PermissionPolicyRoles-PermissionPolicyUsers")]
        public XPCollection<PermissionPolicyUser> Users => GetCollection<PermissionPolicyUser>(nameof(Users));
        [Association("PermissionPolicyRole-TypePermissions"), Aggregated]
        public XPCollection<PermissionPolicyTypePermissionObject> TypePermissions => GetCollection<PermissionPolicyTypePermissionObject>(nameof(TypePermissions));
        [Association("PermissionPolicyRole-NavigationPermissions"), Aggregated]
        public XPCollection<PermissionPolicyNavigationPermissionObject> NavigationPermissions => GetCollection<PermissionPolicyNavigationPermissionObject>(nameof(NavigationPermissions));

        public PermissionPolicyTypePermissionObject AddTypePermission<T>(string operations, SecurityPermissionState? state) => AddTypePermission(typeof(T), operations, state);
        /// <summary>
        /// This stub adds the permission for T alone, whereas XAF's AddTypePermissionsRecursively
        /// also covers every type derived from T.
        /// </summary>
        public PermissionPolicyTypePermissionObject AddTypePermissionsRecursively<T>(string operations, SecurityPermissionState? state) => AddTypePermission(typeof(T), operations, state);

        public PermissionPolicyTypePermissionObject AddTypePermission(Type type, string operations, SecurityPermissionState? state)
        {
            var permission = GetTypePermission(type);
            permission.Apply(operations, state);
            return permission;
        }

        public PermissionPolicyObjectPermissionsObject AddObjectPermission<T>(string operations, string criteria, SecurityPermissionState? state) =>
            AddObjectPermission(typeof(T), operations, criteria, state);

        /// <summary>
        /// The lambda body is stored as Expression.ToString text, which is a C#-like form, not the
        /// criteria-language string XAF builds from the lambda.
        /// </summary>
        public PermissionPolicyObjectPermissionsObject AddObjectPermissionFromLambda<T>(string operations, Expression<Func<T, bool>> lambda, SecurityPermissionState? state) =>
            AddObjectPermission(typeof(T), operations, lambda.Body.ToString(), state);

        public PermissionPolicyObjectPermissionsObject AddObjectPermission(Type type, string operations, string criteria, SecurityPermissionState? state)
        {
            var permission = new PermissionPolicyObjectPermissionsObject(Session) { Criteria = criteria };
            permission.Apply(operations, state);
            GetTypePermission(type).ObjectPermissions.Add(permission);
            return permission;
        }

        /// <summary>
        /// Criteria here is likewise the expression's ToString text, and a null lambda leaves
        /// Criteria null.
        /// </summary>
        public PermissionPolicyMemberPermissionsObject AddMemberPermissionFromLambda<T>(string operations, string members, Expression<Func<T, bool>> lambda, SecurityPermissionState? state)
        {
            var permission = new PermissionPolicyMemberPermissionsObject(Session) { Members = members, Criteria = lambda?.Body.ToString() };
            permission.Apply(operations, state);
            GetTypePermission(typeof(T)).MemberPermissions.Add(permission);
            return permission;
        }

        public PermissionPolicyNavigationPermissionObject AddNavigationPermission(string itemPath, SecurityPermissionState? state)
        {
            var permission = new PermissionPolicyNavigationPermissionObject(Session) { ItemPath = itemPath, NavigateState = state };
            NavigationPermissions.Add(permission);
            return permission;
        }

        PermissionPolicyTypePermissionObject GetTypePermission(Type type)
        {
            var permission = TypePermissions.FirstOrDefault(p => p.TargetType == type);
            if (permission == null)
            {
                permission = new PermissionPolicyTypePermissionObject(Session) { TargetType = type };
                TypePermissions.Add(permission);
            }
            return permission;
        }
    }

    public abstract class PermissionPolicyPermissionBase : BaseObject
    {
        SecurityPermissionState? readState, writeState, createState, deleteState, navigateState;
        protected PermissionPolicyPermissionBase(Session session) : base(session) { }

        public SecurityPermissionState? ReadState { get => readState; set => SetPropertyValue(nameof(ReadState), ref readState, value); }
        public SecurityPermissionState? WriteState { get => writeState; set => SetPropertyValue(nameof(WriteState), ref writeState, value); }
        public SecurityPermissionState? CreateState { get => createState; set => SetPropertyValue(nameof(CreateState), ref createState, value); }
        public SecurityPermissionState? DeleteState { get => deleteState; set => SetPropertyValue(nameof(DeleteState), ref deleteState, value); }
        public SecurityPermissionState? NavigateState { get => navigateState; set => SetPropertyValue(nameof(NavigateState), ref navigateState, value); }

        internal void Apply(string operations, SecurityPermissionState? state)
        {
            foreach (var operation in (operations ?? string.Empty).Split(';').Select(o => o.Trim()))
                switch (operation)
                {
                    case SecurityOperations.Read: ReadState = state; break;
                    case SecurityOperations.Write: WriteState = state; break;
                    case SecurityOperations.Create: CreateState = state; break;
                    case SecurityOperations.Delete: DeleteState = state; break;
                    case SecurityOperations.Navigate: NavigateState = state; break;
                }
        }
    }

    public class PermissionPolicyTypePermissionObject : PermissionPolicyPermissionBase
    {
        string targetTypeName;
        PermissionPolicyRole role;
        public PermissionPolicyTypePermissionObject(Session session) : base(session) { }

        [Association("PermissionPolicyRole-TypePermissions")]
        public PermissionPolicyRole Role { get => role; set => SetPropertyValue(nameof(Role), ref role, value); }
        [Browsable(false)]
        public string TargetTypeFullName { get => targetTypeName; set => SetPropertyValue(nameof(TargetTypeFullName), ref targetTypeName, value); }

        [NonPersistent]
        public Type TargetType
        {
            // The type is resolved by searching the loaded assemblies for the stored full name,
            // taking the first match, rather than through XAF's types info.
            get => targetTypeName == null ? null : AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(targetTypeName)).FirstOrDefault(t => t != null);
            set => TargetTypeFullName = value?.FullName;
        }

        [Association("TypePermission-ObjectPermissions"), Aggregated]
        public XPCollection<PermissionPolicyObjectPermissionsObject> ObjectPermissions => GetCollection<PermissionPolicyObjectPermissionsObject>(nameof(ObjectPermissions));
        [Association("TypePermission-MemberPermissions"), Aggregated]
        public XPCollection<PermissionPolicyMemberPermissionsObject> MemberPermissions => GetCollection<PermissionPolicyMemberPermissionsObject>(nameof(MemberPermissions));
    }

    public class PermissionPolicyObjectPermissionsObject : PermissionPolicyPermissionBase
    {
        string criteria;
        PermissionPolicyTypePermissionObject typePermission;
        public PermissionPolicyObjectPermissionsObject(Session session) : base(session) { }

        [Size(SizeAttribute.Unlimited)]
        public string Criteria { get => criteria; set => SetPropertyValue(nameof(Criteria), ref criteria, value); }
        [Association("TypePermission-ObjectPermissions")]
        public PermissionPolicyTypePermissionObject TypePermissionObject { get => typePermission; set => SetPropertyValue(nameof(TypePermissionObject), ref typePermission, value); }
    }

    public class PermissionPolicyMemberPermissionsObject : PermissionPolicyPermissionBase
    {
        string members, criteria;
        PermissionPolicyTypePermissionObject typePermission;
        public PermissionPolicyMemberPermissionsObject(Session session) : base(session) { }

        [Size(SizeAttribute.Unlimited)]
        public string Members { get => members; set => SetPropertyValue(nameof(Members), ref members, value); }
        [Size(SizeAttribute.Unlimited)]
        public string Criteria { get => criteria; set => SetPropertyValue(nameof(Criteria), ref criteria, value); }
        [Association("TypePermission-MemberPermissions")]
        public PermissionPolicyTypePermissionObject TypePermissionObject { get => typePermission; set => SetPropertyValue(nameof(TypePermissionObject), ref typePermission, value); }
    }

    public class PermissionPolicyNavigationPermissionObject : BaseObject
    {
        string itemPath;
        SecurityPermissionState? navigateState;
        PermissionPolicyRole role;
        public PermissionPolicyNavigationPermissionObject(Session session) : base(session) { }

        [Size(SizeAttribute.Unlimited)]
        public string ItemPath { get => itemPath; set => SetPropertyValue(nameof(ItemPath), ref itemPath, value); }
        public SecurityPermissionState? NavigateState { get => navigateState; set => SetPropertyValue(nameof(NavigateState), ref navigateState, value); }
        [Association("PermissionPolicyRole-NavigationPermissions")]
        public PermissionPolicyRole Role { get => role; set => SetPropertyValue(nameof(Role), ref role, value); }
    }
}
