// Stand-in for the XAF ChangePasswordController / ResetPasswordController with their popup parameters (plain replacement, see README).
using System;
using System.ComponentModel;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl.PermissionPolicy;

namespace DevExpress.ExpressApp.Security
{
    [DomainComponent]
    public class ChangePasswordParameters
    {
        [PasswordPropertyText(true)] public string OldPassword { get; set; }
        [PasswordPropertyText(true)] public string NewPassword { get; set; }
        [PasswordPropertyText(true)] public string ConfirmPassword { get; set; }
    }

    [DomainComponent]
    public class ResetPasswordParameters
    {
        public string Password { get; set; }
    }

    public class CustomChangePasswordEventArgs : HandledEventArgs
    {
        public CustomChangePasswordEventArgs(ChangePasswordParameters parameters) { ChangePasswordParameters = parameters; }
        public ChangePasswordParameters ChangePasswordParameters { get; }
    }

    public class CustomResetPasswordEventArgs : HandledEventArgs
    {
        public CustomResetPasswordEventArgs(ResetPasswordParameters parameters) { ResetPasswordParameters = parameters; }
        public ResetPasswordParameters ResetPasswordParameters { get; }
    }

    public abstract class PasswordControllerBase : ViewController
    {
        protected PopupWindowShowAction CreatePopupAction<TParameters>(string id, string caption, Action<TParameters> execute) where TParameters : new()
        {
            var action = new PopupWindowShowAction(this, id, PredefinedCategory.Edit) { Caption = caption, ImageName = "Action_ResetPassword" };
            action.CustomizePopupWindowParams += (s, e) =>
            {
                e.View = Application.CreateDetailView(Application.CreateObjectSpace(typeof(TParameters)), new TParameters());
                e.DialogController.SaveOnAccept = false;
            };
            action.Execute += (s, e) => execute((TParameters)e.PopupWindowViewCurrentObject);
            return action;
        }
    }

    public class ChangePasswordController : PasswordControllerBase
    {
        public ChangePasswordController()
        {
            TargetViewType = ViewType.DetailView;
            TargetObjectType = typeof(PermissionPolicyUser);
            ChangeMyPasswordAction = CreatePopupAction<ChangePasswordParameters>("ChangePasswordByUser", "Change My Password", ChangePassword);
        }

        public PopupWindowShowAction ChangeMyPasswordAction { get; }
        public event EventHandler<CustomChangePasswordEventArgs> CustomChangePassword;

        protected override void OnActivated()
        {
            base.OnActivated();
            ChangeMyPasswordAction.Active["IsCurrentUser"] = View.CurrentObject != null && SecuritySystem.CurrentUserId != null
                && Equals(ObjectSpace.GetKeyValue(View.CurrentObject), SecuritySystem.CurrentUserId);
        }

        protected virtual void ChangePassword(ChangePasswordParameters parameters)
        {
            var args = new CustomChangePasswordEventArgs(parameters);
            CustomChangePassword?.Invoke(this, args);
            if (args.Handled) return;
            var user = ObjectSpace.GetObject((PermissionPolicyUser)SecuritySystem.CurrentUser);
            // This stub throws fixed German messages here, whereas XAF takes these messages from
            // its localizable resources.
            if (!user.ComparePassword(parameters.OldPassword)) throw new UserFriendlyException("Das alte Passwort ist nicht korrekt.");
            if (parameters.NewPassword != parameters.ConfirmPassword) throw new UserFriendlyException("Das neue Passwort und die Bestätigung stimmen nicht überein.");
            user.SetPassword(parameters.NewPassword);
            user.ChangePasswordOnFirstLogon = false;
            ObjectSpace.CommitChanges();
        }
    }

    public class ResetPasswordController : PasswordControllerBase
    {
        public ResetPasswordController()
        {
            TargetObjectType = typeof(PermissionPolicyUser);
            ResetPasswordAction = CreatePopupAction<ResetPasswordParameters>("ResetPassword", "Reset Password", ResetPassword);
        }

        public PopupWindowShowAction ResetPasswordAction { get; }
        public event EventHandler<CustomResetPasswordEventArgs> CustomResetPassword;

        protected virtual void ResetPassword(ResetPasswordParameters parameters)
        {
            var args = new CustomResetPasswordEventArgs(parameters);
            CustomResetPassword?.Invoke(this, args);
            if (args.Handled || !(View.CurrentObject is PermissionPolicyUser user)) return;
            user.SetPassword(parameters.Password);
            user.ChangePasswordOnFirstLogon = true;
            ObjectSpace.CommitChanges();
        }
    }
}
