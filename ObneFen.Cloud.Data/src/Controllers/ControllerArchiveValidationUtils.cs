using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;

namespace ObneFen.Cloud.Data.Controllers
{
    /// <summary>
    /// Validates that a controller archive (zip) contains everything required to run.
    /// For .NET controllers, the rule is simple: if one DLL is present, all co-located
    /// DLLs must be present too (they may be local dependencies from a shared lib).
    /// </summary>
    public static class ControllerArchiveValidationUtils
    {
        private const string MANIFEST_FILENAME = "controller.json";

        /// <summary>
        /// Validates that all required files are present in the zip archive.
        /// </summary>
        /// <param name="archive">The zip archive to validate.</param>
        /// <param name="controllerName">The controller name (from manifest or filename).</param>
        /// <param name="hasManifest">Whether a controller.json manifest was included.</param>
        /// <param name="archiveDisplayName">Display name for error messages.</param>
        public static void ValidateArchiveContents(ZipArchive archive, string controllerName, bool hasManifest, string archiveDisplayName)
        {
            ValidateArchiveContents(archive, controllerName, hasManifest, archiveDisplayName, null);
        }

        /// <summary>
        /// Validates that all required files are present in the zip archive.
        /// </summary>
        /// <param name="archive">The zip archive to validate.</param>
        /// <param name="controllerName">The controller name (from manifest or filename).</param>
        /// <param name="hasManifest">Whether a controller.json manifest was included.</param>
        /// <param name="archiveDisplayName">Display name for error messages.</param>
        /// <param name="controllerAssemblyName">
        /// Optional root assembly name hint taken from the controller manifest before
        /// the archive prefix filter runs. A prefix-distributed archive contains no
        /// controller.json, so the name must be supplied by the caller.
        /// </param>
        public static void ValidateArchiveContents(
            ZipArchive archive,
            string controllerName,
            bool hasManifest,
            string archiveDisplayName,
            string? controllerAssemblyName = null)
        {
            // Entries are compared by bare file name, ignoring folders and case, so "lib/A.dll"
            // and "a.dll" count as the same file. Directory entries yield an empty name and are
            // dropped.
            HashSet<string> entryFileNames = archive.Entries
                .Select(entry => Path.GetFileName(entry.FullName))
                .Where(name => !string.IsNullOrWhiteSpace(name))
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            // A hint from the caller wins over any controller.json inside the archive. The archive
            // manifest is read only when no hint was given.
            if (string.IsNullOrWhiteSpace(controllerAssemblyName))
            {
                controllerAssemblyName = TryReadManifestAssemblyName(archive);
            }

            // This is resolved before the DLL check, but it is only used when a manifest is
            // present.
            string rootAssemblyName = ResolveRootAssemblyName(controllerName, controllerAssemblyName, entryFileNames);

            // Always require at least one DLL
            if (!entryFileNames.Any(name => name.EndsWith(".dll", StringComparison.OrdinalIgnoreCase)))
            {
                throw new InvalidDataException($"Controller archive '{archiveDisplayName}' does not contain any DLL files.");
            }

            // Without a manifest, we can't check local dependencies
            if (!hasManifest)
            {
                return;
            }

            // The deps lookup is passed as a delegate, so the deps file is opened and parsed only
            // after the main assembly has been found. A missing main assembly therefore fails
            // first.
            ValidateFileSet(
                entryFileNames,
                controllerName,
                rootAssemblyName,
                archiveDisplayName,
                () =>
                {
                    string expectedDepsFile = rootAssemblyName + ".deps.json";
                    // The first entry whose file name matches wins, whichever folder it sits in.
                    ZipArchiveEntry? depsEntry = archive.Entries
                        .FirstOrDefault(entry => string.Equals(
                            Path.GetFileName(entry.FullName),
                            expectedDepsFile,
                            StringComparison.OrdinalIgnoreCase));

                    if (depsEntry == null)
                    {
                        // A missing deps file means no local dependencies are required. Only the
                        // main assembly is checked then.
                        return [];
                    }

                    using Stream depsStream = depsEntry.Open();
                    using JsonDocument depsDocument = JsonDocument.Parse(depsStream);
                    return GetExpectedLocalDependencyAssemblies(depsDocument, rootAssemblyName);
                });
        }

        /// <summary>
        /// Validates that an extracted controller directory contains all required files.
        /// </summary>
        /// <param name="controllerName">The controller name.</param>
        /// <param name="controllerDirectoryPath">Path to the extracted controller directory.</param>
        public static void ValidateExtractedContents(string controllerName, string controllerDirectoryPath)
        {
            ValidateExtractedContents(controllerName, controllerDirectoryPath, null);
        }

