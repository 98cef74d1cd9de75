/*
 * Interop layout of one Kinect 1 skeleton: tracking state, IDs, body position, per-joint positions
 * and states, then quality flags.
 */
using System.Runtime.InteropServices;
using ObleVex.Base;
using ObleVex.Skeleton;

namespace ObleVex.Kinect1
{
    [StructLayout(LayoutKind.Sequential)]
    public struct NuiSkeletonData
    {
        public TrackingState TrackingState;
        public uint TrackingID;
        public uint EnrollmentIndex_NotUsed;
        public uint UserIndex;
        public Vec4 Position;

        /// <summary>
        /// Marshalled inline as exactly 20 elements, one per joint index below Joint.Kinect1Count.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20, ArraySubType = UnmanagedType.Struct)]
        public Vec4[] SkeletonPositions;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20, ArraySubType = UnmanagedType.Struct)]
        public TrackingState[] SkeletonPositionTrackingStates;//* NuiSkeletonPositionTrackingState, if requested
        public uint QualityFlags;
    }
}
