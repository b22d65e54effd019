using System.IO.Compression;
using System.Text;
using ObneFen.Cloud.Auth.Sessions;
using ObneFen.Cloud.Data.Client;
using ObneFen.Cloud.Data.Controllers;
using ObneFen.Cloud.Data.Dashboard;
using ObneFen.Cloud.Data.Processing;
using ObneFen.Cloud.Data.Rating;
using ObneFen.Cloud.SecureStorage;
using ObneFen.Engine.Data.Capabilities;
using ObneFen.Engine.Interfaces;
using ObneFen.Identity.Contracts.Shared.Results;
using Xunit;

namespace OmnibusCloud.Tests.Common;

/// <summary>
/// The library jobs L1-L7 through the parts' own code.
/// </summary>
public class LibraryJobTests
{
    private static CloudClient Client(string cpu, string gpu, string? gflops = null) => new()
    {
        Id = Guid.NewGuid(),
        Capabilities = new WitCapabilities
        {
            Cpu = new WitCapabilitiesCpu { ModelName = cpu, LogicalCoreCount = 8 },
            Memory = new WitCapabilitiesMemory { TotalRamMb = 16384 },
            Gpus = [new WitCapabilitiesGpu { ModelName = gpu, GpuType = GpuType.Integrated }],
            CustomProperties = gflops is null ? [] : new() { ["cpu-benchmark-gflops"] = gflops }
        }
    };

    [Fact]
    public void L1_RatesAClientAgainstAParsedBenchmarkList()
    {
        const string cpuFeed = """{ "data": [ 7, { "name": "Intel Core i7-8700 @ 3.20GHz", "cpumark": "13,000" }, """
                             + """{ "name": "AMD Ryzen 5 5600X", "cpumark": 21900 } ] }""";
        var references = BenchmarkListParser.Parse(BenchmarkDeviceKind.Cpu, cpuFeed)
            .Concat(BenchmarkListParser.Parse(BenchmarkDeviceKind.Gpu, """{ "data": [ { "name": "GeForce RTX 4080", "g3d": 34000 } ] }"""));
        var store = new BenchmarkReferenceStoreInMemory(references);

        var rating = ClientRatingResolver.Resolve(Client("Intel(R) Core(TM) i7-8700 CPU @ 3.20GHz", "AMD Ryzen 5 5600X with Radeon Graphics"), store);

        Assert.Equal("intel core i7 8700", ModelNameNormalizer.Normalize("Intel® Core™ i7-8700 CPU @ 3.20GHz"));
        Assert.Equal(2, store.Entries(BenchmarkDeviceKind.Cpu).Count);
        Assert.Equal((MatchConfidence.Exact, 13000d), (rating.CpuConfidence, rating.CpuScore));
        Assert.Equal(21900 * 0.5, rating.GpuScore);
        Assert.Equal(MatchConfidence.Strong, BenchmarkMatcher.Resolve(BenchmarkDeviceKind.Gpu, "NVIDIA GeForce RTX 4080", store)!.Confidence);
        Assert.Empty(BenchmarkListParser.Parse(BenchmarkDeviceKind.Cpu, "[1, 2]"));
    }

    [Fact]
    public void L2_SumsCapacityOverOnlineAndRegisteredClients()
    {
        CloudClient measured = Client("a", "b", "10.5"), unmeasured = Client("c", "d");
        var ratings = new Dictionary<Guid, ClientReferenceRating> { [measured.Id] = new() { ClientId = measured.Id, CpuScore = 1200 } };

        var compute = ComputeCapacityCalculator.Aggregate([measured], [measured, unmeasured]);
        var fleet = FleetCapacityCalculator.Aggregate([measured], [measured, unmeasured], ratings, new BenchmarkReferenceStoreInMemory([]));

        Assert.Equal((10.5, 10.5, 1, 2, 1), (compute.OnlineGflops, compute.RegisteredGflops, compute.OnlineNodes, compute.RegisteredNodes, compute.MeasuredNodes));
        Assert.Equal((1200d, 1, 16, 2), (fleet.CpuMarkRegistered, fleet.CpuMatchedNodes, fleet.CoresRegistered, fleet.GpusRegistered));
    }

