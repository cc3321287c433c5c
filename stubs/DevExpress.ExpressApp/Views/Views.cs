// Stand-in for DevExpress XAF views: View, DetailView with property editors, ListView over a collection source, ListPropertyEditor with a nested ListView (plain replacement, see README).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Utils;

namespace DevExpress.ExpressApp.Editors
{
    public enum ViewEditMode { View, Edit }

    public class ViewItem
    {
        object currentObject;
        public ViewItem(Type objectType, string id) { ObjectType = objectType; Id = id; }
        public string Id { get; }
        public Type ObjectType { get; }
        public string Caption { get; set; }
        public View View { get; internal set; }
        public object CurrentObject { get => currentObject; set { currentObject = value; OnCurrentObjectChanged(); } }
        protected virtual void OnCurrentObjectChanged() { }
    }

    public class PropertyEditor : ViewItem
    {
        public PropertyEditor(Type objectType, IMemberInfo member) : base(objectType, member.Name)
        {
            MemberInfo = member;
            Caption = member.DisplayName;
            AllowEdit["MemberIsNotReadOnly"] = !member.IsReadOnly || member.IsList;
            var modelDefault = member.FindAttributes<ModelDefaultAttribute>().FirstOrDefault(a => a.PropertyName == "AllowEdit");
            if (modelDefault != null) AllowEdit["ModelDefault"] = bool.TryParse(modelDefault.PropertyValue, out var b) && b;
        }
        public IMemberInfo MemberInfo { get; }
        public string PropertyName => MemberInfo.Name;
        public BoolList AllowEdit { get; } = new BoolList();
        public bool IsEditable => AllowEdit && (View?.AllowEdit ?? true);
        public object PropertyValue { get => MemberInfo.GetValue(CurrentObject); set => MemberInfo.SetValue(CurrentObject, value); }
    }

    public class ListPropertyEditor : PropertyEditor
    {
        ListView listView;
        public ListPropertyEditor(Type objectType, IMemberInfo member) : base(objectType, member) { }

        public ListView ListView
        {
            get
            {
                if (listView == null && View is ObjectView owner)
                {
                    var source = new PropertyCollectionSource(owner.ObjectSpace, MemberInfo.ListElementType ?? typeof(object), CurrentObject, MemberInfo);
                    listView = owner.Application.CreateListView(owner.Id.Replace("_DetailView", "") + "_" + MemberInfo.Name + "_ListView", source, false);
                    listView.AllowEdit["ModelDefault"] = AllowEdit;
                }
                return listView;
            }
        }

        protected override void OnCurrentObjectChanged()
        {
            if (listView?.CollectionSource is PropertyCollectionSource source) source.MasterObject = CurrentObject;
        }
    }

    public abstract class CollectionSourceBase
    {
        protected CollectionSourceBase(IObjectSpace objectSpace, Type objectType)
        {
            ObjectSpace = objectSpace;
            ObjectTypeInfo = XafTypesInfo.Instance.FindTypeInfo(objectType);
        }
        public IObjectSpace ObjectSpace { get; }
        public ITypeInfo ObjectTypeInfo { get; }
        public Dictionary<string, CriteriaOperator> Criteria { get; } = new Dictionary<string, CriteriaOperator>();
        public abstract IList List { get; }
        public event EventHandler<EventArgs> CollectionChanged;
        public virtual void Reload() => CollectionChanged?.Invoke(this, EventArgs.Empty);
        public virtual void Add(object obj) { List.Add(obj); Reload(); }
        public virtual void Remove(object obj) { List.Remove(obj); Reload(); }
    }

    public class CollectionSource : CollectionSourceBase
    {
        List<object> list;
        public CollectionSource(IObjectSpace objectSpace, Type objectType) : base(objectSpace, objectType) { }

        public override IList List => list ??= ObjectSpace.GetObjects(ObjectTypeInfo.Type, CriteriaOperator.And(Criteria.Values.Where(c => !ReferenceEquals(c, null))))
            .Cast<object>().Where(o => !ObjectSpace.IsDeletedObject(o)).ToList();

        public override void Reload() { list = null; base.Reload(); }
        public override void Add(object obj) { if (!List.Contains(obj)) List.Add(obj); base.Reload(); }
        public override void Remove(object obj) { List.Remove(obj); base.Reload(); }
    }

    public class PropertyCollectionSource : CollectionSourceBase
    {
        object master;
        public PropertyCollectionSource(IObjectSpace objectSpace, Type elementType, object masterObject, IMemberInfo memberInfo) : base(objectSpace, elementType)
        {
            master = masterObject;
            MemberInfo = memberInfo;
        }
        public IMemberInfo MemberInfo { get; }
        public object MasterObject { get => master; set { master = value; Reload(); } }

        public override IList List
        {
            get
            {
                var value = MemberInfo.GetValue(master);
                return value as IList ?? (value as IEnumerable)?.Cast<object>().ToList() ?? new List<object>();
            }
        }
    }
}

namespace DevExpress.ExpressApp
{
    public abstract class View
    {
        protected View(string id, XafApplication application, IObjectSpace objectSpace, bool isRoot)
        {
            Id = id;
            Application = application;
            ObjectSpace = objectSpace;
            IsRoot = isRoot;
        }

