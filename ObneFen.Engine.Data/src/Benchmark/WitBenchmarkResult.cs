/*
 * Carries the outcome of a benchmark as a MemoryPack-serializable model: a rate in a named unit,
 * elapsed time, iteration count, an optional dataset id and optional extra string pairs, with
 * comparison and copying.
 */
using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Attributes;
using ObneFen.Common.Collections;
using ObneFen.Common.Values;
using ObneFen.Engine.Interfaces;

namespace ObneFen.Engine.Data.Benchmark;

[MemoryPackable]
public partial class WitBenchmarkResult : ModelBase, IWitBenchmarkResult
{
   /// <summary>
   /// A fresh result reports a rate of 1.0 in the unit task@v0, with zero time, zero iterations and
   /// no dataset or extra values.
   /// </summary>
   public WitBenchmarkResult()
   {
      Rate       = 1.0;
      Unit       = "task@v0";
      Elapsed    = TimeSpan.Zero;
      Iterations = 0;
      DatasetId  = null;
      Custom     = null;
   }

   /// <summary>
   /// Each read builds a new result, so changes to it never reach other callers.
   /// </summary>
   public static IWitBenchmarkResult Default => new WitBenchmarkResult();

   [ToString(Format = "0.00")]
   public double                              Rate          { get; set; }

   public string                              Unit          { get; set; }

   [ToString]
   public TimeSpan                            Elapsed       { get; set; }

   [ToString]
   public long                                Iterations    { get; set; }

   // ReSharper disable once UnusedAutoPropertyAccessor.Global
   public string?                             DatasetId     { get; set; }

   public IReadOnlyDictionary<string, string>? Custom       { get; set; }

   /// <summary>
   /// The tolerance is passed only to the Rate comparison, and the other members, including the
   /// Custom pairs checked through CollectionUtils, are compared without it.
   /// </summary>
   public override bool Is(
      ModelBase modelBase,
      double    tolerance = TOLERANCE)
      => modelBase is WitBenchmarkResult p      &&
         Rate       .Is(p.Rate, tolerance)      &&
         Unit       .Is(p.Unit)                 &&
         Elapsed    .Is(p.Elapsed)              &&
         Iterations .Is(p.Iterations)           &&
         DatasetId  .Is(p.DatasetId)            &&
         CollectionUtils.Is<KeyValuePair<string, string>>(Custom, p.Custom);

   /// <summary>
   /// Custom is copied into a new dictionary, so the clone does not share it with this result, and
   /// a null Custom stays null.
   /// </summary>
   public override WitBenchmarkResult Clone()
      => new()
      {
         Rate       = Rate,
         Unit       = Unit,
         Elapsed    = Elapsed,
         Iterations = Iterations,
         DatasetId  = DatasetId,
         Custom     = Custom?.ToDictionary(kv => kv.Key, kv => kv.Value)
      };
}
