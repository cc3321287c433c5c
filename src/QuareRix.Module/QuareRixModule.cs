/*
 * XAF module that only declares a dependency on the built-in SystemModule.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.SystemModule;

namespace QuareRix.Module
{
    public sealed class QuareRixModule : ModuleBase
    {
        public QuareRixModule()
        {
            RequiredModuleTypes.Add(typeof(SystemModule));
        }
    }
}
