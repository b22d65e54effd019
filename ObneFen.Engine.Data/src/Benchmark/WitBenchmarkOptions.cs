/*
 * Holds the settings for a benchmark run as a MemoryPack-serializable model, with a constructor
 * that fills in defaults, a value comparison against another instance and a member-by-member copy.
 */
using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Attributes;
using ObneFen.Common.Values;
using ObneFen.Engine.Interfaces;

namespace ObneFen.Engine.Data.Benchmark;

[MemoryPackable]
public partial class WitBenchmarkOptions : ModelBase, IWitBenchmarkOptions
{
   /// <summary>
   /// The defaults are at least 1.5 seconds of measuring, one warmup iteration, a parallelism of
   /// one, no dataset path and diagnostics off.
   /// </summary>
   public WitBenchmarkOptions()
   {
      MinDuration          = TimeSpan.FromSeconds(1.5);
      WarmupIterations     = 1;
      DegreeOfParallelism  = 1;
      DatasetPath          = null;
      Diagnostics          = false;
   }

   /// <summary>
   /// Each read builds a new instance, so a caller that changes the returned options does not
   /// change the defaults other callers get.
   /// </summary>
   public static IWitBenchmarkOptions Default => new WitBenchmarkOptions();

   [ToString]
   public TimeSpan            MinDuration         { get; set; }

   [ToString]
   public int                 WarmupIterations    { get; set; }

   [ToString]
   public int?                DegreeOfParallelism { get; set; }

   public string?             DatasetPath         { get; set; }

   public bool                Diagnostics         { get; set; }

   /// <summary>
   /// Returns true only when the other model is also a WitBenchmarkOptions and all five settings
   /// match.
   /// </summary>
   public override bool Is(
      ModelBase modelBase,
      double    tolerance = TOLERANCE)
      => modelBase is WitBenchmarkOptions p      &&
         MinDuration        .Is(p.MinDuration)   &&
         WarmupIterations   .Is(p.WarmupIterations) &&
         DegreeOfParallelism.Is(p.DegreeOfParallelism) &&
         DatasetPath        .Is(p.DatasetPath)   &&
         Diagnostics        .Is(p.Diagnostics);

   public override WitBenchmarkOptions Clone()
      => new()
      {
         MinDuration          = MinDuration,
         WarmupIterations     = WarmupIterations,
         DegreeOfParallelism  = DegreeOfParallelism,
         DatasetPath          = DatasetPath,
         Diagnostics          = Diagnostics
      };
}
