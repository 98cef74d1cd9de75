namespace ObleVex.Kinect1
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// A formal vector structure.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Vec4
    {
        /// <summary>
        /// The X value.
        /// </summary>
        public float x;

        /// <summary>
        /// The Y value.
        /// </summary>
        public float y;

        /// <summary>
        /// The Z value.
        /// </summary>
        public float z;

        /// <summary>
        /// The W value.
        /// </summary>
        public float w;

        /// <summary>
        /// Sequential layout keeps x, y, z, w in declaration order, four floats or 16 bytes, so the
        /// struct can be passed as a block to native code.
        /// </summary>
        public Vec4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }
    }
}
