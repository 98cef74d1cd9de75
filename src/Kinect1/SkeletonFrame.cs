/*
 * One skeleton frame for interop: a 64-bit timestamp, frame index and flags, then exactly six
 * NuiSkeletonData entries marshalled inline.
 */
using System.Runtime.InteropServices;

namespace ObleVex.Kinect1
{
    [StructLayout(LayoutKind.Sequential)]
    public struct SkeletonFrame
    {
        public ulong TimeStamp;
        public uint FrameIndex;
        public uint Flags; // NUI_SKELETON_FRAME_FLAGS_SEATED_SUPPORT, _POSITION_ONLY, and/or use NUI_SKELETON_TRACKING_FLAGS_SUPPRESS_NO_FRAME_DATA

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6, ArraySubType = UnmanagedType.Struct)]
        public NuiSkeletonData[] SkeletonData;
    }
}
