using Microsoft.Extensions.Logging;

namespace ObneFen.Common.Logging;

/// <summary>
/// A logger writing one line per entry to the console, from <see cref="MinLevel"/> up.
/// </summary>
public class SimpleLogger : ILogger
{
    public SimpleLogger(string categoryName, LogLevel minLevel)
    {
        CategoryName = categoryName;
        MinLevel     = minLevel;
    }

    public string   CategoryName { get; }

    public LogLevel MinLevel     { get; }

    public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

    public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None && logLevel >= MinLevel;

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
    {
        if (!IsEnabled(logLevel))
            return;

        var line = $"{DateTime.Now:HH:mm:ss.fff} [{logLevel}] {CategoryName}: {formatter(state, exception)}";

        Console.WriteLine(exception is null ? line : line + Environment.NewLine + exception);
    }
}
