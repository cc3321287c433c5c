// Stand-in for the XAF security system: current user, security strategies, user interfaces and SecurityModule (plain replacement, see README).
using System;
using System.Collections.Generic;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.Security;
using DevExpress.Persistent.BaseImpl.PermissionPolicy;
using DevExpress.Xpo;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace DevExpress.ExpressApp
{
    public static class SecuritySystem
    {
        /// <summary>
        /// One user for the whole process in this stub; XAF's SecuritySystem keeps its state
        /// through ValueManager, so a web application gets one per session.
        /// </summary>
        static object currentUser;

        public static ISecurityStrategyBase Instance { get; private set; }
        public static object CurrentUser => currentUser;
        public static string CurrentUserName => (currentUser as ISecurityUser)?.UserName;
        public static object CurrentUserId => currentUser is PersistentBase user ? user.Session.GetKeyValue(user) : null;

        public static void SetInstance(ISecurityStrategyBase instance) => Instance = instance;

        public static void SetCurrentUser(object user)
        {
            currentUser = user;
            CriteriaOperator.CurrentUserIdProvider = () => CurrentUserId;
        }
    }
}

namespace DevExpress.ExpressApp.Security
{
    public interface ISecurityUser
    {
        string UserName { get; }
        bool IsActive { get; }
    }

    public interface ISecurityUserWithRoles : ISecurityUser
    {
        bool IsUserInRole(string roleName);
    }

    public interface ISecurityStrategyBase
    {
        Type UserType { get; }
        object User { get; }
        string UserName { get; }
        object UserId { get; }
        void Logoff();
    }

    public enum ReferenceWithoutAssociationPermissionsMode { Warning, Exception }

    public class SecurityStrategy : ISecurityStrategyBase
    {
        public SecurityStrategy(Type userType, AuthenticationBase authentication)
        {
            UserType = userType;
            Authentication = authentication;
        }

        public static ReferenceWithoutAssociationPermissionsMode AutoAssociationReferencePropertyMode { get; set; }
        public Type UserType { get; set; }
        public AuthenticationBase Authentication { get; set; }
        public object User => SecuritySystem.CurrentUser;
        public string UserName => SecuritySystem.CurrentUserName;
        public object UserId => SecuritySystem.CurrentUserId;

        public virtual object Logon(IObjectSpace objectSpace, object logonParameters)
        {
            if (logonParameters != null) Authentication.SetLogonParameters(logonParameters);
            var user = AuthenticationBase.UnwrapUser(Authentication.Authenticate(objectSpace));
            if (user == null) throw new AuthenticationException(null, XafExceptions.Authentication.DefaultMessage);
            SecuritySystem.SetInstance(this);
            SecuritySystem.SetCurrentUser(user);
            return user;
        }

        public virtual void Logoff() => SecuritySystem.SetCurrentUser(null);
    }

    public class SecurityStrategyComplex : SecurityStrategy
    {
        public SecurityStrategyComplex(Type userType, Type roleType, AuthenticationBase authentication) : base(userType, authentication)
        {
            RoleType = roleType;
        }

        public Type RoleType { get; set; }
    }

    public static class CurrentUserIdOperator
    {
        public const string OperatorName = "CurrentUserId";
        public static object CurrentUserId() => SecuritySystem.CurrentUserId;
    }

    public sealed class SecurityModule : ModuleBase
    {
        protected override IEnumerable<Type> GetDeclaredExportedTypes() => new[]
        {
            typeof(PermissionPolicyUser), typeof(PermissionPolicyRole), typeof(PermissionPolicyTypePermissionObject), typeof(PermissionPolicyObjectPermissionsObject),
            typeof(PermissionPolicyMemberPermissionsObject), typeof(PermissionPolicyNavigationPermissionObject), typeof(ChangePasswordParameters), typeof(ResetPasswordParameters)
        };

        public override void Setup(XafApplication application)
        {
            base.Setup(application);
            application.Services.TryAddSingleton<UserManager>();
            CriteriaOperator.CurrentUserIdProvider = () => SecuritySystem.CurrentUserId;
            application.LogonHandler ??= (app, parameters) =>
            {
                if (!(app.Security is SecurityStrategy strategy)) throw new InvalidOperationException("No security strategy is set for the application.");
                return strategy.Logon(app.CreateObjectSpace(strategy.UserType), parameters);
            };
        }
    }
}

namespace DevExpress.ExpressApp.Security.Strategy
{
    using DevExpress.Persistent.Base;
    using DevExpress.Persistent.BaseImpl.PermissionPolicy;

    public static class PermissionSettingHelper
    {
        /// <summary>
        /// Only the given type receives the permission here; descendant types get none, whereas
        /// XAF's helper of this name also covers the types derived from it.
        /// </summary>
        public static void AddTypePermissionsRecursively(PermissionPolicyRole role, Type type, string operations, SecurityPermissionState? state, string criteria)
        {
            if (string.IsNullOrEmpty(criteria)) role.AddTypePermission(type, operations, state);
            else role.AddObjectPermission(type, operations, criteria, state);
        }
    }
}
