/*
 * Adds a Restore Data action to the main window's Tools category. The action opens a popup that
 * lists the DeletedItems of the audit trail storage and restores the rows the user selects.
 * CustomizePopupWindowParams builds a RestoreDataParameters object in its own object space, gives
 * it the storage from QuareRixAuditTrailModule and shows it as a detail view. Execute later reads
 * that same object's Storage and the selection of its DeletedItems list. Restoring goes through an
 * AuditTrailRestoreHelper, which is disposed when the batch ends.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
using QuareRix.AuditTrail.NonPersistent;
using QuareRix.AuditTrail.Utils;
using QuareRix.Module.Attributes;

namespace QuareRix.AuditTrail.Controllers
{
    public class RestoreDataFromAuditTrailController : WindowController
    {
        [ActionLocalization(Caption = "Restore Data")]
        public PopupWindowShowAction RestoreData { get; private set; }

        public RestoreDataFromAuditTrailController()
        {
            // With a Main target window type, the controller and its action activate only in the
            // application's main window, not in popups or detail windows.
            TargetWindowType = WindowType.Main;
            RestoreData = new PopupWindowShowAction(this, nameof(RestoreData), DevExpress.Persistent.Base.PredefinedCategory.Tools);
            RestoreData.CustomizePopupWindowParams += RestoreData_CustomizePopupWindowParams;
            RestoreData.Execute += RestoreData_Execute;
        }

        private void RestoreData_CustomizePopupWindowParams(object sender, CustomizePopupWindowParamsEventArgs e)
        {
            IObjectSpace objectSpace = Application.CreateObjectSpace(typeof(RestoreDataParameters));
            RestoreDataParameters parameters = objectSpace.CreateObject<RestoreDataParameters>();
            // QuareRixAuditTrailModule must be registered in the application, because the
            // null-forgiving operator adds no check of its own.
            parameters.Storage = Application.Modules.FindModule<QuareRixAuditTrailModule>()!.GetAuditTrailStorage(objectSpace);
            e.View = Application.CreateDetailView(objectSpace, parameters);
        }

        private void RestoreData_Execute(object sender, PopupWindowShowActionExecuteEventArgs e)
        {
            using (AuditTrailRestoreHelper restoreHelper = new (((RestoreDataParameters)e.PopupWindowViewCurrentObject).Storage))
            {
                // Only rows selected in the DeletedItems list editor are restored. When none are
                // selected, the loop does nothing, but MarkAsRestored below still runs once.
                foreach (RestoreItemDetails item in ((ListPropertyEditor)((DetailView)e.PopupWindowView).FindItem(nameof(RestoreDataParameters.DeletedItems))).ListView!.SelectedObjects)
                {
                    restoreHelper.RestoreObject(item.AuditTrailItem!);
                }
                restoreHelper.MarkAsRestored();
            }
        }
    }
}
