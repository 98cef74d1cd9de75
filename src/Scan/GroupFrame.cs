using System;
using System.Linq;

namespace ObleVex.Scan
{
    /// <summary>
    /// Defines a frame instance whith multiple synced frames
    /// </summary>
    public struct GroupFrame
    {        
        /// <summary>
        /// bucket index
        /// </summary>
        public readonly int Index;

        /// <summary>
        /// Defines the synchronization between frames
        /// </summary>
        public readonly Base.SyncResult Sync;

        /// <summary>
        /// Multiple frames from different devices
        /// </summary>
        public readonly Frame[] Frames;
        /// <summary>
        /// builds a new instance
        /// </summary>
        /// <param name="sync">Synchronization data</param>
        /// <param name="frames">Multiple frames</param>
        public GroupFrame(Base.SyncResult sync, Frame[] frames)
        {
            Sync = sync;
            Frames = frames;
            // The group takes the smallest member index, so a group of frames 12, 10 and 11 gets
            // index 10. An empty array makes Min throw InvalidOperationException.
            Index = frames.Min(frame => frame.Index);
        }
    }
}
