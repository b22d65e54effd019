// CloudStandIn gateway part: the controller catalogue, read from the controller archives (zip with a
// controller.json manifest) found in the --controllers folder; each archive is stored as a blob. To build the
// activities of pushed tasks it loads the archives' assemblies into their own AssemblyLoadContext, sharing the
// engine contracts with the stand-in. Not the real cloud catalogue.
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.Loader;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using ObneFen.Cloud.Data.Controllers;
using ObneFen.Engine.Data.Variables;
using ObneFen.Engine.Interfaces;

namespace CloudStandIn;

/// <summary>Controllers offered to clients, and the types their archives declare.</summary>
public sealed class GatewayCatalog
{
    private const string MANIFEST_FILENAME = "controller.json";
    private readonly string? _folder;
    private readonly GatewayBlobStore _blobs;
    private readonly ConcurrentDictionary<Guid, ControllerLoadContext> _contexts = new();

    public GatewayCatalog(string? folder, GatewayBlobStore blobs)
    {
        _folder = folder;
        _blobs = blobs;
    }

    /// <summary>Reads the folder again, so archives added or removed take effect on the next call.</summary>
    public ControllerInfo[] List() => Archives().Select(a => a.Info).ToArray();

    public byte[]? ReadArchive(Guid controllerId) =>
        Archives().Where(a => a.Info.Id == controllerId).Select(a => File.ReadAllBytes(a.Path)).FirstOrDefault();

    /// <summary>Builds an activity of the named type (full or short name) with the given property values.</summary>
    public IWitActivity CreateActivity(string typeName, IReadOnlyDictionary<string, JsonElement>? properties)
    {
        var type = FindType(typeof(IWitActivity), typeName);
        var activity = (IWitActivity)Activator.CreateInstance(type)!;

        foreach (var (name, value) in properties ?? new Dictionary<string, JsonElement>())
        {
            var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)
                ?? throw new InvalidOperationException($"{type.Name} has no property {name}");
            property.SetValue(activity, value.Deserialize(property.PropertyType));
        }

