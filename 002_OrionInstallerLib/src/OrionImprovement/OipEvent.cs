/*
 * Describes one tracked installer step as OipClient queues it and uploads it in batches.
 */
using System;

namespace OrionInstallerLib.OrionImprovement
{
    public class OipEvent {
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Assigned from OipClient's per-client counter, starting at 1. It orders events and
        /// identifies batch ranges.
        /// </summary>
        public int Index { get; set; }

        public string EventType { get; set; }

        public string EventName { get; set; }

        public long DurationMs { get; set; }

        public bool Succeeded { get; set; }

        public string Message { get; set; }
    }
}
