/*
 * Holds the outcome of one task run for a job, and supports value comparison and copying. The
 * error message is repaired on assignment so that it never holds unpaired UTF-16 surrogates.
 */
using System;
using System.Linq;
using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;
using ObneFen.Engine.Interfaces;

namespace ObneFen.Cloud.Data.Processing;

[MemoryPackable]
public partial class NodeTaskResult : ModelBase
{
    /// <summary>
    /// Backing field for ErrorMessage, written only through its setter, so it always holds the
    /// sanitized form.
    /// </summary>
    private string? m_errorMessage;

    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        // Null or any other ModelBase type compares unequal.
        if (modelBase is not NodeTaskResult other) return false;

        return TaskId.Is(other.TaskId) &&
               Success.Is(other.Success) &&
               ErrorMessage.Is(other.ErrorMessage) &&
               ReturnedValues.Check(other.ReturnedValues) &&
               ExecutionStartedAtUtc.Is(other.ExecutionStartedAtUtc) &&
               ExecutionCompletedAtUtc.Is(other.ExecutionCompletedAtUtc) &&
               JobId.Is(other.JobId);
    }

    public override ModelBase Clone()
    {
        return new NodeTaskResult
        {
            TaskId = TaskId,
            Success = Success,
            ErrorMessage = ErrorMessage,
            ReturnedValues = ReturnedValues?.Select(v => v is ModelBase mb ? (IWitVariable)mb.Clone() : v).ToArray(),
            ExecutionStartedAtUtc = ExecutionStartedAtUtc,
            ExecutionCompletedAtUtc = ExecutionCompletedAtUtc,
            JobId = JobId
        };
    }

    [MemoryPackOrder(0)] public Guid TaskId { get; set; }
    [MemoryPackOrder(1)] public bool Success { get; set; }

    [MemoryPackOrder(2)]
    public string? ErrorMessage
    {
        get => m_errorMessage;
        // Clone assigns through this setter again; sanitizing an already sanitized string returns
        // it unchanged, so copies still compare equal.
        set => m_errorMessage = SanitizeUtf16(value);
    }

    [MemoryPackOrder(3)]
    [MemoryPackAllowSerialize]
    public IWitVariable[]? ReturnedValues { get; set; }

    [MemoryPackOrder(4)] public DateTime ExecutionStartedAtUtc { get; set; }
    [MemoryPackOrder(5)] public DateTime ExecutionCompletedAtUtc { get; set; }

    /// <summary>Job the task belonged to.</summary>
    [MemoryPackOrder(6)] public Guid JobId { get; set; }

    /// <summary>
    /// Replaces lone (unpaired) UTF-16 surrogate code units with U+FFFD.
    /// </summary>
    private static string? SanitizeUtf16(string? value)
    {
        // Null and empty strings are returned as they are.
        if (string.IsNullOrEmpty(value))
            return value;

        // Fast scan to first surrogate; the common case (no surrogates) returns unchanged.
        var hasSurrogate = false;
        for (var i = 0; i < value.Length; i++)
        {
            if (char.IsSurrogate(value[i]))
            {
                hasSurrogate = true;
                break;
            }
        }

        if (!hasSurrogate)
            return value;

        // Each input code unit produces exactly one output unit, so the input length is the exact
        // final capacity.
        var sb = new System.Text.StringBuilder(value.Length);

        for (var i = 0; i < value.Length; i++)
        {
            var c = value[i];

            if (char.IsHighSurrogate(c))
            {
                // A high surrogate survives only when a low surrogate follows it; one at the end
                // of the string or before a plain letter is replaced.
                if (i + 1 < value.Length && char.IsLowSurrogate(value[i + 1]))
                {
                    sb.Append(c);
                    sb.Append(value[i + 1]);
                    // Skips the low half already appended so the next pass does not see it as a
                    // lone low surrogate.
                    i++;
                }
                else
                {
                    sb.Append('�');
                }
            }
            else if (char.IsLowSurrogate(c))
            {
                // Reached only for a low surrogate with no high surrogate just before it, because
                // paired halves are consumed at the high half.
                sb.Append('�');
            }
            else
            {
                sb.Append(c);
            }
        }

        return sb.ToString();
    }
}
