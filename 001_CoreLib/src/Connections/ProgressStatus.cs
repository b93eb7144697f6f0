/*
 * Pairs a percentage with the sync request it reports on.
 */
namespace CoreLib.Connections
{
    class ProgressStatus
    {
        public int perc { get; set; }
        public XSyncData xdata { get; set; }
    }
}
