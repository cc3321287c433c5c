/*
 * XPO user class that adds a full name, the date of the last password change and an aggregated
 * collection of external login records to PermissionPolicyUser.
 */
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.BaseImpl.PermissionPolicy;
using DevExpress.Xpo;
using System;
using System.ComponentModel;

namespace ixvenia.Module.BusinessObjects
{
    /// <summary>
    /// ParentTable mapping stores these fields in the PermissionPolicyUser table rather than in a
    /// separate table for this class.
    /// </summary>
    [MapInheritance(MapInheritanceType.ParentTable)]
    [XafDisplayName("Benutzer"), DefaultProperty(nameof(UserName))]
    public class ApplicationUser : PermissionPolicyUser
    {
        public ApplicationUser(Session session) : base(session) { }

        string _FullName;
        [XafDisplayName("Vollständiger Name")]
        public string FullName
        {
            get => _FullName;
            set => SetPropertyValue(nameof(FullName), ref _FullName, value);
        }

        DateTime? _LastPasswordChangeDate;
        [XafDisplayName("Letzte Passwortänderung")]
        public DateTime? LastPasswordChangeDate
        {
            get => _LastPasswordChangeDate;
            set => SetPropertyValue(nameof(LastPasswordChangeDate), ref _LastPasswordChangeDate, value);
        }

        /// <summary>
        /// Aggregated makes the login records part of the user, so they are saved and deleted with
        /// it, and Browsable(false) hides the collection from the UI. The association name must
        /// match the one on ApplicationUserLoginInfo.User exactly.
        /// </summary>
        [Browsable(false)]
        [Association("User-LoginInfo"), Aggregated]
        public XPCollection<ApplicationUserLoginInfo> LoginInfo => GetCollection<ApplicationUserLoginInfo>(nameof(LoginInfo));
    }
}
