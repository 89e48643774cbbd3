// Stand-in for Projektanker.Icons.Avalonia: draws Material Design icons from the Material.Icons package.
using Avalonia.Media;
using Material.Icons;
using Projektanker.Icons.Avalonia.MaterialDesign;

namespace Projektanker.Icons.Avalonia
{
    /// <summary>A source of icon path data for the names that start with <see cref="Prefix"/> and a dash.</summary>
    public interface IIconProvider
    {
        string Prefix { get; }

        /// <summary>SVG path data on a 24 by 24 grid for a full icon name, or null if unknown.</summary>
        string? GetIconPath(string value);
    }

    /// <summary>The registry of icon providers that every <see cref="Icon"/> draws from.</summary>
    public sealed class IconProvider
    {
        internal const double GlyphSize = 24;

        private readonly object _gate = new();
        private readonly Dictionary<string, IIconProvider> _providers = new(StringComparer.Ordinal);
        private readonly Dictionary<string, Geometry?> _geometries = new(StringComparer.Ordinal);

        private IconProvider() { }

        public static IconProvider Current { get; } = new();

        /// <summary>Adds a provider (e.g. <see cref="MaterialDesignIconProvider"/>); returns the registry so calls chain.</summary>
        public IconProvider Register<TProvider>() where TProvider : IIconProvider, new()
        {
            var provider = new TProvider();
            lock (_gate)
            {
                _providers[provider.Prefix] = provider;
                _geometries.Clear();
            }
            return this;
        }

        internal Geometry? GetGeometry(string? value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return null;
            lock (_gate)
            {
                if (_geometries.TryGetValue(value, out var cached))
                    return cached;
                var dash = value.IndexOf('-');
                Geometry? geometry = null;
                if (dash > 0 && _providers.TryGetValue(value[..dash], out var provider))
                {
                    try
                    {
                        if (provider.GetIconPath(value) is { Length: > 0 } path)
                            geometry = StreamGeometry.Parse(path);
                    }
                    catch (Exception)
                    {
                        geometry = null; // bad path data draws nothing
                    }
                }
                _geometries[value] = geometry;
                return geometry;
            }
        }
    }
}

namespace Projektanker.Icons.Avalonia.MaterialDesign
{
    /// <summary>The <c>mdi-*</c> icons: <c>mdi-foo-bar</c> is Material.Icons kind <c>FooBar</c>.</summary>
    public sealed class MaterialDesignIconProvider : IIconProvider
    {
        public string Prefix => "mdi";

        public string? GetIconPath(string value)
        {
            if (!value.StartsWith("mdi-", StringComparison.Ordinal))
                return null;
            var parts = value[4..].Split('-', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
                return null;
            var name = string.Concat(parts.Select(p => char.ToUpperInvariant(p[0]) + p[1..]));
            // Only plain names: Enum.TryParse would also take numbers and comma lists.
            if (!char.IsLetter(name[0]) || !name.All(char.IsAsciiLetterOrDigit)
                || !Enum.TryParse<MaterialIconKind>(name, out var kind) || !Enum.IsDefined(kind))
                return null;
            return MaterialIconDataProvider.GetData(kind);
        }
    }
}
