// Stand-in for the DevExpress XAF application model: node interfaces, extenders, nodes emitted at run time over a value dictionary, differences store (plain replacement, see README).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Xml.Linq;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.SystemModule;

namespace DevExpress.ExpressApp.Model
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Interface, AllowMultiple = true, Inherited = true)]
    public class ModelDefaultAttribute : Attribute
    {
        public ModelDefaultAttribute(string propertyName, string propertyValue) { PropertyName = propertyName; PropertyValue = propertyValue; }
        public string PropertyName { get; }
        public string PropertyValue { get; }
    }

    public interface IModelNode
    {
        IModelNode Parent { get; }
        IModelApplication Application { get; }
    }

    public interface IModelApplication : IModelNode
    {
        string Title { get; set; }
        string PreferredLanguage { get; set; }
        IModelOptions Options { get; set; }
        IModelBOModel BOModel { get; set; }
        IModelViews Views { get; set; }
        IModelRootNavigationItems NavigationItems { get; set; }
    }

    public interface IModelOptions : IModelNode { }

    public interface IModelClass : IModelNode
    {
        string Name { get; set; }
        ITypeInfo TypeInfo { get; set; }
        string Caption { get; set; }
        string ImageName { get; set; }
        IModelDetailView DefaultDetailView { get; set; }
        IModelListView DefaultListView { get; set; }
    }

    public interface IModelBOModel : IModelNode, IEnumerable<IModelClass>
    {
        IModelClass this[string name] { get; }
        IModelClass GetClass(Type type);
    }

    public interface IModelView : IModelNode
    {
        string Id { get; set; }
        string Caption { get; set; }
        string ImageName { get; set; }
    }

    public interface IModelObjectView : IModelView
    {
        IModelClass ModelClass { get; set; }
        [DefaultValue(true)] bool AllowEdit { get; set; }
        [DefaultValue(true)] bool AllowNew { get; set; }
        [DefaultValue(true)] bool AllowDelete { get; set; }
    }

    public interface IModelDetailView : IModelObjectView { }

    public interface IModelListView : IModelObjectView
    {
        IModelDetailView DetailView { get; set; }
    }

    public interface IModelViews : IModelNode, IEnumerable<IModelView>
    {
        IModelView this[string id] { get; }
    }

    public class ModelInterfaceExtenders
    {
        readonly List<KeyValuePair<Type, Type>> items = new List<KeyValuePair<Type, Type>>();
        public void Add<TExtendedInterface, TExtenderInterface>() => Add(typeof(TExtendedInterface), typeof(TExtenderInterface));
        public void Add(Type extendedInterface, Type extenderInterface) => items.Add(new KeyValuePair<Type, Type>(extendedInterface, extenderInterface));
        public IEnumerable<Type> GetExtenders(Type nodeInterface) =>
            items.Where(p => p.Key.IsAssignableFrom(nodeInterface)).Select(p => p.Value).Distinct();
    }

    public abstract class ModelNode : IModelNode
    {
        static readonly ConcurrentDictionary<string, Type> emitted = new ConcurrentDictionary<string, Type>();
        static ModuleBuilder moduleBuilder;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public IModelNode Parent { get; internal set; }
        public IModelApplication Application => Root as IModelApplication;
        internal ModelApplicationBase Root { get; set; }
        internal string Path { get; set; }

        // Creates a node object implementing the interface T (and every extender registered for it) over this class.
        public static T Create<T>(ModelNode parent, string path, ModelInterfaceExtenders extenders = null, Type baseClass = null) where T : class
        {
            var root = parent?.Root ?? (ModelApplicationBase)null;
            extenders ??= root?.Extenders;
            var interfaces = new[] { typeof(T) }.Concat(extenders?.GetExtenders(typeof(T)) ?? Enumerable.Empty<Type>()).Distinct().ToArray();
            baseClass ??= typeof(PlainModelNode);
            var type = emitted.GetOrAdd(baseClass.FullName + "|" + string.Join("|", interfaces.Select(i => i.AssemblyQualifiedName)), _ => Emit(baseClass, interfaces));
            var node = (ModelNode)Activator.CreateInstance(type);
            node.Parent = parent;
            node.Root = node as ModelApplicationBase ?? root;
            node.Root.Extenders ??= extenders;
            node.Path = path;
            node.Root.Register(node);
            return (T)(object)node;
        }

        static Type Emit(Type baseClass, Type[] interfaces)
        {
            lock (emitted)
            {
                if (moduleBuilder == null)
                {
                    var asm = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("XafModelNodes"), AssemblyBuilderAccess.Run);
                    moduleBuilder = asm.DefineDynamicModule("XafModelNodes");
                }
                var all = interfaces.SelectMany(i => new[] { i }.Concat(i.GetInterfaces())).Distinct()
                    .Where(i => !i.IsAssignableFrom(baseClass)).ToList();
                var tb = moduleBuilder.DefineType("ModelNode_" + emitted.Count + "_" + interfaces[0].Name, TypeAttributes.Public | TypeAttributes.Class, baseClass, all.ToArray());
                var getValue = typeof(ModelNode).GetMethod(nameof(GetValue), BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new[] { typeof(string), typeof(Type) }, null);
                var setValue = typeof(ModelNode).GetMethod(nameof(SetValue), BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new[] { typeof(string), typeof(object) }, null);
                var typeFromHandle = typeof(Type).GetMethod(nameof(Type.GetTypeFromHandle));
                foreach (var i in all)
                    foreach (var m in i.GetMethods())
                    {
                        var pars = m.GetParameters();
                        var mb = tb.DefineMethod(i.FullName + "." + m.Name, MethodAttributes.Private | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot,
                            m.ReturnType, pars.Select(p => p.ParameterType).ToArray());
                        var il = mb.GetILGenerator();
                        if (m.IsSpecialName && m.Name.StartsWith("get_") && pars.Length == 0)
                        {
                            il.Emit(OpCodes.Ldarg_0);
                            il.Emit(OpCodes.Ldstr, m.Name.Substring(4));
                            il.Emit(OpCodes.Ldtoken, m.ReturnType);
                            il.Emit(OpCodes.Call, typeFromHandle);
                            il.Emit(OpCodes.Callvirt, getValue);
                            il.Emit(OpCodes.Unbox_Any, m.ReturnType);
                        }
                        else if (m.IsSpecialName && m.Name.StartsWith("set_") && pars.Length == 1)
                        {
                            il.Emit(OpCodes.Ldarg_0);
                            il.Emit(OpCodes.Ldstr, m.Name.Substring(4));
                            il.Emit(OpCodes.Ldarg_1);
                            if (pars[0].ParameterType.IsValueType) il.Emit(OpCodes.Box, pars[0].ParameterType);
                            il.Emit(OpCodes.Callvirt, setValue);
                        }
                        else
                        {
                            // Interface methods other than property accessors throw
                            // NotSupportedException in this stub, whereas XAF dispatches such node
                            // methods to the domain logic registered for the node interface.
                            il.Emit(OpCodes.Ldstr, "Model node method " + m.Name + " is not supported.");
                            il.Emit(OpCodes.Newobj, typeof(NotSupportedException).GetConstructor(new[] { typeof(string) }));
                            il.Emit(OpCodes.Throw);
                        }
                        il.Emit(OpCodes.Ret);
                        tb.DefineMethodOverride(mb, m);
                    }
                return tb.CreateType();
            }
        }

        /// <summary>
        /// For a property that was never set, this stub looks only at DefaultValueAttribute and
        /// otherwise returns the type's default. ModelDefaultAttribute is not consulted here. XAF
        /// applies ModelDefault values and also lets domain logic compute unset values.
        /// </summary>
        public virtual object GetValue(string name, Type type)
        {
            if (values.TryGetValue(name, out var v)) return v;
            var prop = FindProperty(name);
            var def = prop?.GetCustomAttribute<DefaultValueAttribute>();
            if (def != null) return def.Value;
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        public virtual void SetValue(string name, object value)
        {
            values[name] = value;
            Root?.RecordDifference(this, name, value);
        }

        internal PropertyInfo FindProperty(string name) =>
            GetType().GetInterfaces().Select(i => i.GetProperty(name)).FirstOrDefault(p => p != null);

        internal IEnumerable<KeyValuePair<string, object>> Values => values;
    }

    public class PlainModelNode : ModelNode { }

    public class ModelNodeList<T> : ModelNode, IEnumerable<T> where T : class
    {
        readonly List<T> items = new List<T>();
        readonly Func<T, string> key;
        public ModelNodeList(Func<T, string> key) { this.key = key; }
        public T this[string id] => items.FirstOrDefault(i => key(i) == id);
        public int Count => items.Count;
        public void Add(T item) => items.Add(item);
        public void Sort(Comparison<T> comparison) => items.Sort(comparison);
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class ModelBOModel : ModelNodeList<IModelClass>, IModelBOModel
    {
        public ModelBOModel() : base(c => c.Name) { }
        public IModelClass GetClass(Type type) => this.FirstOrDefault(c => c.TypeInfo?.Type == type);
    }

    public class ModelViews : ModelNodeList<IModelView>, IModelViews
    {
        public ModelViews() : base(v => v.Id) { }
    }

    public abstract class ModelApplicationBase : ModelNode
    {
        readonly Dictionary<string, ModelNode> nodes = new Dictionary<string, ModelNode>();
        readonly Dictionary<string, string> differences = new Dictionary<string, string>();
        internal ModelInterfaceExtenders Extenders { get; set; }
        public bool TrackDifferences { get; set; }

        internal void Register(ModelNode node) { if (node.Path != null) nodes[node.Path] = node; }

        /// <summary>
        /// Only null, strings, primitives and enums are recorded. A change to a node reference,
        /// such as a list view's DetailView, is not kept, unlike XAF, which saves such links as
        /// node ids.
        /// </summary>
        internal void RecordDifference(ModelNode node, string name, object value)
        {
            if (!TrackDifferences || node.Path == null) return;
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum)
                differences[node.Path + "|" + name] = value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The saved text is a flat list of Value elements keyed by node path and property name,
        /// not XAF's nested XAFML node layout. Differences that XAF wrote as XAFML contain no
        /// root-level Value elements, so they load as nothing here.
        /// </summary>
        public string GetDifferencesXml() =>
            new XElement("Differences", differences.Select(d => new XElement("Value", new XAttribute("Key", d.Key), d.Value))).ToString();

        public void LoadDifferencesXml(string xml)
        {
            if (string.IsNullOrWhiteSpace(xml)) return;
            foreach (var e in XElement.Parse(xml).Elements("Value"))
            {
                var key = (string)e.Attribute("Key");
                int bar = key.LastIndexOf('|');
                if (!nodes.TryGetValue(key.Substring(0, bar), out var node)) continue;
                var name = key.Substring(bar + 1);
                var type = node.FindProperty(name)?.PropertyType;
                if (type == null) continue;
                var t = Nullable.GetUnderlyingType(type) ?? type;
                object value = e.IsEmpty && type != typeof(string) ? null
                    : t.IsEnum ? Enum.Parse(t, e.Value) : Convert.ChangeType(e.Value, t, CultureInfo.InvariantCulture);
                node.SetValue(name, value);
            }
        }
    }

    public class ModelApplication : ModelApplicationBase { }

    static class ModelBuilder
    {
        public static IModelApplication Build(XafApplication application, ModelInterfaceExtenders extenders)
        {
            var model = ModelNode.Create<IModelApplication>(null, "", extenders, typeof(ModelApplication));
            var root = (ModelNode)model;
            model.Title = application.Title ?? application.ApplicationName;
            model.Options = ModelNode.Create<IModelOptions>(root, "Options");
            var classes = new ModelBOModel { Parent = model, Root = (ModelApplicationBase)root };
            var views = new ModelViews { Parent = model, Root = (ModelApplicationBase)root };
            model.BOModel = classes;
            model.Views = views;
            var navRoot = ModelNode.Create<IModelRootNavigationItems>(root, "NavigationItems");
            var groups = new ModelNavigationItems { Parent = navRoot, Root = (ModelApplicationBase)root, Path = "NavigationItems" };
            navRoot.Items = groups;
            model.NavigationItems = navRoot;
            foreach (var ti in application.TypesInfo.RegisteredTypes.Where(t => !t.IsInterface && !t.Type.IsGenericTypeDefinition).OrderBy(t => t.FullName))
            {
                var cls = ModelNode.Create<IModelClass>(classes, "BOModel/" + ti.FullName);
                cls.Name = ti.FullName;
                cls.TypeInfo = ti;
                cls.Caption = Utils.CaptionHelper.GetAttributeCaption(ti);
                cls.ImageName = AttributeValues.Find(ti.Type, "ImageNameAttribute") as string;
                classes.Add(cls);
                var dv = ModelNode.Create<IModelDetailView>(views, "Views/" + ti.Name + "_DetailView");
                Fill(dv, ti.Name + "_DetailView", cls);
                // Each class gets only a detail view and a list view here, while XAF also
                // generates a ClassName_LookupListView for every class.
                var lv = ModelNode.Create<IModelListView>(views, "Views/" + ti.Name + "_ListView");
                Fill(lv, ti.Name + "_ListView", cls);
                lv.DetailView = dv;
                cls.DefaultDetailView = dv;
                cls.DefaultListView = lv;
                views.Add(dv);
                views.Add(lv);
                string group = NavigationGroup(ti.Type);
                if (group == null || ti.IsAbstract) continue;
                var groupItem = groups[group];
                if (groupItem == null)
                {
                    groupItem = ModelNode.Create<IModelNavigationItem>(groups, "NavigationItems/" + group);
                    groupItem.Id = group;
                    groupItem.Caption = group;
                    groupItem.Items = new ModelNavigationItems { Parent = groupItem, Root = (ModelApplicationBase)root, Path = "NavigationItems/" + group };
                    groups.Add(groupItem);
                }
                var item = ModelNode.Create<IModelNavigationItem>(groupItem.Items as ModelNode, "NavigationItems/" + group + "/" + lv.Id);
                item.Id = lv.Id;
                item.Caption = cls.Caption;
                item.ImageName = cls.ImageName;
                item.View = lv;
                item.Items = new ModelNavigationItems { Parent = item, Root = (ModelApplicationBase)root, Path = "NavigationItems/" + group + "/" + lv.Id };
                ((ModelNavigationItems)groupItem.Items).Add(item);
            }
            foreach (var g in groups.Cast<IModelNavigationItem>()) ((ModelNavigationItems)g.Items).Sort((a, b) => string.Compare(a.Caption, b.Caption, StringComparison.CurrentCulture));
            return model;
        }

        static void Fill(IModelObjectView view, string id, IModelClass cls)
        {
            view.Id = id;
            view.ModelClass = cls;
            view.Caption = cls.Caption;
            view.ImageName = cls.ImageName;
        }

        static string NavigationGroup(Type type)
        {
            var nav = AttributeValues.Find(type, "NavigationItemAttribute", inherit: false);
            if (nav is string s) return s;
            if (nav is bool b) return b ? "Default" : null;
            return AttributeValues.Find(type, "DefaultClassOptionsAttribute", inherit: false) != null ? "Default" : null;
        }
    }
}

