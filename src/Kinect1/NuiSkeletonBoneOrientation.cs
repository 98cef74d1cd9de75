/*
 * Bone orientation laid out in field order for interop: end joint, start joint, then hierarchical
 * and absolute rotations.
 */
using System.Runtime.InteropServices;
using ObleVex.Base;
using ObleVex.Skeleton;

namespace ObleVex.Kinect1
{
    [StructLayout(LayoutKind.Sequential)]
    public struct NuiSkeletonBoneOrientation
    {
        public Joint EndJoint, StartJoint;
        public BoneRotation HierarchicalRotation, AbsoluteRotation;
    }
}