        return activity;
    }

    /// <summary>Builds a variable of the named type holding the given value.</summary>
    public IWitVariable CreateVariable(string typeName, string name, JsonElement value)
    {
        var type = FindType(typeof(IWitVariable), typeName);
        var create = type.GetMethod("Create", BindingFlags.Public | BindingFlags.Static, [typeof(string)]);
        var variable = (IWitVariable)(create != null ? create.Invoke(null, [name])! : Activator.CreateInstance(type, name)!);
        var valueType = ValueType(type);

        if (value.ValueKind != JsonValueKind.Undefined && !variable.SetValue(valueType == typeof(object) ? Plain(value)! : value.Deserialize(valueType)!))
        {
            throw new InvalidOperationException($"{type.Name} {name} refused the value {value}");
        }

        return variable;
    }

    /// <summary>Builds a pool from variables.</summary>
    public static WitVariableCollection CreatePool(IEnumerable<IWitVariable> variables)
    {
        var pool = new WitVariableCollection();

        foreach (var variable in variables)
        {
            pool.Add(variable);
        }

        return pool;
    }

    private IEnumerable<(ControllerInfo Info, string Path)> Archives()
    {
        if (string.IsNullOrEmpty(_folder) || !Directory.Exists(_folder))
        {
            yield break;
        }

        foreach (var path in Directory.GetFiles(_folder, "*.zip").Order(StringComparer.Ordinal))
        {
            var manifest = ReadManifest(path);
            var name = string.IsNullOrWhiteSpace(manifest?.Name) ? System.IO.Path.GetFileNameWithoutExtension(path) : manifest.Name;
            var blobId = ContentId(path);
            _blobs.Put(blobId, System.IO.Path.GetFileName(path), () => File.OpenRead(path));

            yield return (new ControllerInfo
            {
                Id = new Guid(MD5.HashData(Encoding.UTF8.GetBytes(name))),
                Name = name,
                Version = manifest?.Version ?? "1.0.0",
                Description = manifest?.Description,
                ArchiveSizeBytes = new FileInfo(path).Length,
                ArchiveBlobId = blobId,
            }, path);
        }
    }

    private static ControllerManifest? ReadManifest(string archivePath)
    {
        using var archive = ZipFile.OpenRead(archivePath);
        var entry = archive.GetEntry(MANIFEST_FILENAME);

        if (entry == null)
        {
            return null;
        }

        using var stream = entry.Open();
        return JsonSerializer.Deserialize<ControllerManifest>(stream);
    }

    /// <summary>The blob id of an archive follows its content, so a changed archive is a new blob.</summary>
    private static Guid ContentId(string path)
    {
        using var stream = File.OpenRead(path);
        return new Guid(SHA256.HashData(stream).AsSpan(0, 16));
    }

    private Type FindType(Type contract, string typeName)
    {
        var candidates = Archives().SelectMany(a => Load(a.Info.ArchiveBlobId!.Value, a.Path))
            .Append(typeof(WitVariableCollection).Assembly)
            .SelectMany(SafeTypes)
            .Where(t => contract.IsAssignableFrom(t) && t is { IsAbstract: false, IsInterface: false });

        return candidates.FirstOrDefault(t => t.FullName == typeName)
            ?? candidates.FirstOrDefault(t => t.Name == typeName)
            ?? throw new InvalidOperationException($"No {contract.Name} type {typeName} in the controllers");
    }

    /// <summary>Extracts an archive once and gives the assemblies of its own (those the stand-in does not share).</summary>
    private Assembly[] Load(Guid blobId, string archivePath)
    {
        var context = _contexts.GetOrAdd(blobId, _ =>
        {
            var folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "cloud-standin-controllers", blobId.ToString("N"));

            if (!Directory.Exists(folder))
            {
                ZipFile.ExtractToDirectory(archivePath, folder, true);
            }

            return new ControllerLoadContext(folder);
        });

        lock (context)
        {
            return Directory.GetFiles(context.Folder, "*.dll", SearchOption.AllDirectories)
                .Select(dll => context.LoadOwn(dll))
                .OfType<Assembly>()
                .ToArray();
        }
    }

    /// <summary>A JSON value as a plain CLR value, for variables holding any object.</summary>
    private static object? Plain(JsonElement value) => value.ValueKind switch
    {
        JsonValueKind.Number => value.TryGetInt64(out var whole) ? whole : value.GetDouble(),
        JsonValueKind.String => value.GetString(),
        JsonValueKind.True => true,
        JsonValueKind.False => false,
        JsonValueKind.Null => null,
        _ => value.GetRawText(),
    };

    private static Type ValueType(Type variableType)
    {
        for (var t = variableType; t != null; t = t.BaseType)
        {
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(WitVariable<>))
            {
                return t.GetGenericArguments()[0];
            }
        }

        return typeof(object);
    }

    private static IEnumerable<Type> SafeTypes(Assembly assembly)
    {
        try
        {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException e)
        {
            return e.Types.OfType<Type>();
        }
    }

    /// <summary>Loads a controller's own assemblies; everything the stand-in already has is shared.</summary>
    private sealed class ControllerLoadContext(string folder) : AssemblyLoadContext("standin-" + System.IO.Path.GetFileName(folder))
    {
        public string Folder => folder;

        /// <summary>
        /// The copy of the assembly loaded last in this process (the one SerializationCore resolves types in, e.g. when
        /// a client engine runs in the same process), else the archive's file loaded here; null for a shared assembly.
        /// </summary>
        public Assembly? LoadOwn(string path)
        {
            var name = AssemblyName.GetAssemblyName(path);

            if (Shared(name) != null)
            {
                return null;
            }

            return AppDomain.CurrentDomain.GetAssemblies().Concat(All.SelectMany(context => context.Assemblies))
                .LastOrDefault(assembly => assembly.GetName().Name == name.Name) ?? LoadFromAssemblyPath(path);
        }

        protected override Assembly? Load(AssemblyName assemblyName)
        {
            if (Shared(assemblyName) is { } shared)
            {
                return shared;
            }

            var path = Directory.GetFiles(folder, assemblyName.Name + ".dll", SearchOption.AllDirectories).FirstOrDefault();
            return path == null ? null : LoadFromAssemblyPath(path);
        }

        private static Assembly? Shared(AssemblyName name)
        {
            try
            {
                return Default.LoadFromAssemblyName(name);
            }
            catch (Exception e) when (e is FileNotFoundException or FileLoadException or BadImageFormatException)
            {
                return null;
            }
        }
    }
}