namespace DevExpress.ExpressApp
{
    public abstract class ModelStoreBase
    {
        public abstract string Name { get; }
        public abstract void Load(Model.ModelApplicationBase model);
        public abstract void SaveDifference(Model.ModelApplicationBase model);
    }
}

namespace DevExpress.ExpressApp.SystemModule
{
    using DevExpress.ExpressApp.Model;

    public interface IModelNavigationItem : IModelNode
    {
        string Id { get; set; }
        string Caption { get; set; }
        string ImageName { get; set; }
        IModelView View { get; set; }
        IModelNavigationItems Items { get; set; }
        [DefaultValue(true)] bool Visible { get; set; }
    }

    public interface IModelNavigationItems : IModelNode, IEnumerable<IModelNavigationItem>
    {
        IModelNavigationItem this[string id] { get; }
        T AddNode<T>(string id) where T : class, IModelNavigationItem;
    }

    public interface IModelRootNavigationItems : IModelNode
    {
        IModelNavigationItems Items { get; set; }
    }

    public class ModelNavigationItems : ModelNodeList<IModelNavigationItem>, IModelNavigationItems
    {
        public ModelNavigationItems() : base(i => i.Id) { }

        public T AddNode<T>(string id) where T : class, IModelNavigationItem
        {
            var node = ModelNode.Create<T>(this, Path + "/" + id);
            node.Id = id;
            node.Items = new ModelNavigationItems { Parent = node, Root = Root, Path = Path + "/" + id };
            Add(node);
            return node;
        }
    }
}
