/*
 * Gives one skeleton stream a handle on a shared syncer: queries and reports pass through to the
 * master calls with this stream's ID, which selects its offset and timestamp slots.
 */
using ObleVex.Base;
using ObleVex.Skeleton;

namespace ObleVex.Sync
{
  internal sealed class SkeletonAlignedSynced : ISynced<SkeletonHeader>
  {
    /// <summary>
    /// ID stays 0 here, so the first slot is used.
    /// </summary>
    internal SkeletonAlignedSynced(ISyncer<SkeletonHeader> syncer) 
    {
      this.syncer = syncer;
    }

    internal SkeletonAlignedSynced(int id, ISyncer<SkeletonHeader> syncer)
    {
      this.syncer = syncer;
      ID = id;
    }

    #region ISynced<Skeleton>
    public int ID { get; private set; }

    public bool Query(ref SkeletonHeader next)
    {
      return syncer.MasterQuery(ID , ref next);
    }

    public void Report(SkeletonHeader last, SkeletonHeader next)
    {
      syncer.MasterReport(ID, last, next);
    }
    #endregion

    #region props
    ISyncer<SkeletonHeader> syncer;
    #endregion
  }
}
