using System.Runtime.InteropServices;

namespace ObleVex.Scan.Native
{
    /// <summary>
    /// Specifies the parameters for decoding color
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct DecompressionParameters
    {
        // Specifies the pixel format to decode the color image to.
        internal ColorFormat Format;
    }
}
