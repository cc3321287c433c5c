// Stand-in for DevExpress.ExpressApp.Dashboards: DashboardsModule, IDashboardData, model visibility and its indicator (plain replacement, see README).
using System;
using System.Collections.Generic;
using DevExpress.ExpressApp.Model;
using DevExpress.Persistent.BaseImpl;

namespace DevExpress.ExpressApp.Dashboards {
    public sealed class DashboardsModule : ModuleBase {
        public static DashboardDataProvider DataProvider { get; set; } = new DashboardDataProvider();
        // Set from the Win builder option DashboardDataType (AddDashboards) before Setup; the exported storage type.
        public Type DashboardDataType { get; set; } = typeof(DashboardData);

        public DashboardsModule() {
            RequiredModuleTypes.Add(typeof(SystemModule.SystemModule));
        }
        protected override IEnumerable<Type> GetDeclaredExportedTypes() {
            return DashboardDataType == null ? Type.EmptyTypes : new[] { DashboardDataType };
        }
        public override void ExtendModelInterfaces(ModelInterfaceExtenders extenders) {
            base.ExtendModelInterfaces(extenders);
            extenders.Add<IModelClass, IModelClassDashboardsVisibility>();
        }
        public override void Setup(XafApplication application) {
            base.Setup(application);
            DataProvider.ContextApplication = application;
            GetEnumCaptionOperator.Register();
            DashboardsVisibleTypesProvider.Initialize(application);
            application.SetupComplete += (s, e) => {
                foreach (IModelClass modelClass in application.Model.BOModel) {
                    bool visible = false;
                    VisibleInDashboardsIndicator.Instance.GetIsVisibleInDashboards(modelClass.TypeInfo, ref visible);
                    ((IModelClassDashboardsVisibility)modelClass).IsVisibleInDashboards = visible;
                }
            };
        }
    }

    public interface IModelClassDashboardsVisibility {
        bool IsVisibleInDashboards { get; set; }
    }

    public interface IDashboardData {
        string Title { get; set; }
        string Content { get; set; }
        bool SynchronizeTitle { get; set; }
    }

    public class VisibleInDashboardsIndicator {
        public static VisibleInDashboardsIndicator Instance { get; set; } = new VisibleInDashboardsIndicator();
        public virtual void GetIsVisibleInDashboards(DC.ITypeInfo typeInfo, ref bool result) {
            result = typeInfo != null && typeInfo.IsPersistent && typeInfo.IsVisible && !typeInfo.IsAbstract;
        }
    }
}
