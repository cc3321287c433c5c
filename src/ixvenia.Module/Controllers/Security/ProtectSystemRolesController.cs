/*
 * Stops the renaming of existing roles whose stored name is "Mitarbeiter", "Benutzer" or
 * "Administrators". In detail views the Name editor is disabled for these roles, and any save in
 * this view's ObjectSpace that would change such a name throws. The stored name is read from a
 * separate object space, so pending edits in the current one cannot hide the original value.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Editors;
using DevExpress.Persistent.BaseImpl.PermissionPolicy;
using System;

namespace ixvenia.Module.Controllers.Security;

/// <summary>
/// Zaštita sistemskih uloga: blokira promjenu naziva postojećih rola.
/// </summary>
public class ProtectSystemRolesController : ObjectViewController<ObjectView, PermissionPolicyRole>
{
    // Lista sistemskih rola koje se ne smiju preimenovati radi integriteta logike
    private readonly string[] _protectedRoles = { "Mitarbeiter", "Benutzer", "Administrators" };

    protected override void OnActivated()
    {
        base.OnActivated();
        // Pratimo spremanje objekata i promjene pogleda
        ObjectSpace.ObjectSaving += ObjectSpace_ObjectSaving;

        // Only detail views get the read-only editor; list views rely on the save check alone.
        if (View is DetailView detailView)
        {
            detailView.CurrentObjectChanged += DetailView_CurrentObjectChanged;
            UpdateEditorState(detailView);
        }
    }

    protected override void OnDeactivated()
    {
        ObjectSpace.ObjectSaving -= ObjectSpace_ObjectSaving;

        if (View is DetailView detailView)
        {
            detailView.CurrentObjectChanged -= DetailView_CurrentObjectChanged;
        }

        base.OnDeactivated();
    }

    private void DetailView_CurrentObjectChanged(object sender, EventArgs e)
    {
        UpdateEditorState((DetailView)sender);
    }

    private string GetOriginalRoleName(PermissionPolicyRole role)
    {
        if (ObjectSpace.IsNewObject(role)) return role.Name;

        using (IObjectSpace testObjectSpace = Application.CreateObjectSpace<PermissionPolicyRole>())
        {
            // The fresh object space loads the persisted row by key and returns its committed
            // Name, or null if the row is not found.
            return testObjectSpace.GetObjectByKey<PermissionPolicyRole>(ObjectSpace.GetKeyValue(role))?.Name;
        }
    }

    private void UpdateEditorState(DetailView detailView)
    {
        if (detailView.CurrentObject is PermissionPolicyRole role)
        {
            string originalName = GetOriginalRoleName(role);
            // New roles are never protected, even when named "Administrators". The array Contains
            // is case-sensitive, so "administrators" does not match.
            bool isProtected = !ObjectSpace.IsNewObject(role) && _protectedRoles.Contains(originalName);

            if (detailView.FindItem("Name") is PropertyEditor nameEditor)
            {
                nameEditor.AllowEdit["ProtectedSystemRole"] = !isProtected;
            }
        }
    }

    private void ObjectSpace_ObjectSaving(object sender, ObjectManipulatingEventArgs e)
    {
        if (e.Object is PermissionPolicyRole role && !ObjectSpace.IsNewObject(role))
        {
            string originalName = GetOriginalRoleName(role);

            // Example: a stored "Benutzer" renamed to "Users" throws. A stored "Sales" may be
            // renamed freely, including to a protected name.
            if (!string.IsNullOrEmpty(originalName) && originalName != role.Name)
            {
                if (_protectedRoles.Contains(originalName))
                {
                    throw new UserFriendlyException($"Zabranjeno je mijenjati naziv sistemske uloge '{originalName}'. Njezin naziv je ključan za rad sustava.");
                }
            }
        }
    }
}
