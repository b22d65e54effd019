namespace ObneFen.Cloud.Client;

/// <summary>
/// Looks up the program's hidden texts by id.
/// </summary>
/// <remarks>
/// The texts themselves are not part of this source: a lookup yields a neutral token naming the id.
/// </remarks>
public static class Ls
{
    /// <summary>
    /// Gets the text with the given id.
    /// </summary>
    /// <param name="id">Text id.</param>
    /// <returns>A neutral token naming the id.</returns>
    public static string um(uint id) => $"#{id:x8}";
}
