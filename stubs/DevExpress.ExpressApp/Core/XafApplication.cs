// Stand-in for DevExpress.ExpressApp.XafApplication: setup of modules/types/model/controllers, database update, logon, object spaces, views and windows (plain replacement, see README).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.SystemModule;
using Microsoft.Extensions.DependencyInjection;

namespace DevExpress.ExpressApp
{
    public class XafApplication : IDisposable
    {
        IServiceProvider serviceProvider;
        ModelStoreBase userModelStore;

        public XafApplication()
        {
            Services.AddSingleton(this);
            CriteriaOperator.CurrentUserIdProvider ??= () => SecuritySystem.CurrentUserId;
        }

        public string ApplicationName { get; set; }
        public string Title { get; set; }
        public ModuleList Modules { get; } = new ModuleList();
        public ITypesInfo TypesInfo => XafTypesInfo.Instance;
        public IModelApplication Model { get; private set; }
        public List<IObjectSpaceProvider> ObjectSpaceProviders { get; } = new List<IObjectSpaceProvider>();
        public ISecurityStrategyBase Security { get; set; }
        public ShowViewStrategyBase ShowViewStrategy { get; set; }
        public IServiceCollection Services { get; } = new ServiceCollection();
        public IServiceProvider ServiceProvider => serviceProvider ??= Services.BuildServiceProvider();
        public DatabaseUpdateMode DatabaseUpdateMode { get; set; } = DatabaseUpdateMode.Never;
        public CheckCompatibilityType CheckCompatibilityType { get; set; } = CheckCompatibilityType.DatabaseSchema;
        public Func<XafApplication, object, object> LogonHandler { get; set; }
        public Func<XafApplication, ICollection<string>> DatabaseModuleNamesProvider { get; set; }
        public List<Type> ControllerTypes { get; } = new List<Type>();
        public List<string> Languages { get; } = new List<string> { "en-US" };
        public bool IsSetupComplete { get; private set; }
        public bool IsLoggedOn { get; private set; }
        public Window MainWindow { get; private set; }

        public event EventHandler<EventArgs> SetupComplete;
        public event EventHandler<LogonEventArgs> LoggingOn;
        public event EventHandler<LogonEventArgs> LoggedOn;
        public event EventHandler<EventArgs> LoggedOff;
        public event EventHandler<DatabaseVersionMismatchEventArgs> DatabaseVersionMismatch;
        public event EventHandler<CustomizeLanguagesListEventArgs> CustomizeLanguagesList;
        public event EventHandler<CreateCustomModelDifferenceStoreEventArgs> CreateCustomUserModelDifferenceStore;
        public event EventHandler<ObjectSpaceCreatedEventArgs> ObjectSpaceCreated;

        public virtual void Setup()
        {
            if (IsSetupComplete) return;
            ResolveModules();
            var manager = new ApplicationModulesManager(Modules);
            foreach (var m in Modules) { m.Application = this; m.ModuleManager = manager; }
            foreach (var m in Modules)
                foreach (var t in m.GetExportedTypes()) TypesInfo.RegisterEntity(t);
            foreach (var m in Modules) m.Setup(this);
            foreach (var m in Modules) m.CustomizeTypesInfo(TypesInfo);
            var extenders = new ModelInterfaceExtenders();
            foreach (var m in Modules) m.ExtendModelInterfaces(extenders);
            Model = ModelBuilder.Build(this, extenders);
            Utils.XafApplicationModel.Current = Model;
            var types = Modules.SelectMany(m => m.GetControllerTypes()).Concat(ControllerTypes).Distinct().ToList();
            types.RemoveAll(t => types.Any(o => o != t && t.IsAssignableFrom(o)));
            ControllerTypes.Clear();
            ControllerTypes.AddRange(types);
            CustomizeLanguagesList?.Invoke(this, new CustomizeLanguagesListEventArgs(Languages));
            IsSetupComplete = true;
            SetupComplete?.Invoke(this, EventArgs.Empty);
        }