        /// <summary>
        /// Validates that an extracted controller directory contains all required files.
        /// </summary>
        /// <param name="controllerName">The controller name.</param>
        /// <param name="controllerDirectoryPath">Path to the extracted controller directory.</param>
        /// <param name="controllerAssemblyName">
        /// Optional root assembly name taken from the controller manifest. Exact
        /// when the manifest is present; without it the conventional
        /// `ObneFen.Controller.{Name}` is assumed, which a prefix-distributed
        /// application does not satisfy.
        /// </param>
        public static void ValidateExtractedContents(
            string controllerName,
            string controllerDirectoryPath,
            string? controllerAssemblyName = null)
        {
            // This searches subfolders too and flattens them to file names, so a DLL in any
            // subfolder satisfies the check.
            HashSet<string> filenames = Directory.GetFiles(controllerDirectoryPath, "*", SearchOption.AllDirectories)
                .Select(Path.GetFileName)
                .Where(name => !string.IsNullOrWhiteSpace(name))
                .OfType<string>()
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            if (string.IsNullOrWhiteSpace(controllerAssemblyName))
            {
                controllerAssemblyName = TryReadManifestAssemblyName(controllerDirectoryPath);
            }

            string rootAssemblyName = ResolveRootAssemblyName(controllerName, controllerAssemblyName, filenames);

            // Unlike the archive path, this has no "at least one DLL" check and no manifest gate.
            // The main assembly is always required here.
            ValidateFileSet(
                filenames,
                controllerName,
                rootAssemblyName,
                controllerDirectoryPath,
                () =>
                {
                    string expectedDepsFile = rootAssemblyName + ".deps.json";
                    string? depsPath = Directory.GetFiles(controllerDirectoryPath, expectedDepsFile, SearchOption.AllDirectories)
                        .FirstOrDefault();

                    if (string.IsNullOrWhiteSpace(depsPath))
                    {
                        return [];
                    }

                    using FileStream depsStream = File.OpenRead(depsPath);
                    using JsonDocument depsDocument = JsonDocument.Parse(depsStream);
                    return GetExpectedLocalDependencyAssemblies(depsDocument, rootAssemblyName);
                });
        }

        private static void ValidateFileSet(
            HashSet<string> entryFileNames,
            string controllerName,
            string rootAssemblyName,
            string sourceDisplayName,
            Func<IReadOnlyList<string>> getExpectedDependencyAssemblies)
        {
            // For example, a root name of "ObneFen.Controller.Foo" requires
            // "ObneFen.Controller.Foo.dll".
            string expectedMainAssembly = rootAssemblyName + ".dll";
            if (!entryFileNames.Contains(expectedMainAssembly))
            {
                throw new InvalidDataException($"Controller archive for '{controllerName}' is missing the main assembly '{expectedMainAssembly}'.");
            }

            foreach (string expectedAssembly in getExpectedDependencyAssemblies())
            {
                if (!entryFileNames.Contains(expectedAssembly))
                {
                    throw new InvalidDataException($"Controller archive '{sourceDisplayName}' is missing required local dependency '{expectedAssembly}'.");
                }
            }
        }

