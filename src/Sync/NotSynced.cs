/*
 * No-op sync participants for scan payload, skeleton and face headers: each Query accepts every
 * next header unchanged, each Report does nothing, and ID is never assigned here, so it stays 0.
 */
using ObleVex.Base;
using ObleVex.Face;
using ObleVex.Scan;
using ObleVex.Skeleton;

namespace ObleVex.Sync
{
    internal sealed class NotSynced : ISynced<PayloadHeader>
    {
        public int ID { get; private set; }
     
        public bool Query(ref PayloadHeader next)
        {
            // Returning true is the same answer MinForward gives a stream with no report yet.
            return true;
        }

        public void Report(PayloadHeader last, PayloadHeader next)
        {
        }
    }

    internal sealed class NotSyncedSkeleton : ISynced<SkeletonHeader>
    {
        public int ID { get; private set; }

        public bool Query(ref SkeletonHeader next)
        {
            return true;
        }

        public void Report(SkeletonHeader last, SkeletonHeader next)
        {
        }
    }

    internal sealed class NotSyncedFace : ISynced<FaceHeader>
    {
        public int ID { get; private set; }

        public bool Query(ref FaceHeader next)
        {
            return true;
        }

        public void Report(FaceHeader last, FaceHeader next)
        {
        }
    }
}
