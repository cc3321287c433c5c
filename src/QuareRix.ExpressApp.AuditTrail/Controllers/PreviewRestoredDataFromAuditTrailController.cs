/*
 * Builds a read-only preview of what restoring the selected deleted items would bring back, shown
 * in a popup opened from the restore-parameters detail view. On popup setup it restores each
 * selected item through AuditTrailRestoreHelper in a separate object space that nothing here
 * commits, and collects every object the helper brought back, including cascaded ones. It then
 * rolls back the current view's object space. Finally it shows the collected names and type
 * captions in a detail view of RestoredObjectsParameters, whose popup does not save on accept.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
using QuareRix.AuditTrail.Interfaces;
using QuareRix.AuditTrail.NonPersistent;
using QuareRix.AuditTrail.Utils;
using System;
using QuareRix.Module.Attributes;

namespace QuareRix.AuditTrail.Controllers
{
	public class PreviewRestoredDataFromAuditTrailController : ObjectViewController<DetailView, RestoreDataParameters>
	{
        [ActionLocalization(Caption = "Preview")]
        public PopupWindowShowAction PreviewRestoredData { get; private set; }

        public PreviewRestoredDataFromAuditTrailController()
        {
            // The popup's content is built lazily by the handler below each time the action runs.
            PreviewRestoredData = new PopupWindowShowAction(this, nameof(PreviewRestoredData), DevExpress.Persistent.Base.PredefinedCategory.Edit);
            PreviewRestoredData.CustomizePopupWindowParams += PreviewRestoredData_CustomizePopupWindowParams;
        }

        private void PreviewRestoredData_CustomizePopupWindowParams(object sender, CustomizePopupWindowParamsEventArgs e)
        {
            // Without a DeletedItems list editor no view is assigned, so there is nothing to
            // preview.
            if (View.FindItem("DeletedItems") is ListPropertyEditor deletedItemsEditor)
            {
                IObjectSpace objectSpace = Application.CreateObjectSpace();
                RestoredObjectsParameters parameters = new();
                var module = Application.Modules.FindModule<QuareRixAuditTrailModule>();
                // The storage works on the fresh object space, so restore changes stay out of the
                // view's own object space, and disposing the helper at the end of the block also
                // disposes the storage.
                using (AuditTrailRestoreHelper restoreHelper = new (module!.GetAuditTrailStorage(objectSpace)))
                {
                    // Only rows the user selected are restored; the helper skips objects it has
                    // already restored, so duplicates cost nothing.
                    foreach (RestoreItemDetails item in deletedItemsEditor.ListView!.SelectedObjects)
                    {
                        restoreHelper.RestoreObject(item.AuditTrailItem!);
                    }
                    // RestoredObjects also holds owners, collection items and aggregated objects
                    // pulled in by the cascade, not just the selected rows.
                    foreach(object restoredObject in restoreHelper.RestoredObjects)
                    {
                        parameters.ObjectsToRestore.Add(new RestoredObjectDetails
                        {
                            Name = DevExpress.ExpressApp.Utils.CaptionHelper.GetDisplayText(restoredObject),
                            Type = DevExpress.ExpressApp.Utils.CaptionHelper.GetClassCaption(XafTypesInfo.Instance.FindTypeInfo(restoredObject.GetType()).Type.FullName!)
                        });
                    }
                    // Discards pending changes in the parameters view before the preview opens.
                    View.ObjectSpace.Rollback();
                    IObjectSpace os = Application.CreateObjectSpace(typeof(RestoredObjectsParameters));

                    e.View = Application.CreateDetailView(os, parameters);
                    // The preview only reports; accepting it must not save the object space.
                    e.DialogController.SaveOnAccept = false;
                }
            }
        }
    }
}
