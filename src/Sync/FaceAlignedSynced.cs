/*
 * Ties one stream's ID to a shared face syncer, so each query and report reaches the syncer's
 * master calls tagged with that stream's slot.
 */
using ObleVex.Base;
using ObleVex.Face;

namespace ObleVex.Sync
{
  internal sealed class FaceAlignedSynced : ISynced<FaceHeader>
  {
    /// <summary>
    /// Leaves ID at 0, so this stream uses the syncer's first slot.
    /// </summary>
    internal FaceAlignedSynced(ISyncer<FaceHeader> syncer) 
    {
      this.syncer = syncer;
    }

    internal FaceAlignedSynced(int id, ISyncer<FaceHeader> syncer)
    {
      this.syncer = syncer;
      ID = id;
    }

    #region ISynced<Face>
    public int ID { get; private set; }

    public bool Query(ref FaceHeader next)
    {
      return syncer.MasterQuery(ID , ref next);
    }

    public void Report(FaceHeader last, FaceHeader next)
    {
      syncer.MasterReport(ID, last, next);
    }
    #endregion

    #region props
    ISyncer<FaceHeader> syncer;
    #endregion
  }
}
