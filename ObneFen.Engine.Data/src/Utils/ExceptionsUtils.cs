/*
 * Flattens an exception and its chain of inner exceptions into text, one message per line,
 * outermost first.
 */
using System;
using System.Text;

namespace ObneFen.Engine.Data.Utils;

public static class ExceptionsUtils
{
    public static  string                        GetText(this Exception            me)
    {
        var builder = new StringBuilder();
        
        AppendText(me, builder);
        
        return builder.ToString();
    }

    private static void                          AppendText(
        Exception                    exception,
        StringBuilder                builder)
    {
        // A message that is null or empty adds no line, but the walk still goes on to the inner
        // exception.
        if(!string.IsNullOrEmpty(exception.Message))
        {
            builder.AppendLine(exception.Message);
        }

        if(exception.InnerException != null)
        {
            // Only InnerException is followed, so an AggregateException contributes just its first
            // inner exception.
            AppendText(exception.InnerException, builder);
        }
    }
}
