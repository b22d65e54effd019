using System.Collections;
using System.Reflection;
using System.Runtime.Loader;

namespace ObneFen.Common.Plugins;

/// <summary>
/// Loads the plug-ins of a module folder: each sub-folder is one plug-in, and every public concrete class implementing
/// <typeparamref name="T"/> with a parameterless constructor in its assemblies is instantiated.
/// </summary>
/// <remarks>
/// With an isolated context each plug-in folder gets its own <see cref="AssemblyLoadContext"/>; an assembly the host can
/// load by name (the contract assemblies and their packages) is shared from the default context, so the plug-in and the host
/// see the same types. Otherwise the plug-in assemblies are loaded into the default context.
/// </remarks>
/// <typeparam name="T">The plug-in entry type.</typeparam>
public class WitPluginLoader<T> : IEnumerable<T> where T : class
{
    private readonly List<T> m_plugins = [];

    public WitPluginLoader(string moduleFolder, bool useIsolatedContext)
    {
        ModuleFolder       = moduleFolder;
        UseIsolatedContext = useIsolatedContext;
    }

    public string ModuleFolder       { get; }

    public bool   UseIsolatedContext { get; }

    /// <summary>
    /// Loads every plug-in folder; a missing module folder gives no plug-ins.
    /// </summary>
    public void Load()
    {
        m_plugins.Clear();

        if (!Directory.Exists(ModuleFolder))
            return;

        foreach (var folder in Directory.GetDirectories(ModuleFolder).Order(StringComparer.Ordinal))
        {
            // host assemblies copied beside the plug-in are not loaded again
            var assemblies = Directory.GetFiles(folder, "*.dll").Order(StringComparer.Ordinal)
                .Where(path => IsManaged(path) && !IsShared(AssemblyName.GetAssemblyName(path)))
                .ToList();

            if (assemblies.Count == 0)
                continue;

            // the assembly with a deps file is the plug-in's main assembly, which resolves the others
            var main = assemblies.FirstOrDefault(path => File.Exists(Path.ChangeExtension(path, ".deps.json"))) ?? assemblies[0];
            var context = UseIsolatedContext
                ? new PluginLoadContext(main)
                : AssemblyLoadContext.Default;

            foreach (var path in assemblies)
                m_plugins.AddRange(CreatePlugins(context.LoadFromAssemblyPath(Path.GetFullPath(path))));
        }
    }

    private static IEnumerable<T> CreatePlugins(Assembly assembly)
    {
        Type?[] types;

        try
        {
            types = assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException e)
        {
            types = e.Types;
        }

        return types
            .Where(type => type is { IsClass: true, IsAbstract: false, IsPublic: true } &&
                           typeof(T).IsAssignableFrom(type) &&
                           type.GetConstructor(Type.EmptyTypes) is not null)
            .Select(type => (T)Activator.CreateInstance(type!)!)
            .ToList();
    }

    private static bool IsManaged(string path)
    {
        try
        {
            AssemblyName.GetAssemblyName(path);
            return true;
        }
        catch (BadImageFormatException)
        {
            return false;
        }
    }

    /// <summary>
    /// An assembly the default context can load by name is shared with the host.
    /// </summary>
    private static bool IsShared(AssemblyName name)
    {
        try
        {
            AssemblyLoadContext.Default.LoadFromAssemblyName(name);
            return true;
        }
        catch (Exception e) when (e is FileNotFoundException or FileLoadException or BadImageFormatException)
        {
            return false;
        }
    }

    public IEnumerator<T> GetEnumerator() => m_plugins.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>
    /// The load context of one plug-in folder: shared assemblies come from the default context, the others from the
    /// plug-in's own files as its deps file lists them.
    /// </summary>
    private sealed class PluginLoadContext : AssemblyLoadContext
    {
        private readonly AssemblyDependencyResolver m_resolver;

        public PluginLoadContext(string mainAssemblyPath) : base(Path.GetFileNameWithoutExtension(mainAssemblyPath))
        {
            m_resolver = new AssemblyDependencyResolver(Path.GetFullPath(mainAssemblyPath));
        }

        protected override Assembly? Load(AssemblyName assemblyName)
        {
            if (IsShared(assemblyName))
                return null;

            var path = m_resolver.ResolveAssemblyToPath(assemblyName);

            return path is null ? null : LoadFromAssemblyPath(path);
        }

        protected override IntPtr LoadUnmanagedDll(string unmanagedDllName)
        {
            var path = m_resolver.ResolveUnmanagedDllToPath(unmanagedDllName);

            return path is null ? IntPtr.Zero : LoadUnmanagedDllFromPath(path);
        }
    }
}