        /// <summary>
        /// Returns "{name}.dll" for each library in the deps "libraries" object whose name starts
        /// with the root name plus a dot. For example, with root "ObneFen.Controller.Foo",
        /// "ObneFen.Controller.Foo.Shared/1.0.0" yields "ObneFen.Controller.Foo.Shared.dll". Other
        /// libraries are ignored, because they are assumed to come from packages or the runtime.
        /// </summary>
        private static IReadOnlyList<string> GetExpectedLocalDependencyAssemblies(JsonDocument depsDocument, string rootAssemblyName)
        {
            // A deps file with no "libraries" object is treated as having no local dependencies,
            // not as an error.
            if (!depsDocument.RootElement.TryGetProperty("libraries", out JsonElement libraries)
                || libraries.ValueKind != JsonValueKind.Object)
            {
                return [];
            }

            // A case-insensitive set, so the same library listed under several versions gives one
            // expected DLL.
            HashSet<string> expectedAssemblies = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            string expectedPrefix = rootAssemblyName + ".";

            foreach (JsonProperty library in libraries.EnumerateObject())
            {
                // Library keys have the form "Name/Version". Only the part before the first slash
                // is kept.
                string assemblyName = library.Name.Split('/')[0];
                if (!assemblyName.StartsWith(expectedPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // This can only match if the root name itself ends with a dot, because the prefix
                // check already requires a dot after the root name.
                if (string.Equals(assemblyName, rootAssemblyName, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                expectedAssemblies.Add(assemblyName + ".dll");
            }

            return expectedAssemblies.ToList();
        }

        /// <summary>
        /// Reads the assembly name from the controller.json manifest stream.
        /// </summary>
        /// <param name="archive">The zip archive to read from.</param>
        /// <returns>The assembly name, or <c>null</c> if not found.</returns>
        private static string? TryReadManifestAssemblyName(ZipArchive archive)
        {
            // GetEntry looks up the exact path, so only a controller.json at the archive root is
            // found.
            var manifestEntry = archive.GetEntry(MANIFEST_FILENAME);

            if (manifestEntry == null)
            {
                return null;
            }

            try
            {
                using Stream manifestStream = manifestEntry.Open();
                return ReadAssemblyNameFromManifest(manifestStream);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the assembly name from a controller.json manifest file in the given directory.
        /// </summary>
        /// <param name="controllerDirectoryPath">The extracted controller directory.</param>
        /// <returns>The assembly name, or <c>null</c> if not found.</returns>
        private static string? TryReadManifestAssemblyName(string controllerDirectoryPath)
        {
            string manifestPath = Path.Combine(controllerDirectoryPath, MANIFEST_FILENAME);

            if (!File.Exists(manifestPath))
            {
                // Try searching recursively
                manifestPath = Directory.GetFiles(controllerDirectoryPath, MANIFEST_FILENAME, SearchOption.AllDirectories)
                    .FirstOrDefault() ?? "";
            }

            if (string.IsNullOrEmpty(manifestPath) || !File.Exists(manifestPath))
            {
                return null;
            }

            try
            {
                using FileStream manifestStream = File.OpenRead(manifestPath);
                return ReadAssemblyNameFromManifest(manifestStream);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the assembly name from a controller.json manifest stream.
        /// </summary>
        /// <param name="manifestStream">The manifest stream.</param>
        /// <returns>The assembly name, or <c>null</c> if not found.</returns>
        private static string? ReadAssemblyNameFromManifest(Stream manifestStream)
        {
            using JsonDocument doc = JsonDocument.Parse(manifestStream);
            JsonElement root = doc.RootElement;

            if (root.ValueKind != JsonValueKind.Object)
            {
                return null;
            }

            foreach (JsonProperty prop in root.EnumerateObject())
            {
                // The key is matched case-insensitively, and the first match decides. A non-string
                // or blank value gives null rather than searching on.
                if (string.Equals(prop.Name, "assemblyName", StringComparison.OrdinalIgnoreCase))
                {
                    string? assemblyName = prop.Value.ValueKind == JsonValueKind.String
                        ? prop.Value.GetString()
                        : null;
                    return string.IsNullOrWhiteSpace(assemblyName) ? null : assemblyName;
                }
            }

            return null;
        }

        /// <summary>
        /// Order of precedence: the explicit name, then "ObneFen.Controller.{controllerName}" if
        /// that DLL is present, then a single "ObneFen.Controller.*.deps.json" in the file set.
        /// Otherwise the conventional name is returned even though it is absent, so the
        /// main-assembly check fails with that name.
        /// </summary>
        private static string ResolveRootAssemblyName(
            string controllerName,
            string? controllerAssemblyName,
            HashSet<string> entryFileNames)
        {
            if (!string.IsNullOrWhiteSpace(controllerAssemblyName))
            {
                return controllerAssemblyName;
            }

            string defaultRootAssemblyName = "ObneFen.Controller." + controllerName;
            if (entryFileNames.Contains(defaultRootAssemblyName + ".dll"))
            {
                return defaultRootAssemblyName;
            }

            List<string> inferredCandidates = entryFileNames
                .Where(me => me.EndsWith(".deps.json", StringComparison.OrdinalIgnoreCase))
                .Where(me => me.StartsWith("ObneFen.Controller.", StringComparison.OrdinalIgnoreCase))
                .Select(me => me[..^".deps.json".Length])
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();

            // With zero or several candidate deps files the choice is ambiguous, so none is
            // guessed.
            if (inferredCandidates.Count == 1)
            {
                return inferredCandidates[0];
            }

            return defaultRootAssemblyName;
        }
    }
}
