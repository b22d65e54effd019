namespace ObneFen.Common.Attributes;

/// <summary>
/// Marks a property that <see cref="ObneFen.Common.Abstract.ModelBase.ToString"/> prints.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class ToStringAttribute : Attribute
{
    /// <summary>
    /// Optional format string for formattable values (e.g. "0.00").
    /// </summary>
    public string? Format { get; set; }
}
