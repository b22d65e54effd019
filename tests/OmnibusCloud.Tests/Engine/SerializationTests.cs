using MemoryPack;
using ObneFen.Cloud.Data.Processing;
using ObneFen.Common.Values;
using ObneFen.Engine.Data.Variables;
using ObneFen.Engine.Interfaces;
using Xunit;

namespace OmnibusCloud.Tests.Engine;

[Collection(EngineCollection.Name)]
public class SerializationTests(EngineFixture engine)
{
    private static T RoundTrip<T>(T value) => MemoryPackSerializer.Deserialize<T>(MemoryPackSerializer.Serialize(value))!;

    [Fact]
    public void PoolWithTheBuiltInVariablesAndAPluginActivity_RoundTrip()
    {
        var pool = new WitVariableCollection();
        pool.Add(new WitVariableObject("object", 1.5));
        pool.Add(new WitVariableObject("empty", null!));
        pool.Add(new WitVariableObjectCollection("objects", [1, "x", null]));
        pool.Add(new WitVariableTuple("tuple", [2, true]));
        pool.Add(new WitVariableTupleCollection("tuples", [[3, "y"], []]));
        var activity = engine.Sum("a", "b", "sum", 7);

        var poolCopy = RoundTrip(pool);
        var activityCopy = RoundTrip(activity);

        Assert.True(pool.Is(poolCopy));
        Assert.Equal(activity.GetType(), activityCopy.GetType());
        Assert.Equal(7, ((dynamic)activityCopy).DelayMilliseconds);
        Assert.Equal("sum", ((dynamic)activityCopy).Result);
    }

    [Fact]
    public async Task NodeTaskResultWithReturnedVariables_RoundTrips()
    {
        var pool = new WitVariableCollection();
        pool.Add(new WitVariableObject("a", 1));
        pool.Add(new WitVariableObject("b", 2));
        var (_, variables) = await engine.Node.Process(Guid.NewGuid(), engine.Sum("a", "b", "sum"), pool, ["sum"]);
        var result = new NodeTaskResult { TaskId = Guid.NewGuid(), Success = true, ReturnedValues = variables.ToArray() };

        var copy = RoundTrip(result);

        Assert.True(result.Is(copy));
        Assert.Equal(3.0, Assert.Single(copy.ReturnedValues!).Value);
    }
}
