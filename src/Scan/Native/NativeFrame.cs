using System;
using System.Runtime.InteropServices;

namespace ObleVex.Scan.Native
{
    /// <summary>
    /// Native Frame pointer
    /// </summary>
    public struct NativeFrame : IDisposable
    {
        /// <summary>
        /// Location index of the frame
        /// </summary>
        public readonly int Index;

        /// <summary>
        /// Timestamp of the Color pointer
        /// </summary>
        public readonly long ColorTime;

        /// <summary>
        /// Timestamp of the Depth pointer
        /// </summary>
        public readonly long DepthTime;

        /// <summary>
        /// Pointer to color data
        /// </summary>
        public readonly IntPtr ColorData;

        /// <summary>
        /// Pointer to depth data
        /// </summary>
        public readonly IntPtr DepthData;

        /// <summary>
        /// Creates a new instance of Native Frame
        /// </summary>
        /// <param name="index">location index on frame list</param>
        /// <param name="colortime">color timestamp</param>
        /// <param name="colordata">color data</param>
        /// <param name="depthtime">depth timestamp</param>
        /// <param name="depthdata">depth data</param>
        public NativeFrame(int index, long colortime, IntPtr colordata, long depthtime, IntPtr depthdata)
        {
            Index = index;
            ColorTime = colortime;
            ColorData = colordata;            
            DepthTime = depthtime;
            DepthData = depthdata;
        }

        /// <summary>
        /// Creates a new instance of NativeFrame
        /// </summary>
        /// <param name="frame">a <see cref="Frame"/> instance</param>
        public NativeFrame(Frame frame)
        {
            Index = frame.Index;
            ColorTime = frame.Color.Timestamp;                    
            // Allocates unmanaged copies of both buffers; Dispose must be called exactly once,
            // since a struct copy shares the same pointers.
            ColorData = Marshal.AllocHGlobal(frame.Color.Data.Length);
            Marshal.Copy(frame.Color.Data, 0, ColorData, frame.Color.Data.Length);
            DepthData = Marshal.AllocHGlobal(frame.Depth.Data.Length);            
            Marshal.Copy(frame.Depth.Data, 0, DepthData, frame.Depth.Data.Length);
            DepthTime = frame.Depth.Timestamp;
        }

        /// <summary>
        /// Free color and depth allocated memory
        /// </summary>
        public void Dispose()
        {
            // Disposing twice, or disposing a default instance, would free invalid or
            // already-freed pointers.
            Marshal.FreeHGlobal(ColorData);
            Marshal.FreeHGlobal(DepthData);
        }
    }
}
