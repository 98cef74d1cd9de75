namespace ObleVex.Scan.Native
{
    /// <summary>
    /// Image format.
    /// </summary>
    ///
    internal enum ColorFormat
    {
        /// <summary>
        /// No defined format.
        /// </summary>
        None = 0,

        /// <summary>
        /// 32-bit RGBA.
        /// </summary>
        Rgba = 1,

        /// <summary>
        /// YUV values + 8-bit alpha.
        /// </summary>
        Yuv = 2,

        /// <summary>
        /// 32-bit BGRA.
        /// </summary>
        Bgra = 3,

        /// <summary>
        /// Bayer-encoded 8-bit/pixel values.
        /// </summary>
        Bayer = 4,

        /// <summary>
        /// 16-bit YUY2.
        /// </summary>
        Yuy2 = 5,

        /// <summary>
        /// 24-bit RGB (8-bit per color), left to right, from top to bottom.
        /// </summary>
        Rgb = 6,

        /// <summary>
        /// 24-bit BGR (8-bit per color), left to right, from top to bottom.
        /// </summary>
        Bgr = 7,

        /// <summary>
        /// 8-bit.
        /// </summary>
        Gray8 = 8,

        /// <summary>
        /// 32-bit ARGB (8-bit alpha, 8-bit red, 8-bit green, 8-bit blue).
        /// </summary>
        Argb = 9,

        /// <summary>
        /// 32-bit ABGR (8-bit alpha, 8-bit blue, 8-bit green, 8-bit red).
        /// </summary>
        Abgr = 10,
    }
}
