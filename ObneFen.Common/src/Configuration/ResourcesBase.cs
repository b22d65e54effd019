using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Resources;
using ObneFen.Common.Interfaces;

namespace ObneFen.Common.Configuration;

/// <summary>
/// Reads the resource set named after <typeparamref name="TResource"/> (its full name, as a .resx file compiles it) from an
/// assembly. Entries whose name is a number, optionally after a non-digit prefix (e.g. <c>_5001</c>), are the exception texts.
/// </summary>
/// <typeparam name="TResource">The class the resources are named after.</typeparam>
public class ResourcesBase<TResource> : IResources where TResource : class
{
    public ResourcesBase(Assembly assembly)
    {
        var exceptions = new Dictionary<int, string>();

        try
        {
            var manager = new ResourceManager(typeof(TResource).FullName!, assembly);
            var set = manager.GetResourceSet(CultureInfo.CurrentUICulture, true, true);

            if (set is not null)
            {
                foreach (DictionaryEntry entry in set)
                {
                    var key = new string(entry.Key.ToString()!.SkipWhile(c => !char.IsDigit(c)).ToArray());

                    if (entry.Value is string text && int.TryParse(key, NumberStyles.None, CultureInfo.InvariantCulture, out var code))
                        exceptions[code] = text;
                }
            }
        }
        catch (MissingManifestResourceException)
        {
            // a module without resources has an empty set
        }

        Exceptions = exceptions;
    }

    /// <inheritdoc />
    public IReadOnlyDictionary<int, string> Exceptions { get; }
}
