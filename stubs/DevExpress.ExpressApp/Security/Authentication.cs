// Stand-in for XAF authentication: standard (user name + password) authentication, providers and UserManager (plain replacement, see README).
using System;
using System.Collections;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using DevExpress.Persistent.BaseImpl.PermissionPolicy;

namespace DevExpress.ExpressApp.Security
{
    public class AuthenticationException : UserFriendlyException
    {
        public AuthenticationException(string userName, string message) : base(message) { UserName = userName; }
        public string UserName { get; }
    }

    public abstract class AuthenticationBase
    {
        public virtual object LogonParameters { get; protected set; }
        public virtual Type LogonParametersType => LogonParameters?.GetType();
        public virtual void SetLogonParameters(object logonParameters) => LogonParameters = logonParameters;
        public abstract object Authenticate(IObjectSpace objectSpace);

        public static object UnwrapUser(object result) => result is IUserResult userResult
            ? userResult.Succeeded ? userResult.User : throw userResult.Error
            : result;
    }

    public class AuthenticationStandardLogonParameters
    {
        public AuthenticationStandardLogonParameters() { }
        public AuthenticationStandardLogonParameters(string userName, string password) { UserName = userName; Password = password; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class AuthenticationStandard : AuthenticationBase
    {
        readonly Type logonParametersType;

        public AuthenticationStandard() : this(typeof(PermissionPolicyUser), typeof(AuthenticationStandardLogonParameters)) { }

        public AuthenticationStandard(Type userType, Type logonParametersType)
        {
            UserType = userType;
            this.logonParametersType = logonParametersType;
            LogonParameters = Activator.CreateInstance(logonParametersType);
        }

        public Type UserType { get; set; }
        public override Type LogonParametersType => logonParametersType;

        public override object Authenticate(IObjectSpace objectSpace)
        {
            var parameters = (AuthenticationStandardLogonParameters)LogonParameters;
            var user = UserManager.FindUser(objectSpace, UserType, parameters.UserName);
            if (user == null || !user.IsActive || !user.ComparePassword(parameters.Password))
                throw new AuthenticationException(parameters.UserName, XafExceptions.Authentication.DefaultMessage);
            return user;
        }
    }

    public interface IAuthenticationProviderV2
    {
        object Authenticate(IObjectSpace objectSpace);
    }

    public interface IUserResult
    {
        object User { get; }
        Exception Error { get; }
        bool Succeeded { get; }
    }

    public class UserResult<T> : IUserResult
    {
        public UserResult(T user) { User = user; }
        public UserResult(Exception error) { Error = error; }
        public T User { get; }
        public Exception Error { get; }
        public bool Succeeded => Error == null;
        object IUserResult.User => User;
    }

    public class UserManager
    {
        static readonly AsyncLocal<ClaimsPrincipal> principal = new AsyncLocal<ClaimsPrincipal>();

        public ClaimsPrincipal GetCurrentPrincipal() => principal.Value;
        public void SetCurrentPrincipal(ClaimsPrincipal value) => principal.Value = value;

        public T FindUserByName<T>(IObjectSpace objectSpace, string userName) where T : PermissionPolicyUser =>
            (T)FindUser(objectSpace, typeof(T), userName);

        public UserResult<T> CreateUser<T>(IObjectSpace objectSpace, string userName, string password, Action<T> customizeUser = null) where T : PermissionPolicyUser
        {
            if (FindUserByName<T>(objectSpace, userName) != null)
                return new UserResult<T>(new ArgumentException($"The user '{userName}' already exists.", nameof(userName)));
            var user = objectSpace.CreateObject<T>();
            user.UserName = userName;
            user.SetPassword(password);
            customizeUser?.Invoke(user);
            return new UserResult<T>(user);
        }

        internal static PermissionPolicyUser FindUser(IObjectSpace objectSpace, Type userType, string userName) =>
            ((IEnumerable)objectSpace.GetObjects(userType)).OfType<PermissionPolicyUser>()
                .FirstOrDefault(u => string.Equals(u.UserName?.Trim(), userName?.Trim(), StringComparison.OrdinalIgnoreCase));
    }
}