        public string Id { get; }
        public string Caption { get; set; }
        public bool IsRoot { get; }
        public bool IsClosed { get; private set; }
        public XafApplication Application { get; }
        public IObjectSpace ObjectSpace { get; }
        public IModelView Model { get; set; }
        public BoolList AllowEdit { get; } = new BoolList();
        public BoolList AllowNew { get; } = new BoolList();
        public BoolList AllowDelete { get; } = new BoolList();
        public abstract object CurrentObject { get; set; }
        public abstract IList SelectedObjects { get; }
        public event EventHandler<EventArgs> CurrentObjectChanged;
        public event EventHandler<EventArgs> SelectionChanged;
        public event EventHandler<EventArgs> Closed;

        protected void OnCurrentObjectChanged()
        {
            CurrentObjectChanged?.Invoke(this, EventArgs.Empty);
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        public abstract void Refresh(bool refreshObjectSpace = false);

        /// <summary>
        /// This stub only marks the view closed and raises Closed, whereas XAF's View first raises
        /// a cancelable Closing event.
        /// </summary>
        public void Close()
        {
            if (IsClosed) return;
            IsClosed = true;
            Closed?.Invoke(this, EventArgs.Empty);
        }

        public override string ToString() => Id;
    }

    public abstract class ObjectView : View
    {
        protected ObjectView(string id, XafApplication application, IObjectSpace objectSpace, ITypeInfo objectTypeInfo, bool isRoot)
            : base(id, application, objectSpace, isRoot)
        {
            ObjectTypeInfo = objectTypeInfo;
            Caption = CaptionHelper.GetClassCaption(objectTypeInfo);
        }
        public ITypeInfo ObjectTypeInfo { get; }
    }

    public class DetailView : ObjectView
    {
        object currentObject;
        ViewEditMode viewEditMode = ViewEditMode.Edit;

        public DetailView(string id, IObjectSpace objectSpace, ITypeInfo objectTypeInfo, object obj, XafApplication application, bool isRoot)
            : base(id, application, objectSpace, objectTypeInfo, isRoot)
        {
            foreach (var member in Layout.DetailViewLayout.Arrange(objectTypeInfo.Members).Where(m => m.IsVisible && !Equals(AttributeValues.Find(((XafMemberInfo)m).Property, "VisibleInDetailViewAttribute"), false)))
            {
                ViewItem item = member.IsList ? new ListPropertyEditor(objectTypeInfo.Type, member) : new PropertyEditor(objectTypeInfo.Type, member);
                item.View = this;
                Items.Add(item);
            }
            CurrentObject = obj;
        }

        public List<ViewItem> Items { get; } = new List<ViewItem>();
        public ViewItem FindItem(string id) => Items.FirstOrDefault(i => i.Id == id);
        public IEnumerable<T> GetItems<T>() => Items.OfType<T>();

        public ViewEditMode ViewEditMode
        {
            get => viewEditMode;
            set { viewEditMode = value; AllowEdit["ViewEditMode"] = value == ViewEditMode.Edit; }
        }

        public override object CurrentObject
        {
            get => currentObject;
            set
            {
                currentObject = value;
                foreach (var item in Items) item.CurrentObject = value;
                OnCurrentObjectChanged();
            }
        }

        public override IList SelectedObjects => currentObject == null ? new object[0] : new[] { currentObject };

        public override void Refresh(bool refreshObjectSpace = false)
        {
            var obj = currentObject;
            if (refreshObjectSpace && obj != null)
            {
                var key = ObjectSpace.GetKeyValue(obj);
                bool isNew = ObjectSpace.IsNewObject(obj);
                ObjectSpace.Refresh();
                if (!isNew && key != null) obj = ObjectSpace.GetObjectByKey(ObjectSpace.GetObjectType(obj), key) ?? obj;
            }
            CurrentObject = obj;
        }
    }

    public class ListView : ObjectView
    {
        List<object> selected = new List<object>();

        public ListView(string id, CollectionSourceBase collectionSource, XafApplication application, bool isRoot)
            : base(id, application, collectionSource.ObjectSpace, collectionSource.ObjectTypeInfo, isRoot)
        {
            CollectionSource = collectionSource;
        }

        public CollectionSourceBase CollectionSource { get; }
        public override object CurrentObject { get => selected.FirstOrDefault(); set => SelectObjects(value == null ? new object[0] : new[] { value }); }
        public override IList SelectedObjects => selected.ToList();

        public void SelectObjects(IEnumerable objects)
        {
            selected = objects.Cast<object>().ToList();
            OnCurrentObjectChanged();
        }

        public override void Refresh(bool refreshObjectSpace = false)
        {
            if (refreshObjectSpace) ObjectSpace.Refresh();
            CollectionSource.Reload();
            selected = selected.Select(o => ObjectSpace.GetObject(o)).Where(o => o != null && CollectionSource.List.Contains(o)).ToList();
            OnCurrentObjectChanged();
        }
    }
}

namespace DevExpress.ExpressApp.Layout
{
    // Layout of a detail view: items follow the members' [Index] (layout order) attribute, then declaration order.
    public static class DetailViewLayout
    {
        public static IEnumerable<IMemberInfo> Arrange(IEnumerable<IMemberInfo> members) =>
            members.Select((m, i) => new { m, i, order = AttributeValues.Find(((XafMemberInfo)m).Property, "IndexAttribute") as int? ?? int.MaxValue })
                .OrderBy(x => x.order).ThenBy(x => x.i).Select(x => x.m);
    }
}