        void ResolveModules()
        {
            var given = Modules.ToList();
            var visiting = new HashSet<Type>();
            Modules.Clear();
            // A required module type is satisfied by a module of that type or of a descendant (e.g. a platform module).
            void Add(Type type, ModuleBase instance)
            {
                if (Modules.Any(m => type.IsInstanceOfType(m)) || !visiting.Add(type)) return;
                instance ??= given.FirstOrDefault(g => type.IsInstanceOfType(g)) ?? (ModuleBase)Activator.CreateInstance(type);
                foreach (var required in instance.RequiredModuleTypes.ToList()) Add(required, null);
                if (!Modules.Contains(instance)) Modules.Add(instance);
            }
            Add(typeof(SystemModule.SystemModule), null);
            foreach (var m in given) Add(m.GetType(), m);
        }

        public void UpdateDatabase()
        {
            var provider = ObjectSpaceProviders.FirstOrDefault(p => !(p is NonPersistentObjectSpaceProvider))
                ?? throw new InvalidOperationException("There is no object space provider for persistent types to update.");
            using (var os = CreateObjectSpace(provider))
            {
                var version = new Version(0, 0, 0, 0);
                var updaters = Modules.SelectMany(m => m.GetModuleUpdaters(os, version) ?? Updating.ModuleUpdater.EmptyModuleUpdaters).ToList();
                foreach (var u in updaters) u.UpdateDatabaseBeforeUpdateSchema();
                foreach (var u in updaters) u.UpdateDatabaseAfterUpdateSchema();
                os.CommitChanges();
            }
        }

        public void CheckCompatibility()
        {
            // Only UpdateDatabaseAlways triggers an update here. In XAF,
            // DatabaseUpdateMode.UpdateOldDatabase also updates a database whose stored module
            // versions are older, and this stub does nothing for that mode.
            if (DatabaseUpdateMode == DatabaseUpdateMode.UpdateDatabaseAlways) UpdateDatabase();
            var names = DatabaseModuleNamesProvider?.Invoke(this);
            var missing = names == null ? null : Modules.FirstOrDefault(m => !names.Contains(m.Name));
            if (missing != null) RaiseDatabaseVersionMismatch(new CompatibilityDatabaseIsOldError(missing));
        }

        public void RaiseDatabaseVersionMismatch(CompatibilityError error)
        {
            var args = new DatabaseVersionMismatchEventArgs(error);
            DatabaseVersionMismatch?.Invoke(this, args);
            if (!args.Handled) throw new InvalidOperationException(error?.Message ?? "The application cannot connect to the specified database.");
        }

        public void Logon(object logonParameters)
        {
            var args = new LogonEventArgs(logonParameters);
            LoggingOn?.Invoke(this, args);
            if (LogonHandler == null) throw new InvalidOperationException("No logon handler is configured (security).");
            object user = LogonHandler(this, logonParameters) ?? throw new UserFriendlyException(XafExceptions.Authentication.DefaultMessage);
            SecuritySystem.SetCurrentUser(user);
            try
            {
                CheckCompatibility();
            }
            catch
            {
                SecuritySystem.SetCurrentUser(null);
                throw;
            }
            var storeArgs = new CreateCustomModelDifferenceStoreEventArgs();
            CreateCustomUserModelDifferenceStore?.Invoke(this, storeArgs);
            userModelStore = storeArgs.Store;
            ((ModelApplicationBase)Model).TrackDifferences = true;
            userModelStore?.Load((ModelApplicationBase)Model);
            IsLoggedOn = true;
            LoggedOn?.Invoke(this, args);
        }

        public void Logoff()
        {
            SaveModelChanges();
            MainWindow?.Close();
            MainWindow = null;
            userModelStore = null;
            IsLoggedOn = false;
            SecuritySystem.SetCurrentUser(null);
            LoggedOff?.Invoke(this, EventArgs.Empty);
        }

        public void SaveModelChanges() => userModelStore?.SaveDifference((ModelApplicationBase)Model);

