using ObleVex.Base;
using ObleVex.Scan;

namespace ObleVex.Sync
{
    /// <summary>
    /// Forwards one camera's queries and reports to a shared syncer under its ID.
    /// </summary>
    internal sealed class DepthAlignedSynced : ISynced<PayloadHeader>
    {
        private readonly ISyncer<PayloadHeader> syncer;

        public int ID { get; private set; }

        /// <summary>
        /// ID stays 0 with this constructor, so it shares slot 0 of the syncer.
        /// </summary>
        internal DepthAlignedSynced(ISyncer<PayloadHeader> syncer)
        {
            this.syncer = syncer;
        }

        internal DepthAlignedSynced(int id, ISyncer<PayloadHeader> syncer)
        {
            this.syncer = syncer;
            ID = id;
        }
        /// <summary>
        /// This delegate is invoked with the purpose of determining weather we should continue with this master next header or not.
        /// The sync may then decide to keep or discard us in the search of the best acceptable answer.
        /// </summary>
        public bool Query(ref PayloadHeader next)
        {
            return syncer.MasterQuery(ID, ref next);
        }
        /// <summary>
        /// Processing Report by this particular synced is delegated to the responsible syncer.
        /// </summary>
        public void Report(PayloadHeader last, PayloadHeader next)
        {
            syncer.MasterReport(ID, last, next);
        }
    }
}
