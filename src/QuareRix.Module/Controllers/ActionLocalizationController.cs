/*
 * Runs on each view activation and checks every controller in the frame through reflection.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using QuareRix.Module.Attributes;
using System.Reflection;

namespace QuareRix.Module.Controllers
{
    // Sets the caption of every action property marked with [ActionLocalization] in the frame's controllers.
    public class ActionLocalizationController : ViewController
    {
        protected override void OnActivated()
        {
            base.OnActivated();
            foreach (Controller controller in Frame.Controllers)
            {
                // GetProperties without binding flags returns public properties only. Action
                // properties with private setters are still found through their public getters.
                foreach (PropertyInfo property in controller.GetType().GetProperties())
                {
                    // Attributes without a Caption, and properties whose value is not an
                    // ActionBase, are skipped and keep their existing caption.
                    if (property.GetCustomAttribute<ActionLocalizationAttribute>() is { Caption: not null } attribute
                        && property.GetValue(controller) is ActionBase action)
                    {
                        action.Caption = attribute.Caption;
                    }
                }
            }
        }
    }
}
