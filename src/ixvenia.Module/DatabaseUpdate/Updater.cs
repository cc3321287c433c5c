/*
 * Runs after each schema update to make sure two security roles exist: a restricted default role
 * and an administrative role. Each is created only when no role with that name is found. Both
 * helpers add objects to the shared ObjectSpace without committing, and one commit at the end
 * saves them. Existing roles are returned untouched, so changing the permissions below does not
 * update roles that are already stored.
 */
using Microsoft.Extensions.DependencyInjection;
using ixvenia.Module.BusinessObjects;

namespace ixvenia.Module.DatabaseUpdate;

public class Updater : ModuleUpdater
{
    public Updater(IObjectSpace objectSpace, Version currentDBVersion) :
        base(objectSpace, currentDBVersion)
    {
    }

    public override void UpdateDatabaseAfterUpdateSchema()
    {
        base.UpdateDatabaseAfterUpdateSchema();

        CreateDefaultRole();
        CreateAdminRole();

        // This single commit saves whatever either helper created; without it the new roles would
        // be discarded.
        ObjectSpace.CommitChanges();
    }

    public override void UpdateDatabaseBeforeUpdateSchema()
    {
        base.UpdateDatabaseBeforeUpdateSchema();
    }

    private PermissionPolicyRole CreateAdminRole()
    {
        PermissionPolicyRole administrationRole = ObjectSpace.FirstOrDefault<PermissionPolicyRole>(r => r.Name == "Administrators");
        if (administrationRole == null)
        {
            administrationRole = ObjectSpace.CreateObject<PermissionPolicyRole>();
            administrationRole.Name = "Administrators";
            // IsAdministrative gives the role full access, so no individual permissions are added.
            administrationRole.IsAdministrative = true;
        }
        return administrationRole;
    }

    private PermissionPolicyRole CreateDefaultRole()
    {
        PermissionPolicyRole defaultRole = ObjectSpace.FirstOrDefault<PermissionPolicyRole>(role => role.Name == "Default");
        if (defaultRole == null)
        {
            defaultRole = ObjectSpace.CreateObject<PermissionPolicyRole>();
            defaultRole.Name = "Default";
            // Users may read only their own ApplicationUser record, matched by Oid against the
            // logged-on user's id.
            defaultRole.AddObjectPermissionFromLambda<ApplicationUser>(SecurityOperations.Read, cm => cm.Oid == (Guid)CurrentUserIdOperator.CurrentUserId(), DevExpress.Persistent.Base.SecurityPermissionState.Allow);
            defaultRole.AddNavigationPermission(@"Application/NavigationItems/Items/Default/Items/MyDetails", DevExpress.Persistent.Base.SecurityPermissionState.Allow);
            // Through this role a user may write only these two password members of their own
            // record.
            defaultRole.AddMemberPermissionFromLambda<ApplicationUser>(SecurityOperations.Write, "ChangePasswordOnFirstLogon", cm => cm.Oid == (Guid)CurrentUserIdOperator.CurrentUserId(), DevExpress.Persistent.Base.SecurityPermissionState.Allow);
            defaultRole.AddMemberPermissionFromLambda<ApplicationUser>(SecurityOperations.Write, "StoredPassword", cm => cm.Oid == (Guid)CurrentUserIdOperator.CurrentUserId(), DevExpress.Persistent.Base.SecurityPermissionState.Allow);
            // Reading role objects of any kind is denied.
            defaultRole.AddTypePermissionsRecursively<DevExpress.Persistent.BaseImpl.PermissionPolicy.PermissionPolicyRole>(SecurityOperations.Read, DevExpress.Persistent.Base.SecurityPermissionState.Deny);
            // Per-user model differences are readable and writable only when UserId equals the
            // current user's id as text; aspects are checked through their Owner.
            defaultRole.AddObjectPermission<DevExpress.Persistent.BaseImpl.ModelDifference>(DevExpress.Persistent.Base.SecurityOperations.ReadWriteAccess,
                "UserId = ToStr(CurrentUserId())", DevExpress.Persistent.Base.SecurityPermissionState.Allow);
            defaultRole.AddObjectPermission<DevExpress.Persistent.BaseImpl.ModelDifferenceAspect>(DevExpress.Persistent.Base.SecurityOperations.ReadWriteAccess,
                "Owner.UserId = ToStr(CurrentUserId())", DevExpress.Persistent.Base.SecurityPermissionState.Allow);
            // Create is allowed on model differences and their aspects, so new customization
            // records can be stored.
            defaultRole.AddTypePermissionsRecursively<DevExpress.Persistent.BaseImpl.ModelDifference>(SecurityOperations.Create, DevExpress.Persistent.Base.SecurityPermissionState.Allow);
            defaultRole.AddTypePermissionsRecursively<DevExpress.Persistent.BaseImpl.ModelDifferenceAspect>(SecurityOperations.Create, DevExpress.Persistent.Base.SecurityPermissionState.Allow);
            // Audit entries are denied at type level, and the object rule below then allows
            // reading only entries whose UserId equals the current user's id.
            defaultRole.AddTypePermission<DevExpress.Persistent.BaseImpl.AuditDataItemPersistent>(SecurityOperations.Read, DevExpress.Persistent.Base.SecurityPermissionState.Deny);
            defaultRole.AddObjectPermissionFromLambda<DevExpress.Persistent.BaseImpl.AuditDataItemPersistent>(SecurityOperations.Read,
                a => a.UserId == CurrentUserIdOperator.CurrentUserId().ToString(), DevExpress.Persistent.Base.SecurityPermissionState.Allow);
            // Weak references to audited objects are readable.
            defaultRole.AddTypePermission<DevExpress.Persistent.BaseImpl.AuditedObjectWeakReference>(SecurityOperations.Read, DevExpress.Persistent.Base.SecurityPermissionState.Allow);
        }
        return defaultRole;
    }
}