    private static ZipArchive Archive(params string[] names)
    {
        var stream = new MemoryStream();
        using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, leaveOpen: true))
        {
            foreach (var name in names)
            {
                using var writer = new StreamWriter(zip.CreateEntry(name).Open());
                writer.Write(name.EndsWith(".deps.json")
                    ? """{ "libraries": { "ObneFen.Controller.Foo.Shared/1.0.0": {}, "Serilog/4.0.0": {} } }"""
                    : "{}");
            }
        }
        stream.Position = 0;
        return new ZipArchive(stream, ZipArchiveMode.Read);
    }

    [Fact]
    public void L3_ArchiveMustHoldItsLocalDependencies()
    {
        const string main = "lib/ObneFen.Controller.Foo.dll", deps = "ObneFen.Controller.Foo.deps.json";

        ControllerArchiveValidationUtils.ValidateArchiveContents(Archive(main, deps, "ObneFen.Controller.Foo.Shared.dll"), "Foo", true, "foo.zip");
        var missing = Assert.Throws<InvalidDataException>(() =>
            ControllerArchiveValidationUtils.ValidateArchiveContents(Archive(main, deps), "Foo", true, "foo.zip"));
        Assert.Contains("ObneFen.Controller.Foo.Shared.dll", missing.Message);
        Assert.Throws<InvalidDataException>(() => ControllerArchiveValidationUtils.ValidateArchiveContents(Archive("readme.txt"), "Foo", false, "foo.zip"));
    }

    [Fact]
    public void L4_MapsAJobToItsInfo()
    {
        var job = new ProcessingJob { Id = Guid.NewGuid(), ScriptName = "render", RequiredControllers = ["A"], OverallProgress = 0.5, ResourceWaitAttemptCount = 3 };

        var info = job.ToInfo();
        job.RequiredControllers.Add("B");

        Assert.Equal((job.Id, "render", 0.5, 3), (info.Id, info.ScriptName, info.OverallProgress, info.ResourceWaitAttemptCount));
        Assert.Equal(["A"], info.RequiredControllers);
    }

    [Fact]
    public void L5_ResultFactoriesSetStatusAndPayload()
    {
        var typed = Result<int[]>.Success(new[] { 1, 2 });
        var failed = Result.From(false);

        Assert.True(typed.IsSuccess);
        Assert.Equal([1, 2], typed.Data!);
        Assert.Equal((ResultStatus.Failure, "Operation failed."), (failed.Status, failed.ErrorMessage));
        Assert.True(typed.Is(typed.Clone()));
        Assert.False(typed.Is(Result<int[]>.Success(new[] { 2, 1 })));
    }

    [Fact]
    public void L6_TimeWindowHandlesDaysAndMidnight()
    {
        var overnight = new TimeWindow { DayOfWeek = DayOfWeek.Monday, StartTime = new TimeOnly(22, 0), EndTime = new TimeOnly(6, 0) };

        Assert.True(overnight.Contains(new DateTime(2026, 12, 14, 2, 0, 0)));   // Monday
        Assert.False(overnight.Contains(new DateTime(2026, 12, 15, 2, 0, 0)));  // Tuesday
        Assert.False(overnight.Contains(new DateTime(2026, 12, 14, 12, 0, 0)));
    }

    [Fact]
    public void L7_SecretAndSessionSurviveAReload()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var secret = new SecretStoreFile(Path.Combine(folder, "secret.json"));
        var sessions = new SessionStore(Path.Combine(folder, "session.json"), Serilog.Core.Logger.None);
        var session = new StoredSession { RefreshToken = "r1", TokenEndpoint = "http://127.0.0.1/token", LastLoginUtc = "2026-12-13T10:00:00Z" };

        secret.Save("s3cret");
        sessions.Save(session);

        Assert.Equal("s3cret", new SecretStoreFile(secret.FilePath).Load());
        Assert.True(session.Is(sessions.Load()!));
        if (!OperatingSystem.IsWindows())
            Assert.Equal(UnixFileMode.UserRead | UnixFileMode.UserWrite, File.GetUnixFileMode(secret.FilePath));
        sessions.Clear();
        Assert.Null(sessions.Load());
        Directory.Delete(folder, true);
    }
}
