namespace ObneFen.Cloud.Documents;

/// <summary>
/// Thrown when a byte buffer cannot be parsed as a valid <c>JobRequest</c>.
/// </summary>
public sealed class JobRequestFormatException : Exception
{
    /// <summary>Initializes with the offending reason.</summary>
    /// <param name="message">Short description of the failure (no PII).</param>
    /// <param name="innerException">Underlying parse / IO exception, when available.</param>
    public JobRequestFormatException(string message, Exception? innerException = null)
        : base(message, innerException)
    {
    }
}
