/*
 * Adds a View Audit Trail action to object views that shows the current object's audit records in
 * a popup. OnActivated enables the action only for persistent object types. On each popup request,
 * the controller gets storage for the view's object space from QuareRixAuditTrailModule and wraps
 * every record in an AuditDataRecordView. It then shows them in an AuditTrailDetails detail view
 * built in a separate object space.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Utils;
using QuareRix.AuditTrail.Interfaces;
using QuareRix.AuditTrail.NonPersistent;
using QuareRix.Module.Attributes;
using System.Linq;

namespace QuareRix.AuditTrail.Controllers
{
    public class ViewAuditTrailController : ViewController<ObjectView>
    {
        [ActionLocalization(Caption = "View Audit Trail")]
        public PopupWindowShowAction ViewAuditTrail { get; private set; }

        public ViewAuditTrailController()
        {
            ViewAuditTrail = new PopupWindowShowAction(this, nameof(ViewAuditTrail), DevExpress.Persistent.Base.PredefinedCategory.View);
            ViewAuditTrail.CustomizePopupWindowParams += ViewAuditTrail_CustomizePopupWindowParams;
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            // The "IsPersistent" key turns the action off for non-persistent object types. Other
            // keys in the Active list can still hide it independently.
            ViewAuditTrail.Active["IsPersistent"] = View.ObjectTypeInfo.IsPersistent;
        }

        private void ViewAuditTrail_CustomizePopupWindowParams(object sender, CustomizePopupWindowParamsEventArgs e)
        {
            // The storage is disposed when this block ends, so ToList reads all records into
            // memory first. A lazy Select would be enumerated only after disposal.
            using (IAuditTrailStorage storage = Application.Modules.FindModule<QuareRixAuditTrailModule>()!.GetAuditTrailStorage(ObjectSpace))
            {
                AuditTrailDetails details = new()
                {
                    Name = CaptionHelper.GetDisplayText(View.CurrentObject),
                    AuditTrail = storage.GetAuditTrail(View.CurrentObject).Select(x => new AuditDataRecordView { Implementation = x }).ToList()
                };
                e.View = Application.CreateDetailView(Application.CreateObjectSpace(typeof(AuditTrailDetails)), details);
                // Accepting the popup only closes it and commits nothing.
                e.DialogController.SaveOnAccept = false;
            }
        }
    }
}
