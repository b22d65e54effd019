using ObneFen.Engine;
using ObneFen.Engine.Interfaces;
using Xunit;

namespace OmnibusCloud.Tests.Engine;

/// <summary>
/// Tests using the <see cref="WitEngineNode"/> singleton run one at a time in this collection.
/// </summary>
[CollectionDefinition(Name)]
public sealed class EngineCollection : ICollectionFixture<EngineFixture>
{
    public const string Name = "WitEngineNode";
}

/// <summary>
/// The engine loaded with the sample controller the build copies to SampleController/ (plug-in folder Sample/).
/// </summary>
public sealed class EngineFixture
{
    public EngineFixture()
    {
        Node.Reload(moduleFolder: ModuleFolder);
    }

    public static string ModuleFolder => Path.Combine(AppContext.BaseDirectory, "SampleController");

    public WitEngineNode Node => (WitEngineNode)WitEngineNode.Instance;

    /// <summary>
    /// A SampleSum activity of the loaded plug-in: left + right into result.
    /// </summary>
    public IWitActivity Sum(string left, string right, string result, int delayMilliseconds = 0)
    {
        var type = System.Runtime.Loader.AssemblyLoadContext.All
            .SelectMany(context => context.Assemblies)
            .Last(assembly => assembly.GetName().Name == "ObneFen.Controller.Sample")
            .GetType("ObneFen.Controller.Sample.SumActivity", true)!;
        dynamic activity = Activator.CreateInstance(type)!;

        activity.Left = left;
        activity.Right = right;
        activity.Result = result;
        activity.DelayMilliseconds = delayMilliseconds;

        return (IWitActivity)activity;
    }
}
