namespace ObneFen.Engine.Data.Attributes;

/// <summary>
/// Marks an activity as capable of running multiple instances concurrently
/// on the same client.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
public sealed class CanRunInParallelOnClientAttribute : Attribute
{
    /// <summary>
    /// Inherited is true, so derived classes carry this flag unless they declare their own.
    /// </summary>
    public CanRunInParallelOnClientAttribute(bool canRunInParallel)
    {
        CanRunInParallel = canRunInParallel;
    }

    public bool CanRunInParallel { get; }
}
