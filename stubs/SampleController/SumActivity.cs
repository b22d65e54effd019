// Stand-in controller plug-in (see SampleControllerNode): the activity it runs.
using MemoryPack;
using ObneFen.Engine.Data.Attributes;
using ObneFen.Engine.Data.Utils;
using ObneFen.Engine.Interfaces;

namespace ObneFen.Controller.Sample;

/// <summary>
/// Adds the pool variables named <see cref="Left"/> and <see cref="Right"/> into the variable named <see cref="Result"/>,
/// in <see cref="StagesCount"/> stages spread over <see cref="DelayMilliseconds"/>.
/// </summary>
[Activity("SampleSum")]
[MemoryPackable]
public partial class SumActivity : IWitActivity
{
    public string Left              { get; set; } = "";

    public string Right             { get; set; } = "";

    public string Result            { get; set; } = "";

    public int    DelayMilliseconds { get; set; }

    [MemoryPackIgnore]
    public int    StagesCount       => 4;

    [MemoryPackIgnore]
    public bool   CanReportProgress => true;

    public string GetOperatorType() => GetType().GetOperatorType<OperatorAttribute>();

    public object Clone() => MemberwiseClone();
}
