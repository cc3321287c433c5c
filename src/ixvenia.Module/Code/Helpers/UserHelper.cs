/*
 * Loads the signed-in user as an ApplicationUser in the given session by
 * SecuritySystem.CurrentUserId, or returns null when nobody is signed in.
 */
using DevExpress.ExpressApp;
using DevExpress.Xpo;
using ixvenia.Module.BusinessObjects;

namespace ixvenia.Module.Code.Helpers
{
    public static class UserHelper
    {
        public static ApplicationUser GetCurrentUser(Session session)
        {
            object userId = SecuritySystem.CurrentUserId;
            return userId == null ? null : session.GetObjectByKey<ApplicationUser>(userId);
        }
    }
}
