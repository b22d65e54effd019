// CloudStandIn gateway part: how the stand-in shows what clients reported as JSON. Not the real cloud.
using System.Text.Json;
using System.Text.Json.Serialization;
using ObneFen.Cloud.Data.Processing;

namespace CloudStandIn;

public static class GatewayJson
{
    public static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web)
    {
        ReferenceHandler = ReferenceHandler.IgnoreCycles,
        NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
    };

    /// <summary>A task result with its returned variables as name, type and value.</summary>
    public static object Describe(NodeTaskResult result) => new
    {
        result.TaskId,
        result.JobId,
        result.Success,
        result.ErrorMessage,
        result.ExecutionStartedAtUtc,
        result.ExecutionCompletedAtUtc,
        ReturnedValues = result.ReturnedValues?.Select(v => new { v.Name, Type = v.GetType().Name, Value = Value(v.Value) }).ToArray(),
    };

    private static object? Value(object? value)
    {
        try
        {
            return JsonSerializer.SerializeToElement(value, Options);
        }
        catch (Exception)
        {
            return value?.ToString();
        }
    }
}
