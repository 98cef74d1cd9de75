using ObleVex.Base;
namespace ObleVex.Scan
{
    /// <summary>
    /// Structure for color and depth raw data with attached timestamps
    /// </summary>
    public struct Frame
    {
        /// <summary>
        /// capture index in frame time
        /// </summary>
        public readonly int Index;

        /// <summary>
        /// Timestamp and Raw Data for Color
        /// </summary>
        public readonly TFrame Color;

        /// <summary>
        /// Timestamp and Raw Data for Depth
        /// </summary>
        public readonly TFrame Depth;

        /// <summary>
        /// Creates a new instance of Frame
        /// </summary>
        /// <param name="index">index counter</param>
        /// <param name="color">TFrame with timestamp and raw data for color scan</param>
        /// <param name="depth">TFrame with timestamp and raw data for depth scan</param>
        public Frame(int index, TFrame color, TFrame depth)
        {
            // Frames are value types, but their data arrays are shared references, so copies of a
            // Frame see the same pixels.
            Index = index;
            Color = color;
            Depth = depth;
        }
        /// <summary>
        /// Creates a new instance of Frame
        /// </summary>
        /// <param name="index">index counter</param>
        /// <param name="colortime">color timestamp in frame time</param>
        /// <param name="colordata">color raw data</param>
        /// <param name="depthtime">depth timestamp in frame time</param>
        /// <param name="depthdata">depth raw data</param>
        public Frame(int index, long colortime, byte[] colordata, long depthtime, byte[] depthdata)
        {
            // Wraps each stream's timestamp and data in a TFrame.
            Index = index;
            Color = new TFrame(colortime, colordata);
            Depth = new TFrame(depthtime, depthdata);
        }                
    }
}
