/*
 * Imposes no alignment on payload streams: every query, master or slave, lets the stream advance,
 * reports are ignored, Sync always answers 1 and 1, and Resync does nothing.
 */
using ObleVex.Base;
using ObleVex.Scan;

namespace ObleVex.Sync.Syncers
{
  internal sealed class NullSyncer : ISyncer<PayloadHeader>
  { 
    #region ISyncer<Payload>
    public bool MasterQuery(int id, ref PayloadHeader next)
    {
      return true;
    }

    public bool SlaveQuery(int id, PayloadHeader next)
    {
      return true;
    }

    public void MasterReport(int id, PayloadHeader last, PayloadHeader next)
    {}

    public void SlaveReport(int id, PayloadHeader last)
    {}
    #endregion

    #region ISync
    public SyncResult Sync()
    {
      return new SyncResult(1f, 1f);
    }

    public void Resync() {}

    #endregion
  }
}
