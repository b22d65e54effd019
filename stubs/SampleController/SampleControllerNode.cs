// Stand-in controller plug-in: the real controllers come from the cloud and can't be had here. It registers one
// activity (SampleSum) with its processing and benchmark, so that controller sync, load, tasks and benchmarks run for real.
using Microsoft.Extensions.DependencyInjection;
using ObneFen.Engine.Data.Utils;
using ObneFen.Engine.Interfaces;

namespace ObneFen.Controller.Sample;

/// <summary>
/// The node-side entry of the sample controller.
/// </summary>
public sealed class SampleControllerNode : IWitControllerNode
{
    public void Initialize(IServiceCollection services)
    {
        services.AddActivityAdapter<SumActivity, SumActivityAdapter>();
    }
}
