using System.Runtime.InteropServices;

namespace ObleVex.Scan.Native
{
    /// <summary>
    /// Specifies the parameters for compressing depth and color
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct CompressionParameters
    {
        /// <summary>
        /// Specifies the JPEG encoding quality of the color image. Higher values mean higher quality and larger payload size.
        /// </summary>
        internal float Quality;

        /// <summary>
        /// Specifies the maximum size expected for the compressed color payload. You can overestimate the size as needed, but this parameter must not be smaller than the encoding result.
        /// </summary>
        internal int WorstCaseColor;

        /// <summary>
        /// Specifies teh maximum size expected for the compressed depth payload. You can overestimate the size as needed, but this parameter must not be smaller than the encoding result.
        /// </summary>
        internal int WorstCaseDepth;

        /// <summary>
        /// Specifies the pixel format of the color image. Depth is assumed to be in K4A_DEPTH_MODE_NFOV_UNBINNED but may move to a parameter as more depth modes become available.
        /// </summary>
        internal ColorFormat Format;
    }
}
