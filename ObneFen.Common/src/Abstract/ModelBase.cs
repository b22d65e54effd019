using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Text;
using ObneFen.Common.Aspects;
using ObneFen.Common.Attributes;

namespace ObneFen.Common.Abstract;

/// <summary>
/// Base of the data models: structural comparison (<see cref="Is"/>), deep copy (<see cref="Clone"/>), a <see cref="ToString"/>
/// over the properties marked <see cref="ToStringAttribute"/> and change notification for <see cref="NotifyAttribute"/>.
/// </summary>
/// <remarks>
/// Declares no public instance property or field: MemoryPack would serialize it into every derived packable class.
/// </remarks>
public abstract class ModelBase : ICloneable, INotifyPropertyChanged, INotifySource
{
    /// <summary>
    /// Default tolerance for floating-point members in <see cref="Is"/>.
    /// </summary>
    public const double TOLERANCE = 1e-7;

    protected ModelBase()
    {
    }

    /// <inheritdoc/>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Structural equality: false for null or another type; floating members within <paramref name="tolerance"/>.
    /// </summary>
    public abstract bool Is(ModelBase modelBase, double tolerance = TOLERANCE);

    /// <summary>
    /// Deep copy.
    /// </summary>
    public abstract ModelBase Clone();

    object ICloneable.Clone() => Clone();

    /// <summary>
    /// Raises <see cref="PropertyChanged"/>.
    /// </summary>
    protected virtual void RaisePropertyChanged(string? propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    void INotifySource.Raise(string propertyName) => RaisePropertyChanged(propertyName);

    /// <summary>
    /// The type name followed by the properties marked <see cref="ToStringAttribute"/>, e.g. <c>Result { Status = Ok }</c>.
    /// </summary>
    public override string ToString()
    {
        var builder = new StringBuilder(GetType().Name);
        var first = true;

        foreach (var property in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            var attribute = property.GetCustomAttribute<ToStringAttribute>();
            if (attribute is null || property.GetIndexParameters().Length > 0)
                continue;

            builder.Append(first ? " { " : ", ").Append(property.Name).Append(" = ")
                .Append(FormatValue(property.GetValue(this), attribute.Format));
            first = false;
        }

        if (!first)
            builder.Append(" }");

        return builder.ToString();
    }

    private static string FormatValue(object? value, string? format)
    {
        switch (value)
        {
            case null:
                return "null";
            case string text:
                return text;
            case IFormattable formattable when format is not null:
                return formattable.ToString(format, CultureInfo.InvariantCulture);
            case System.Collections.IDictionary dictionary:
                var pairs = new List<string>();
                foreach (System.Collections.DictionaryEntry entry in dictionary)
                    pairs.Add($"{FormatValue(entry.Key, null)}: {FormatValue(entry.Value, format)}");
                return "{" + string.Join(", ", pairs) + "}";
            case System.Collections.IEnumerable sequence:
                var items = new List<string>();
                foreach (var item in sequence)
                    items.Add(FormatValue(item, format));
                return "[" + string.Join(", ", items) + "]";
            case IFormattable formattable:
                return formattable.ToString(null, CultureInfo.InvariantCulture);
            default:
                return value.ToString() ?? string.Empty;
        }
    }
}
