namespace ObleVex.Scan
{
    /// <summary>
    /// Header describing a frame payload
    /// </summary>
    public struct PayloadHeader
    {
        /// <summary>
        /// The frame index
        /// </summary>
        internal readonly int FrameIndex;

        /// <summary>
        /// The color frame's timestamp
        /// </summary>
        internal readonly long ColorTimestamp;

        /// <summary>
        /// The depth frame's timestamp
        /// </summary>
        internal readonly long DepthTimestamp;

        internal PayloadHeader(int frameIndex, long colorTimestamp, long depthTimestamp)
        {
            FrameIndex = frameIndex;
            ColorTimestamp = colorTimestamp;
            DepthTimestamp = depthTimestamp;
        }

        /// <summary>
        /// Payload size in bytes
        /// </summary>
        internal static long SizeOf = 20; /* 4 + 8 + 8 */
    }
}