        public IObjectSpace CreateObjectSpace() => CreateObjectSpace((Type)null);
        public IObjectSpace CreateObjectSpace<T>() => CreateObjectSpace(typeof(T));

        public IObjectSpace CreateObjectSpace(Type type)
        {
            if (type != null && TypesInfo.FindTypeInfo(type).IsPersistent)
                return CreateObjectSpace(ObjectSpaceProviders.FirstOrDefault(p => !(p is NonPersistentObjectSpaceProvider))
                    ?? throw new InvalidOperationException("There is no object space provider for the persistent type " + type.FullName + "."));
            return CreateObjectSpace(ObjectSpaceProviders.OfType<NonPersistentObjectSpaceProvider>().FirstOrDefault() ?? new NonPersistentObjectSpaceProvider(TypesInfo));
        }

        public IObjectSpace CreateObjectSpace(IObjectSpaceProvider provider)
        {
            var os = provider.CreateObjectSpace();
            os.ServiceProvider = ServiceProvider;
            if (os is CompositeObjectSpace composite && composite.AdditionalObjectSpaces.Count == 0) composite.PopulateAdditionalObjectSpaces(this);
            ObjectSpaceCreated?.Invoke(this, new ObjectSpaceCreatedEventArgs(os));
            return os;
        }

        public string GetDetailViewId(Type type) => Model?.BOModel.GetClass(type)?.DefaultDetailView?.Id ?? type.Name + "_DetailView";
        public string GetListViewId(Type type) => Model?.BOModel.GetClass(type)?.DefaultListView?.Id ?? type.Name + "_ListView";

        public DetailView CreateDetailView(IObjectSpace objectSpace, object obj, bool isRoot = true) =>
            CreateDetailView(objectSpace, GetDetailViewId(objectSpace.GetObjectType(obj)), isRoot, obj);

        public DetailView CreateDetailView(IObjectSpace objectSpace, string viewId, bool isRoot, object obj)
        {
            var type = objectSpace.GetObjectType(obj);
            if (obj != null && !TypesInfo.FindTypeInfo(type).IsPersistent) objectSpace.GetObject(obj);
            return new DetailView(viewId, objectSpace, TypesInfo.FindTypeInfo(type), obj, this, isRoot) { Model = Model?.Views[viewId] as IModelDetailView };
        }

        public ListView CreateListView(IObjectSpace objectSpace, Type objectType, bool isRoot) =>
            CreateListView(GetListViewId(objectType), new CollectionSource(objectSpace, objectType), isRoot);

        public ListView CreateListView(string viewId, CollectionSourceBase collectionSource, bool isRoot) =>
            new ListView(viewId, collectionSource, this, isRoot) { Model = Model?.Views[viewId] as IModelListView };

        public T CreateController<T>() where T : Controller, new() => new T { Application = this };

        public Window CreateWindow(TemplateContext context, IEnumerable<Controller> controllers, bool createAllControllers, bool isMain = false)
        {
            var window = new Window(this, context, isMain);
            var list = createAllControllers ? ControllerTypes.Select(t => { var c = (Controller)Activator.CreateInstance(t); c.Application = this; return c; }).ToList() : new List<Controller>();
            if (controllers != null) foreach (var c in controllers) { c.Application ??= this; if (!list.Contains(c)) list.Add(c); }
            window.RegisterControllers(list);
            return window;
        }

        public Window CreateMainWindow() => MainWindow = CreateWindow(TemplateContext.ApplicationWindow, null, true, true);

        public void SetLanguage(string languageName)
        {
            var culture = CultureInfo.GetCultureInfo(languageName);
            Thread.CurrentThread.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            if (Model != null) Model.PreferredLanguage = languageName;
        }

        public void SetFormattingCulture(string cultureName)
        {
            var culture = CultureInfo.GetCultureInfo(cultureName);
            Thread.CurrentThread.CurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentCulture = culture;
        }

        public virtual void HandleException(Exception e) => Console.Error.WriteLine(e);

        public virtual void Dispose()
        {
            (serviceProvider as IDisposable)?.Dispose();
            serviceProvider = null;
        }
    }
}
