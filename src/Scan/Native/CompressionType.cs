namespace ObleVex.Scan.Native
{
    /// <summary>
    /// Specifies the type of compression to apply in the encoding process.
    /// </summary>
    internal enum CompressionType
    {
        /// <summary>
        /// Store raw data in the payload.
        /// </summary>
        NoCompression = 0,

        /// <summary>
        /// Compress depth with LZ4 and compress color with MJPEG.
        /// </summary>
        Default = 1
    }
}
