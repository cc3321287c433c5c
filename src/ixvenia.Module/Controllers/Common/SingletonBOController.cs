/*
 * Hooks navigation in the main window. OnActivated subscribes to ShowNavigationItemController and
 * OnDeactivated unsubscribes, so the handler is attached only while the controller is active.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.SystemModule;
using ixvenia.Module.Code.Attributes;

namespace ixvenia.Module.Controllers.Common;

// Öffnet für [SingletonBO]-Typen aus der Navigation direkt die Detailansicht des einen Objekts.
public class SingletonBOController : WindowController
{
    public SingletonBOController() => TargetWindowType = WindowType.Main;

    protected override void OnActivated()
    {
        base.OnActivated();
        Frame.GetController<ShowNavigationItemController>().CustomShowNavigationItem += OnCustomShowNavigationItem;
    }

    protected override void OnDeactivated()
    {
        Frame.GetController<ShowNavigationItemController>().CustomShowNavigationItem -= OnCustomShowNavigationItem;
        base.OnDeactivated();
    }

    private void OnCustomShowNavigationItem(object sender, CustomShowNavigationItemEventArgs e)
    {
        // Inherited attributes count, so subclasses of a marked class are handled too. Other
        // navigation items fall through to the default behavior.
        if (e.ObjectType == null || !e.ObjectType.IsDefined(typeof(SingletonBOAttribute), true)) return;
        IObjectSpace objectSpace = Application.CreateObjectSpace(e.ObjectType);
        // Each marked type needs a public static GetInstance(IObjectSpace). The instance comes
        // from the same new object space that the detail view is built on.
        object instance = e.ObjectType.GetMethod("GetInstance", new[] { typeof(IObjectSpace) }).Invoke(null, new object[] { objectSpace });
        e.ShowViewParameters.CreatedView = Application.CreateDetailView(objectSpace, instance);
        // Setting Handled keeps the default list view from being shown.
        e.Handled = true;
    }
}
