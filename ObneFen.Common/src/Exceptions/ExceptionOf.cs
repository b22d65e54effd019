namespace ObneFen.Common.Exceptions;

/// <summary>
/// An exception raised by the service <typeparamref name="T"/>, so callers can tell which service failed.
/// </summary>
/// <typeparam name="T">The failing service, usually an interface.</typeparam>
public class ExceptionOf<T> : Exception
{
    public ExceptionOf(string message) : base(message)
    {
    }
}
