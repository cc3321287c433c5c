/*
 * Answers which business types dashboards may show. IsTypeVisibleInDashboards asks the
 * VisibleInDashboardsIndicator singleton and gives false when it is absent. GetTypesCaptions reads
 * the application model and maps each class flagged IsVisibleInDashboards to its caption, and its
 * parameterless overload uses the application stored through Initialize.
 */
using System;
using System.Collections.Generic;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.Persistent.Base;
namespace DevExpress.ExpressApp.Dashboards {
    public static class DashboardsVisibleTypesProvider {
        /// <summary>
        /// Held in ValueManager under a fixed key rather than a static field.
        /// </summary>
        public static XafApplication Application {
            get { return ValueManager.GetValueManager<XafApplication>("DashboardsVisibleTypesProvider_XafApplication").Value; }
            set { ValueManager.GetValueManager<XafApplication>("DashboardsVisibleTypesProvider_XafApplication").Value = value; }
        }
        /// <summary>
        /// Keeps the first application assigned; later calls do nothing once Application is
        /// non-null.
        /// </summary>
        public static void Initialize(XafApplication application) {
            if (Application == null) {
                Application = application;
            }
        }
        public static bool IsTypeVisibleInDashboards(ITypeInfo classInfo) {
            bool result = false;
            VisibleInDashboardsIndicator  indicator = VisibleInDashboardsIndicator.Instance;
            if (indicator != null) {
                indicator.GetIsVisibleInDashboards(classInfo, ref result);
            }
            return result;
        }
        public static Dictionary<Type, string> GetTypesCaptions(XafApplication application) {
            var result = new Dictionary<Type, string>();
            IModelBOModel boModel = application.Model.BOModel;
            if (boModel != null) {
                foreach (IModelClass modelClass in boModel) {
                    // Skips classes whose model node lacks the dashboards visibility extension or
                    // has no resolved CLR type; a type met twice keeps the last caption.
                    if (modelClass is IModelClassDashboardsVisibility dashboardsVisibility && dashboardsVisibility.IsVisibleInDashboards
                        && modelClass.TypeInfo != null && modelClass.TypeInfo.Type != null) {
                        result[modelClass.TypeInfo.Type] = modelClass.Caption;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// With Application unset, the overload dereferences null and throws.
        /// </summary>
        public static Dictionary<Type, string> GetTypesCaptions() {
            return GetTypesCaptions(Application);
        }
    }
}
