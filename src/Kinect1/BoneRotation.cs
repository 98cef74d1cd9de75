namespace ObleVex.Kinect1
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The sensor's native bone rotation: a 4x4 rotation matrix, row by row, then the same
    /// rotation as a quaternion.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BoneRotation
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public float[] RotationMatrix;

        public Vec4 RotationQuaternion;
    }
}
