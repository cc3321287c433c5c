// Stand-in for DevExpress XAF modules: ModuleBase, ModuleList, ModuleUpdater, SystemModule (plain replacement, see README).
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Updating;

namespace DevExpress.ExpressApp
{
    public class ModuleBase
    {
        public List<Type> RequiredModuleTypes { get; } = new List<Type>();
        public List<Type> AdditionalExportedTypes { get; } = new List<Type>();
        public List<Type> AdditionalControllerTypes { get; } = new List<Type>();
        public XafApplication Application { get; internal set; }
        public ApplicationModulesManager ModuleManager { get; internal set; }
        public virtual string Name => GetType().Name;
        public virtual Version Version => GetType().Assembly.GetName().Version;

        public virtual IEnumerable<ModuleUpdater> GetModuleUpdaters(IObjectSpace objectSpace, Version versionFromDB) => ModuleUpdater.EmptyModuleUpdaters;
        public virtual void Setup(XafApplication application) => Application = application;
        public virtual void CustomizeTypesInfo(ITypesInfo typesInfo) { }
        public virtual void ExtendModelInterfaces(ModelInterfaceExtenders extenders) { }

        public IEnumerable<Type> GetExportedTypes() => GetDeclaredExportedTypes().Concat(AdditionalExportedTypes).Distinct();
        public IEnumerable<Type> GetControllerTypes() => GetDeclaredControllerTypes().Concat(AdditionalControllerTypes).Distinct();

        // Modules of this (stand-in XAF) assembly export only what they list; others export their persistent and [DomainComponent] classes.
        protected virtual IEnumerable<Type> GetDeclaredExportedTypes()
        {
            if (GetType().Assembly == typeof(ModuleBase).Assembly) return Enumerable.Empty<Type>();
            return GetType().Assembly.GetExportedTypes().Where(t => t.IsClass && !t.IsGenericTypeDefinition
                && (XafTypesInfo.Instance.FindTypeInfo(t).IsPersistent || t.IsDefined(typeof(DomainComponentAttribute), true)));
        }

        protected virtual IEnumerable<Type> GetDeclaredControllerTypes() =>
            GetType().Assembly.GetExportedTypes().Where(t => typeof(Controller).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition
                && t.GetConstructor(Type.EmptyTypes) != null && !typeof(SystemModule.DialogController).IsAssignableFrom(t));

        public override string ToString() => Name;
    }

    public class ModuleList : List<ModuleBase>
    {
        public T FindModule<T>() where T : ModuleBase => this.OfType<T>().FirstOrDefault();
        public ModuleBase FindModule(Type moduleType) => this.FirstOrDefault(m => moduleType.IsInstanceOfType(m));
    }

    public class ApplicationModulesManager
    {
        public ApplicationModulesManager(ModuleList modules) { Modules = modules; }
        public ModuleList Modules { get; }
    }
}

namespace DevExpress.ExpressApp.Updating
{
    public class ModuleUpdater
    {
        public static readonly IEnumerable<ModuleUpdater> EmptyModuleUpdaters = new ModuleUpdater[0];
        public ModuleUpdater(IObjectSpace objectSpace, Version currentDBVersion)
        {
            ObjectSpace = objectSpace;
            CurrentDBVersion = currentDBVersion;
        }
        public IObjectSpace ObjectSpace { get; }
        public Version CurrentDBVersion { get; }
        public virtual void UpdateDatabaseBeforeUpdateSchema() { }
        public virtual void UpdateDatabaseAfterUpdateSchema() { }
    }
}

namespace DevExpress.ExpressApp.SystemModule
{
    /// <summary>
    /// The body is empty here, whereas XAF's SystemModule supplies the built-in system controllers
    /// and actions. In this stub it exports no types, and the controllers it reports come only from
    /// ModuleBase's scan of this same assembly.
    /// </summary>
    public sealed class SystemModule : ModuleBase { }
}
