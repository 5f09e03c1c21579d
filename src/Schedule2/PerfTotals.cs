/*
 * Adds tick counts into a running sum per key; a new key starts from zero, since TryGetValue
 * leaves t at 0 when the key is absent.
 */
using System.Collections.Generic;

namespace Schedule2
{
    // Running totals that Perf records into.
    internal static class PerfTotals
    {
        internal static readonly Dictionary<string, long> Totals = new Dictionary<string, long>();

        internal static void RecPerf(string key, long ticks)
        {
            Totals.TryGetValue(key, out long t);
            Totals[key] = t + ticks;
        }
    }
}
