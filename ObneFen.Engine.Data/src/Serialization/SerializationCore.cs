using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;
using MemoryPack;
using ObneFen.Engine.Interfaces;

namespace ObneFen.Engine.Data.Serialization;

/// <summary>
/// Registers the MemoryPack formatters of the interface-typed members of pools, activities, parameters and results.
/// </summary>
/// <remarks>
/// A value declared as <see cref="IWitVariable"/>, <see cref="IWitActivity"/>, <see cref="IWitParameter"/>,
/// <see cref="IWitVariablesCollection"/> or <see cref="object"/> is written as its concrete type's full name and assembly
/// simple name (a null string for null), followed by the value serialized by MemoryPack as that concrete type, which must
/// therefore be [MemoryPackable] or have a registered formatter. On reading, the type is looked up by those names in every
/// loaded assembly, plug-in load contexts included, the most recently loaded copy winning.
/// </remarks>
public static class SerializationCore
{
    private static readonly Lock                                       s_lock  = new();
    private static readonly ConcurrentDictionary<(string, string?), Type?> s_types = new();
    private static          bool                                       s_registered;

    /// <summary>
    /// Registers the formatters; later calls do nothing. Call it before (de)serializing a pool, an activity or a result.
    /// </summary>
    public static void EnsureRegistered()
    {
        using var scope = s_lock.EnterScope();

        if (s_registered)
            return;

        // a newly loaded assembly may hold a type that was missing before
        AppDomain.CurrentDomain.AssemblyLoad += (_, _) => s_types.Clear();

        MemoryPackFormatterProvider.Register(new WitTypedFormatter<IWitVariable>());
        MemoryPackFormatterProvider.Register(new WitTypedFormatter<IWitActivity>());
        MemoryPackFormatterProvider.Register(new WitTypedFormatter<IWitParameter>());
        MemoryPackFormatterProvider.Register(new WitTypedFormatter<IWitVariablesCollection>());
        MemoryPackFormatterProvider.Register(new WitTypedFormatter<object>());
        MemoryPackFormatterProvider.Register(new WitVariableObjectFormatter());
        MemoryPackFormatterProvider.Register(new OSPlatformFormatter());

        s_registered = true;
    }

    /// <summary>
    /// Registers the formatters as soon as this assembly is used.
    /// </summary>
#pragma warning disable CA2255 // a library initializer on purpose: no pool is read before the formatters exist
    [ModuleInitializer]
    internal static void Initialize() => EnsureRegistered();
#pragma warning restore CA2255

    /// <summary>
    /// The type named <paramref name="fullName"/> in the last loaded assembly named <paramref name="assemblyName"/>.
    /// </summary>
    internal static Type? ResolveType(string fullName, string? assemblyName)
    {
        return s_types.GetOrAdd((fullName, assemblyName), key =>
        {
            Type? found = null;

            foreach (var assembly in AssemblyLoadContext.All.SelectMany(context => context.Assemblies))
            {
                if (assembly.GetName().Name == key.Item2 && assembly.GetType(key.Item1) is { } type)
                    found = type;
            }

            return found;
        });
    }
}
