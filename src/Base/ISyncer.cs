namespace ObleVex.Base
{
    /// <summary>
    /// Decides each round which streams may advance; ids index per-camera arrays, so they must be
    /// below the offset count.
    /// </summary>
    internal interface ISyncer<SyncHeader> where SyncHeader : struct
    {
        /// <summary>
        /// Master Query
        /// </summary>
        bool MasterQuery(int id, ref SyncHeader next);
        /// <summary>
        /// Slave Query
        /// </summary>
        bool SlaveQuery(int id, SyncHeader next);
        /// <summary>
        /// Master Report
        /// </summary>
        void MasterReport(int id, SyncHeader last, SyncHeader next);
        /// <summary>
        /// Slave Report
        /// </summary>
        void SlaveReport(int id, SyncHeader last);

        /// <summary>
        /// Called after reports, and its result drives the next round's queries.
        /// </summary>
        SyncResult Sync();

        /// <summary>
        /// Clears per-camera state where a syncer keeps one.
        /// </summary>
        void Resync();
    }
}
