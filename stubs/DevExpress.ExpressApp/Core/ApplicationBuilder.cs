// Stand-in for DevExpress.ExpressApp.ApplicationBuilder: the builder chain (modules, object space providers, security configurators, build steps) (plain replacement, see README).
using System;
using System.Collections.Generic;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Xpo.DB;
using Microsoft.Extensions.DependencyInjection;

namespace DevExpress.ExpressApp.ApplicationBuilder
{
    public interface IApplicationBuilder<TBuilder> where TBuilder : IApplicationBuilder<TBuilder>
    {
        IServiceCollection Services { get; }
    }

    public interface IModuleBuilder<TBuilder> where TBuilder : IApplicationBuilder<TBuilder>
    {
        TBuilder Builder { get; }
        IModuleBuilder<TBuilder> Add<TModule>() where TModule : ModuleBase, new();
        IModuleBuilder<TBuilder> Add(Type moduleType);
        IModuleBuilder<TBuilder> Add(ModuleBase module);
    }

    public interface IObjectSpaceProviderBuilder<TBuilder> where TBuilder : IApplicationBuilder<TBuilder>
    {
        TBuilder Builder { get; }
        IObjectSpaceProviderBuilder<TBuilder> Add(Func<XafApplication, IObjectSpaceProvider> factory);
        IObjectSpaceProviderBuilder<TBuilder> AddNonPersistent();
        IObjectSpaceProviderBuilder<TBuilder> AddXpo(InMemoryDataStore dataStore = null);
    }

    public interface ISecurityBuilder<TBuilder> where TBuilder : IApplicationBuilder<TBuilder>
    {
        TBuilder Builder { get; }
        List<Action<XafApplication>> Configurators { get; }
    }

    class ModuleBuilder<TBuilder> : IModuleBuilder<TBuilder> where TBuilder : IApplicationBuilder<TBuilder>
    {
        public ModuleBuilder(TBuilder builder) { Builder = builder; }
        public TBuilder Builder { get; }
        public List<ModuleBase> Modules { get; } = new List<ModuleBase>();
        public IModuleBuilder<TBuilder> Add<TModule>() where TModule : ModuleBase, new() => Add(typeof(TModule));
        public IModuleBuilder<TBuilder> Add(Type moduleType) => Modules.Exists(m => m.GetType() == moduleType) ? this : Add((ModuleBase)Activator.CreateInstance(moduleType));
        public IModuleBuilder<TBuilder> Add(ModuleBase module)
        {
            Modules.RemoveAll(m => m.GetType() == module.GetType());
            Modules.Add(module);
            return this;
        }
    }

    class ObjectSpaceProviderBuilder<TBuilder> : IObjectSpaceProviderBuilder<TBuilder> where TBuilder : IApplicationBuilder<TBuilder>
    {
        public ObjectSpaceProviderBuilder(TBuilder builder) { Builder = builder; }
        public TBuilder Builder { get; }
        public List<Func<XafApplication, IObjectSpaceProvider>> Factories { get; } = new List<Func<XafApplication, IObjectSpaceProvider>>();
        public IObjectSpaceProviderBuilder<TBuilder> Add(Func<XafApplication, IObjectSpaceProvider> factory) { Factories.Add(factory); return this; }
        public IObjectSpaceProviderBuilder<TBuilder> AddNonPersistent() => Add(app => new NonPersistentObjectSpaceProvider(app.TypesInfo));
        public IObjectSpaceProviderBuilder<TBuilder> AddXpo(InMemoryDataStore dataStore = null) => Add(app => new XPObjectSpaceProvider(dataStore, app.TypesInfo));
    }

    class SecurityBuilder<TBuilder> : ISecurityBuilder<TBuilder> where TBuilder : IApplicationBuilder<TBuilder>
    {
        public SecurityBuilder(TBuilder builder) { Builder = builder; }
        public TBuilder Builder { get; }
        public List<Action<XafApplication>> Configurators { get; } = new List<Action<XafApplication>>();
    }

    public abstract class XafApplicationBuilder<TBuilder, TApplication> : IApplicationBuilder<TBuilder>
        where TBuilder : XafApplicationBuilder<TBuilder, TApplication>
        where TApplication : XafApplication
    {
        readonly ModuleBuilder<TBuilder> modules;
        readonly ObjectSpaceProviderBuilder<TBuilder> providers;
        readonly SecurityBuilder<TBuilder> security;
        readonly List<Action<TApplication>> buildSteps = new List<Action<TApplication>>();
        Func<TApplication> factory;

        protected XafApplicationBuilder()
        {
            modules = new ModuleBuilder<TBuilder>((TBuilder)this);
            providers = new ObjectSpaceProviderBuilder<TBuilder>((TBuilder)this);
            security = new SecurityBuilder<TBuilder>((TBuilder)this);
        }

        public IServiceCollection Services { get; } = new ServiceCollection();
        public IModuleBuilder<TBuilder> Modules => modules;
        public IObjectSpaceProviderBuilder<TBuilder> ObjectSpaceProviders => providers;
        public ISecurityBuilder<TBuilder> Security => security;

        public TBuilder UseApplication<T>() where T : TApplication, new()
        {
            factory = () => new T();
            return (TBuilder)this;
        }

        public TBuilder AddBuildStep(Action<TApplication> step)
        {
            buildSteps.Add(step);
            return (TBuilder)this;
        }

        protected virtual TApplication CreateDefaultApplication() => throw new InvalidOperationException("Call UseApplication<T>() first.");

        public virtual TApplication Build()
        {
            var app = (factory ?? CreateDefaultApplication)();
            app.Modules.AddRange(modules.Modules);
            foreach (var f in providers.Factories) app.ObjectSpaceProviders.Add(f(app));
            foreach (var s in Services) app.Services.Add(s);
            foreach (var c in security.Configurators) c(app);
            foreach (var step in buildSteps) step(app);
            return app;
        }
    }
}
