using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using ObneFen.Common.Abstract;
using ObneFen.Common.Collections;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Controllers;




/// <summary>
/// Manifest JSON for a NuGet-distributed module, including metadata and compatibility information.
/// </summary>
public class ControllerManifest : ModelBase
{

    #region Methods

    /// <summary>
    /// The tolerance is never read, since every member here is a string or a collection of strings.
    /// Equality depends only on the Is overloads for strings, lists and dictionaries from
    /// ObneFen.Common.
    /// </summary>
    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        // Any other type, including null, is never equal, so comparing across model types returns
        // false.
        if(modelBase is not ControllerManifest other) return false;
        // Every serialized property takes part in equality. When a property is added, it must also
        // be added here and in Clone, or two manifests that differ only in that property will
        // compare as equal.
        return
            Name.Is(other.Name) &&
            AssemblyName.Is(other.AssemblyName) &&
            Version.Is(other.Version) &&
            Description.Is(other.Description) &&
            Authors.Is(other.Authors) &&
            Copyright.Is(other.Copyright) &&
            ProjectUrl.Is(other.ProjectUrl) &&
            RepositoryUrl.Is(other.RepositoryUrl) &&
            License.Is(other.License) &&
            Tags.Is(other.Tags) &&
            Features.Is(other.Features) &&
            UseCases.Is(other.UseCases) &&
            Dependencies.Is(other.Dependencies) &&
            RuntimeTargets.Is(other.RuntimeTargets);
    }


    public override ModelBase Clone()
    {
        // Version keeps its "1.0.0" default and Description keeps "" only until the source values
        // are assigned, so the copy carries whatever the source holds, null included.
        var clone = new ControllerManifest
        {
            Name = Name,
            AssemblyName = AssemblyName,
            Version = Version,
            Description = Description,
            Authors = Authors.ToList(),
            Copyright = Copyright,
            ProjectUrl = ProjectUrl,
            RepositoryUrl = RepositoryUrl,
            License = License,
            Tags = Tags.ToList(),
            Features = Features.ToList(),
            UseCases = UseCases.ToList(),
            Dependencies = Dependencies?.ToDictionary(kv => kv.Key, kv => kv.Value),
            RuntimeTargets = RuntimeTargets.Select(x => (ControllerManifestRuntimeTarget)x.Clone()).ToList()
        };

        // Clone copies every list and dictionary and clones each runtime target through its own
        // Clone, so changing the copy's collections or targets leaves this manifest unchanged. The
        // strings are shared, which is harmless because strings are immutable.
        return clone;
    }

    #endregion




    #region Properties

    /// <summary>
    /// Gets or sets the human-readable module name.
    /// </summary>
    [JsonPropertyName("name")]
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the root assembly name.
    /// </summary>
    [JsonPropertyName("assemblyName")]
    public string AssemblyName { get; set; }

    /// <summary>
    /// Gets or sets the module version.
    /// </summary>
    [JsonPropertyName("version")]
    public string Version { get; set; } = "1.0.0";

    /// <summary>
    /// Gets or sets the module description.
    /// </summary>
    [JsonPropertyName("description")]
    public string Description { get; set; } = "";

    /// <summary>
    /// Gets or sets author names.
    /// </summary>
    [JsonPropertyName("authors")]
    public List<string> Authors { get; set; } = new();

    /// <summary>
    /// Gets or sets the copyright notice.
    /// </summary>
    [JsonPropertyName("copyright")]
    public string Copyright { get; set; }

    /// <summary>
    /// Gets or sets the project URL.
    /// </summary>
    [JsonPropertyName("projectUrl")]
    public string ProjectUrl { get; set; }

    /// <summary>
    /// Gets or sets the repository URL.
    /// </summary>
    [JsonPropertyName("repositoryUrl")]
    public string RepositoryUrl { get; set; }

    /// <summary>
    /// Gets or sets the license identifier.
    /// </summary>
    [JsonPropertyName("license")]
    public string License { get; set; }

    /// <summary>
    /// Gets or sets tags.
    /// </summary>
    [JsonPropertyName("tags")]
    public List<string> Tags { get; set; } = new();

    /// <summary>
    /// Gets or sets capabilities exposed by this controller service.
    /// </summary>
    [JsonPropertyName("features")]
    public List<string> Features { get; set; } = new();

    /// <summary>
    /// Gets or sets example usage descriptions.
    /// </summary>
    [JsonPropertyName("useCases")]
    public List<string> UseCases { get; set; } = new();

    /// <summary>
    /// Gets or sets project dependency references with versions.
    /// </summary>
    [JsonPropertyName("dependencies")]
    public Dictionary<string, string> Dependencies { get; set; }

    /// <summary>
    /// Gets or sets compatible runtime targets.
    /// </summary>
    [JsonPropertyName("runtimeTargets")]
    public List<ControllerManifestRuntimeTarget> RuntimeTargets { get; set; } = new();

    #endregion
}

/// <summary>
/// Describes one runtime target supported by a module package.
/// </summary>
public class ControllerManifestRuntimeTarget : ModelBase
{

    #region Methods

    /// <summary>
    /// The tolerance is never used here either, because all four members are strings or string
    /// maps.
    /// </summary>
    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        // This type check also rejects a null argument.
        if(modelBase is not ControllerManifestRuntimeTarget other) return false;
        return Rid.Is(other.Rid) && OperatingSystem.Is(other.OperatingSystem) &&
               Architecture.Is(other.Architecture) && RequiredCapabilities.Is(other.RequiredCapabilities);
    }

    /// <inheritdoc />
    public override ModelBase Clone()
    {
        // Only the capability map needs copying. The three string members are immutable, so
        // sharing them between the original and the copy is harmless.
        return new ControllerManifestRuntimeTarget
        {
            Rid = Rid,
            OperatingSystem = OperatingSystem,
            Architecture = Architecture,
            RequiredCapabilities = RequiredCapabilities
               .ToDictionary(kv => kv.Key, kv => kv.Value)
        };
    }
    #endregion




    #region Properties

    /// <summary>
    /// Gets or sets the runtime identifier.
    /// </summary>
    [JsonPropertyName("rid")]
    public string Rid { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the required operating system family.
    /// </summary>
    [JsonPropertyName("os")]
    public string OperatingSystem { get; set; }

    /// <summary>
    /// Gets or sets the required processor architecture.
    /// </summary>
    [JsonPropertyName("architecture")]
    public string Architecture { get; set; }

    /// <summary>
    /// Gets or sets operating-system or driver capabilities required by this target, for example Windows WebView2.
    /// </summary>
    [JsonPropertyName("requiredCapabilities")]
    public Dictionary<string, string> RequiredCapabilities { get; set; } = new();

    #endregion
}
