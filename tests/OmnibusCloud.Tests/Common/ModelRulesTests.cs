using MemoryPack;
using ObneFen.Cloud.Auth.Sessions;
using ObneFen.Cloud.Data.Client;
using ObneFen.Cloud.Data.Processing;
using ObneFen.Common.Collections;
using ObneFen.Common.Values;
using ObneFen.Engine.Data.Benchmark;
using ObneFen.Engine.Data.Capabilities;
using ObneFen.Engine.Interfaces;
using ObneFen.Identity.Contracts.Shared.Passkey;
using ObneFen.Identity.Contracts.Shared.Results;
using Xunit;

namespace OmnibusCloud.Tests.Common;

/// <summary>
/// The rules the models rest on: structural Is, deep Clone, ToString of marked properties, the wire round trip.
/// </summary>
public class ModelRulesTests
{
    private static CloudClient Client() => new()
    {
        Id = Guid.NewGuid(),
        Name = "node",
        UserId = "u1",
        Status = ClientStatus.Online,
        Capabilities = new WitCapabilities
        {
            Cpu = new WitCapabilitiesCpu { ModelName = "cpu", LogicalCoreCount = 4 },
            Gpus = [new WitCapabilitiesGpu { ModelName = "gpu", VRamMb = 8192, GpuType = GpuType.Discrete, SupportedFeatures = GpuFeatures.Vulkan }],
            CustomProperties = new() { ["a"] = "1" }
        },
        Schedule = new ClientSchedule
        {
            UtcOffsetMinutes = 60,
            Windows = [new TimeWindow { StartTime = new TimeOnly(8, 0), EndTime = new TimeOnly(18, 0) }, new TimeWindow { DayOfWeek = DayOfWeek.Sunday }]
        }
    };

    [Fact]
    public void CloneIsDeepAndIsComparesNestedModelsAndListOrder()
    {
        var client = Client();
        var clone = (CloudClient)client.Clone();

        Assert.True(client.Is(clone));
        clone.Schedule.Windows[0].EndTime = new TimeOnly(19, 0);
        Assert.False(client.Is(clone));
        Assert.Equal(new TimeOnly(18, 0), client.Schedule.Windows[0].EndTime);

        var reordered = (CloudClient)client.Clone();
        reordered.Schedule.Windows.Reverse();
        Assert.False(client.Is(reordered));
        Assert.False(client.Is(client.Schedule));
    }

    [Fact]
    public void ValueComparisonsHonourToleranceAndNulls()
    {
        Assert.True(1.0.Is(1.0 + 5e-8));
        Assert.False(1.0.Is(1.001));
        Assert.True(1.0.Is(1.001, 0.01));
        Assert.True(((double?)null).Is(null));
        Assert.False(((int?)3).Is(null));
        Assert.True(new List<int[]> { new[] { 1 } }.Check(new[] { new[] { 1 } }));
        Assert.False(((IEnumerable<int>?)null).Is(Array.Empty<int>()));
        Assert.True(new Dictionary<string, int> { ["a"] = 1, ["b"] = 2 }.Is(new Dictionary<string, int> { ["b"] = 2, ["a"] = 1 }));
        Assert.True(new WitBenchmarkResult { Rate = 2.0 }.Is(new WitBenchmarkResult { Rate = 2.05 }, 0.1));
    }

    [Fact]
    public void ToStringPrintsOnlyMarkedPropertiesWithTheirFormat()
    {
        var session = new StoredSession { RefreshToken = "secret-token", TokenEndpoint = "http://127.0.0.1/token" };
        var benchmark = new WitBenchmarkResult { Rate = 12.345, Iterations = 7 };

        Assert.DoesNotContain("secret-token", session.ToString());
        Assert.Contains("TokenEndpoint = http://127.0.0.1/token", session.ToString());
        Assert.Contains("Rate = 12.35", benchmark.ToString());
        Assert.Contains("Iterations = 7", benchmark.ToString());
        Assert.DoesNotContain("Unit", benchmark.ToString());
    }

    [Fact]
    public void WireDtosSurviveAMemoryPackRoundTrip()
    {
        var client = Client();
        var submission = new WitJobSubmission("render", new JobParametersSnapshot
        {
            Items = [new JobValueSnapshot("frames", 24), new JobValueSnapshot("name", "a"), new JobValueSnapshot("scale", 0.5)]
        });

        var clientCopy = MemoryPackSerializer.Deserialize<CloudClient>(MemoryPackSerializer.Serialize(client))!;
        var submissionCopy = MemoryPackSerializer.Deserialize<WitJobSubmission>(MemoryPackSerializer.Serialize(submission))!;

        Assert.True(client.Is(clientCopy));
        Assert.True(submission.Is(submissionCopy));
        Assert.IsType<int>(submissionCopy.Parameters!.Items[0].Value);
        Assert.Equal("\"required\"", System.Text.Json.JsonSerializer.Serialize(PasskeyResidentKey.Required));
    }

    [Fact]
    public void PagedSuccessWithNullItemsClonesToAnEmptyPage()
    {
        Assert.Empty(ResultPaged<int>.Success(null, 0).Clone().Items);
    }
}
