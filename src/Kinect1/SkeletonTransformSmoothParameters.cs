/*
 * Five single-precision smoothing settings laid out sequentially, so reordering fields changes the
 * marshalled layout.
 */
using System.Runtime.InteropServices;

namespace ObleVex.Kinect1
{
    [StructLayout(LayoutKind.Sequential)]
    public struct SkeletonTransformSmoothParameters
    {
        public float Smoothing;
        public float Correction;
        public float Prediction;
        public float JitterRadius;
        public float MaxDeviationRadius;
    }
}
