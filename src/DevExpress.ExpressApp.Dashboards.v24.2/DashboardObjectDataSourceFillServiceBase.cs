/*
 * Base fill service that builds data for a DashboardObjectDataSource whose DataSource is a Type.
 * GetData reuses or creates an object space that knows the type, disposes any storage recorded
 * earlier for that type, asks the subclass's CreateDataSource for the result and records it once
 * the dashboard invokes DataSourceStorageCreated. Object spaces and recorded data sources live
 * until Dispose, which runs when the owner disposes the service or, if AllowObjectSpaceDisposing
 * is set, when a subscribed data source is disposed. DashboardViewDataSourceFillService builds the
 * result as a data view.
 */
using System;
using System.Collections.Generic;
using DevExpress.ExpressApp.Utils;
namespace DevExpress.ExpressApp.Dashboards {
    public abstract class DashboardObjectDataSourceFillServiceBase : DevExpress.DashboardCommon.IObjectDataSourceCustomFillService, IDisposable {
        /// <summary>
        /// Shared by all types this service handles; GetObjectSpace takes the first one that knows
        /// a type.
        /// </summary>
        private List<IObjectSpace> createdObjectSpaces = new List<IObjectSpace>();
        /// <summary>
        /// Last recorded result per target type, kept so the next GetData for that type and Dispose
        /// can release it.
        /// </summary>
        private Dictionary<Type, object> createdDataSources = new Dictionary<Type, object>();
        private bool allowObjectSpaceDisposing;
        #region IObjectDataSourceCustomFillService Members
        protected abstract object CreateDataSource(IObjectSpace objectSpace, Type targetType, DevExpress.DashboardCommon.ObjectDataSourceFillParameters fillParameters);
        protected virtual void OnDataSourceStorageCreated(IObjectSpace objectSpace) { }
        /// <summary>
        /// Old storage for the type is disposed before the new result is created; a result whose
        /// callback is never invoked is not recorded and so is not disposed by this service.
        /// </summary>
        public object GetData(DevExpress.DashboardCommon.DashboardObjectDataSource dataSource, DevExpress.DashboardCommon.ObjectDataSourceFillParameters fillParameters) {
            SubscribeDataSourceDisposed(dataSource);
            // A DataSource that is not a Type gives null, and the dictionary lookup in the next
            // step then throws.
            var targetType = dataSource.DataSource as Type;
            DisposeDataSourceStorage(targetType);
            var objectSpace = GetObjectSpace(targetType);
            // Caches enum descriptors for the type's visible members so the GetEnumCaption
            // function can caption their values.
            GetEnumCaptionOperator.RegisterEnums(objectSpace.TypesInfo.FindTypeInfo(targetType));
            var result = CreateDataSource(objectSpace, targetType, fillParameters);
            ForceLoad(result);
            // The lambda captures this call's result and object space; the result becomes the
            // tracked storage for targetType only when the dashboard invokes it.
            fillParameters.DataSourceStorageCreated = () => {
                createdDataSources[targetType] = result;
                OnDataSourceStorageCreated(objectSpace);
            };
            return result;
        }
        #endregion
        /// <summary>
        /// A missing entry leaves result null and nothing is disposed; the entry itself stays until
        /// replaced or cleared.
        /// </summary>
        void DisposeDataSourceStorage(Type dataSource) {
            object result;
            createdDataSources.TryGetValue(dataSource, out result);
            (result as IDisposable)?.Dispose();
        }
        /// <summary>
        /// Null criteria pass through; otherwise the NoWrapVisitor rewrites the criteria before the
        /// object space receives it.
        /// </summary>
        protected DevExpress.Data.Filtering.CriteriaOperator RemoveWrappers(DevExpress.Data.Filtering.CriteriaOperator criteria) {
            if (criteria == null) {
                return criteria;
            }
            var result = new DevExpress.DataAccess.ObjectBinding.ObjectDataSource.NoWrapVisitor();
            return criteria.Accept(result);
        }
        /// <summary>
        /// Example: after a space is created for type A, a request for type B reuses it if
        /// IsKnownType(B) is true; otherwise a second space is created and added to the list.
        /// </summary>
        protected IObjectSpace GetObjectSpace(Type objectType) {
            Guard.ArgumentNotNull(objectType, "objectType");
            IObjectSpace result = null;
            foreach (IObjectSpace objectSpace in createdObjectSpaces) {
                if (objectSpace.IsKnownType(objectType)) {
                    result = objectSpace;
                    break;
                }
            }
            if (result == null) {
                result = CreateObjectSpace(objectType);
                createdObjectSpaces.Add(result);
            }
            return result;
        }
        /// <summary>
        /// Delegates to the module-wide data provider, whose CreateObjectSpace throws for types
        /// outside the business model.
        /// </summary>
        protected virtual IObjectSpace CreateObjectSpace(Type objectType) {
            return DashboardsModule.DataProvider.CreateObjectSpace(objectType);
        }
        /// <summary>
        /// Data sources are disposed before the object spaces they came from, and both collections
        /// are cleared, so a later GetData starts with none cached.
        /// </summary>
        public virtual void Dispose() {
            foreach (object createdDataSource in createdDataSources.Values) {
                (createdDataSource as IDisposable)?.Dispose();
            }
            createdDataSources.Clear();
            foreach (IObjectSpace objectSpace in createdObjectSpaces) {
                objectSpace.Dispose();
            }
            createdObjectSpaces.Clear();
        }
        /// <summary>
        /// Refreshes each cached object space; recorded data sources are not rebuilt here.
        /// </summary>
        public virtual void Refresh() {
            foreach (IObjectSpace objectSpace in createdObjectSpaces) {
                objectSpace.Refresh();
            }
        }
        /// <summary>
        /// Obtains an enumerator from an enumerable result without advancing it.
        /// </summary>
        void ForceLoad(object result) {
            (result as System.Collections.IEnumerable)?.GetEnumerator();
        }
        void SubscribeDataSourceDisposed(DevExpress.DashboardCommon.DashboardObjectDataSource dataSource) {
            // Removing first keeps the handler attached once even when GetData runs repeatedly for
            // the same data source.
            dataSource.Disposed -= DataSource_Disposed;
            dataSource.Disposed += DataSource_Disposed;
        }
        /// <summary>
        /// Disposes every object space and data source of this service, not only those for the
        /// disposed source.
        /// </summary>
        void DataSource_Disposed(object sender, EventArgs e) {
            if (AllowObjectSpaceDisposing) {
                Dispose();
            }
        }
        public bool AllowObjectSpaceDisposing {
            get { return allowObjectSpaceDisposing; }
            set { allowObjectSpaceDisposing = value; }
        }
    }
    public class DashboardViewDataSourceFillService : DashboardObjectDataSourceFillServiceBase {
        #region implemented abstract members of DashboardObjectDataSourceFillServiceBase
        /// <summary>
        /// Returns null when either argument is null. Each requested field becomes a
        /// DataViewExpression pairing the field name with its view expression.
        /// </summary>
        protected override object CreateDataSource(IObjectSpace objectSpace, Type targetType, DevExpress.DashboardCommon.ObjectDataSourceFillParameters fillParameters) {
            object result = null;
            if (objectSpace != null && targetType != null) {
                List<DataViewExpression> properties = new List<DataViewExpression>();
                DevExpress.ExpressApp.DC.ITypeInfo typeInfo = objectSpace.TypesInfo.FindTypeInfo(targetType);
                foreach(string fieldName in fillParameters.DataFields) {
                    properties.Add(new DataViewExpression(fieldName, CalcViewFieldName(fieldName, typeInfo)));
                }
                result = objectSpace.CreateDataView(targetType, properties, RemoveWrappers(fillParameters.FilterExpression), null);
            }
            return result;
        }
        /// <summary>
        /// Example: a field Photo whose member type carries MediaDataObjectAttribute becomes
        /// "Photo." followed by the attribute's MediaDataDataViewBindingProperty; other fields,
        /// unknown members or a null typeInfo keep the plain name.
        /// </summary>
        private string CalcViewFieldName(string fieldName, DevExpress.ExpressApp.DC.ITypeInfo typeInfo) {
            string viewFieldName  = fieldName;
            if (typeInfo != null) {
                var memberInfo = typeInfo.FindMember(viewFieldName);
                DevExpress.Persistent.Base.MediaDataObjectAttribute attr = memberInfo != null ? memberInfo.MemberTypeInfo.FindAttribute<DevExpress.Persistent.Base.MediaDataObjectAttribute>() : null;
                if (attr != null) {
                    viewFieldName = memberInfo.Name + '.' + attr.MediaDataDataViewBindingProperty;
                }
            }
            return viewFieldName;
        }
        #endregion
    }
}
