/*
 * Relabels the main window's status bar item that shows the signed-in user's login name so that it
 * shows the user's full name, and lets a double-click on it open that person's Employee record for
 * editing in a new window. The controller attaches to the main window only. It subscribes to
 * TemplateChanged while active and unsubscribes on deactivation. It does its bar work on each
 * template change, because the bar manager is reached through the window's template.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Win;
using DevExpress.ExpressApp.Win.Controls;
using DevExpress.Persistent.Base;
using DevExpress.XtraBars;
using ixvenia.Module.BusinessObjects.CRM;
using System;
using System.Linq;
using ixvenia.Module.BusinessObjects;

namespace ixvenia.Module.Win.Controllers.Global;

public class WinStatusBarFullNameController : WindowController {

    public WinStatusBarFullNameController() {
        TargetWindowType = WindowType.Main;
    }

    protected override void OnActivated() {
        base.OnActivated();
        Window.TemplateChanged += Window_TemplateChanged;
    }

    protected override void OnDeactivated() {
        Window.TemplateChanged -= Window_TemplateChanged;
        base.OnDeactivated();
    }

    private void Window_TemplateChanged(object sender, EventArgs e) {
        // Templates without a bar manager are skipped, and the status bar keeps its default
        // captions.
        if (Window.Template is IBarManagerHolder barManagerHolderTemplate && barManagerHolderTemplate.BarManager != null) {
            BarItem? infoBarItem = null;
            string currentUserName = SecuritySystem.CurrentUserName;
            // The first bar item whose caption contains the current login name is taken as the
            // user info item; e.g. a caption containing "admin" matches login "admin". If no item
            // matches, nothing is changed.
            foreach (BarItem barItem in barManagerHolderTemplate.BarManager.Items) {
                if (barItem.Caption != null && barItem.Caption.Contains(currentUserName)) {
                    infoBarItem = barItem;
                    break;
                }
            }
            if (infoBarItem != null) {
                // This only applies when the current user object is an ApplicationUser. The lambda
                // captures that user, so the double-click opens the record of whoever was signed
                // in at this template change.
                if (SecuritySystem.CurrentUser is ApplicationUser appUser) {
                    infoBarItem.Caption = $"Benutzer: {appUser.FullName}";
                    infoBarItem.PaintStyle = BarItemPaintStyle.CaptionGlyph;
                    infoBarItem.ItemDoubleClick += (s, args) => OpenUserProfile(appUser);
                }
            }
        }
    }

    /// <summary>
    /// Looks up the Employee whose Oid equals the user's Oid in a fresh object space. When it is
    /// found, it is shown as an editable detail view in a new window; otherwise the unused object
    /// space is disposed.
    /// </summary>
    private void OpenUserProfile(ApplicationUser employee) {
        if (employee == null) return;

        // Create a new ObjectSpace to avoid modifying the current context accidentally
        var objectSpace = Application.CreateObjectSpace(typeof(Employee));
        var fullEmployee = objectSpace.GetObjectsQuery<Employee>()
                              .Where(e => e.Oid == employee.Oid)
                              .FirstOrDefault();

        if (fullEmployee != null) {
            // Create a DetailView for the User
            var detailView = Application.CreateDetailView(objectSpace, fullEmployee);
            // Open it in edit mode immediately
            detailView.ViewEditMode = DevExpress.ExpressApp.Editors.ViewEditMode.Edit;

            ShowViewParameters showParams = new ShowViewParameters();
            showParams.CreatedView = detailView;
            showParams.TargetWindow = TargetWindow.NewWindow;
            showParams.Context = TemplateContext.View;
            showParams.CreateAllControllers = true;

            Application.ShowViewStrategy.ShowView(showParams, new ShowViewSource(Window, null));
        } else {
            objectSpace.Dispose();
        }
    }
}
