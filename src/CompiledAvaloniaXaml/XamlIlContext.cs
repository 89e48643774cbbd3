using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.XamlIl.Runtime;

namespace CompiledAvaloniaXaml.XamlIlContext
{
    /// <summary>
    /// The service provider that the hand-kept view code passes to markup extensions and deferred
    /// resources: the stack of parents being built, the root object, the property being set, the
    /// name scope and the base URI.
    /// </summary>
    public sealed class Context<TTarget> : IServiceProvider, IAvaloniaXamlIlParentStackProvider,
        IRootObjectProvider, IProvideValueTarget, IUriContext
    {
        private readonly IServiceProvider? _parent;
        private readonly object[] _staticProviders;
        private readonly List<object> _parents = new();

        public Context(IServiceProvider? parent, object[] staticProviders, string baseUri)
        {
            _parent = parent;
            _staticProviders = staticProviders;
            BaseUri = new Uri(baseUri);
        }

        public TTarget? RootObject { get; set; }
        public object? IntermediateRoot { get; set; }
        public object? ProvideTargetObject { get; set; }
        public object? ProvideTargetProperty { get; set; }
        public INameScope AvaloniaNameScope { get; } = new NameScope();
        public Uri BaseUri { get; set; }

        public void PushParent(object parent) => _parents.Add(parent);

        public void PopParent() => _parents.RemoveAt(_parents.Count - 1);

        /// <summary>The parents being built, innermost first, then those of the caller's provider, then the application.</summary>
        public IEnumerable<object> Parents
        {
            get
            {
                for (var i = _parents.Count - 1; i >= 0; i--) yield return _parents[i];
                if (_parent?.GetService(typeof(IAvaloniaXamlIlParentStackProvider)) is IAvaloniaXamlIlParentStackProvider outer)
                    foreach (var p in outer.Parents) yield return p;
                // Styles loaded for the application see its resources, as App.axaml's own would.
                if (Avalonia.Application.Current is { } app) yield return app;
            }
        }

        object IRootObjectProvider.RootObject => RootObject!;
        object IRootObjectProvider.IntermediateRootObject => IntermediateRoot ?? RootObject!;
        object IProvideValueTarget.TargetObject => ProvideTargetObject ?? (_parents.Count > 0 ? _parents[^1] : RootObject!);
        object IProvideValueTarget.TargetProperty => ProvideTargetProperty!;

        public object? GetService(Type serviceType)
        {
            if (serviceType == typeof(INameScope)) return AvaloniaNameScope;
            if (serviceType.IsInstanceOfType(this)) return this;
            foreach (var provider in _staticProviders)
                if (serviceType.IsInstanceOfType(provider)) return provider;
            return _parent?.GetService(serviceType);
        }
    }
}
