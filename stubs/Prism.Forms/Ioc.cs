// Stand-in for Prism.Forms (written from the app's callers): the container API, handing on to Microsoft.Extensions.DependencyInjection.
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using Prism.Mvvm;
using Xamarin.Forms;

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        IContainerRegistry Register<TFrom, TTo>() where TTo : TFrom;
        IContainerRegistry Register<T>();
        IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom;
        IContainerRegistry RegisterSingleton<T>();
        IContainerRegistry RegisterScoped<T>();
        IContainerRegistry RegisterInstance<T>(T instance);
        /// <summary>Makes TView reachable in navigation URIs as <paramref name="name"/> (default: the type's name).</summary>
        IContainerRegistry RegisterForNavigation<TView>(string name = null) where TView : Page;
        IContainerRegistry RegisterForNavigation<TView, TViewModel>(string name = null) where TView : Page;
    }

    public interface IContainerProvider
    {
        T Resolve<T>();
        object Resolve(Type type);
        IScopedProvider CreateScope();
    }

    public interface IScopedProvider : IContainerProvider, IDisposable
    {
    }

    public static class ContainerLocator
    {
        public static IContainerProvider Container { get; private set; }

        internal static void SetContainer(IContainerProvider container) => Container = container;
    }

    /// <summary>Resolves registered services; a concrete class nobody registered is built with ActivatorUtilities.</summary>
    class Resolver : IServiceProvider
    {
        readonly IServiceProvider _inner;

        public Resolver(IServiceProvider inner) => _inner = inner;

        public object GetService(Type type)
        {
            var service = _inner.GetService(type);
            if (service == null && type.IsClass && !type.IsAbstract && type != typeof(string) && !typeof(Delegate).IsAssignableFrom(type))
                service = ActivatorUtilities.CreateInstance(this, type);
            return service;
        }

        public object Resolve(Type type) => GetService(type) ?? throw new InvalidOperationException($"Nothing is registered for {type.FullName}");
    }

    class ScopedProvider : IScopedProvider
    {
        readonly IServiceScope _scope;
        readonly Resolver _resolver;

        public ScopedProvider(IServiceScope scope)
        {
            _scope = scope;
            _resolver = new Resolver(scope.ServiceProvider);
        }

        public T Resolve<T>() => (T)_resolver.Resolve(typeof(T));
        public object Resolve(Type type) => _resolver.Resolve(type);
        public IScopedProvider CreateScope() => new ScopedProvider(_scope.ServiceProvider.GetRequiredService<IServiceScopeFactory>().CreateScope());
        public void Dispose() => _scope.Dispose();
    }

    class PrismContainer : IContainerRegistry, IContainerProvider
    {
        readonly ServiceCollection _services = new ServiceCollection();
        ServiceProvider _root;
        Resolver _resolver;

        /// <summary>Navigation names (URI segments) to page types.</summary>
        internal static readonly Dictionary<string, Type> Pages = new Dictionary<string, Type>();

        public PrismContainer()
        {
            _services.AddTransient<Navigation.INavigationService>(sp => new Navigation.PageNavigationService(ViewModelLocator.WiringPage));
            _services.AddTransient<Services.IPageDialogService>(sp => new Services.PageDialogService(ViewModelLocator.WiringPage));
        }

        internal void Build()
        {
            _root = _services.BuildServiceProvider();
            _resolver = new Resolver(_root);
        }

        // Built through Resolver so their own unregistered concrete dependencies resolve too.
        static Func<IServiceProvider, object> Factory(Type type) => sp => ActivatorUtilities.CreateInstance(new Resolver(sp), type);

        public IContainerRegistry Register<TFrom, TTo>() where TTo : TFrom { _services.AddTransient(typeof(TFrom), Factory(typeof(TTo))); return this; }
        public IContainerRegistry Register<T>() { _services.AddTransient(typeof(T), Factory(typeof(T))); return this; }
        public IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom { _services.AddSingleton(typeof(TFrom), Factory(typeof(TTo))); return this; }
        public IContainerRegistry RegisterSingleton<T>() { _services.AddSingleton(typeof(T), Factory(typeof(T))); return this; }
        public IContainerRegistry RegisterScoped<T>() { _services.AddScoped(typeof(T), Factory(typeof(T))); return this; }
        public IContainerRegistry RegisterInstance<T>(T instance) { _services.AddSingleton(typeof(T), instance); return this; }

        /// <summary>
        /// This only records the name. The page is then built by Resolver's fallback for
        /// unregistered classes, whereas Prism registers the view with the container under that
        /// name.
        /// </summary>
        public IContainerRegistry RegisterForNavigation<TView>(string name = null) where TView : Page
        {
            Pages[name ?? typeof(TView).Name] = typeof(TView);
            return this;
        }

        public IContainerRegistry RegisterForNavigation<TView, TViewModel>(string name = null) where TView : Page
        {
            ViewModelLocator.Registered[typeof(TView)] = typeof(TViewModel);
            return RegisterForNavigation<TView>(name);
        }

        public T Resolve<T>() => (T)_resolver.Resolve(typeof(T));
        public object Resolve(Type type) => _resolver.Resolve(type);
        public IScopedProvider CreateScope() => new ScopedProvider(_root.GetRequiredService<IServiceScopeFactory>().CreateScope());
    }
}
