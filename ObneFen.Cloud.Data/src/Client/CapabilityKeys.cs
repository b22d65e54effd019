namespace ObneFen.Cloud.Data.Client
{
    /// <summary>
    /// Provides stable capability keys used by Node Client and Node Server communication.
    /// </summary>
    public static class CapabilityKeys
    {
        /// <summary>
        /// These are matched as exact strings, and consts compile into callers, so a change needs
        /// both sides rebuilt.
        /// </summary>
        public const string CpuBenchmarkGflops = "cpu-benchmark-gflops";
        public const string ClientVersion = "client-version";
    }
}
