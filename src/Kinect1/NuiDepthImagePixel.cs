/*
 * Sequential-layout depth pixel: a player index followed by a depth value, both 16-bit.
 */
using System.Runtime.InteropServices;

namespace ObleVex.Kinect1
{
    [StructLayout(LayoutKind.Sequential)]
    public struct NuiDepthImagePixel
    {
        public ushort PlayerIndex, Depth;
    }
}
