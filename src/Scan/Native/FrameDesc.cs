/*
 * Holds image dimensions and derives pixel count and byte size; for example 512 x 424 at 2 bytes
 * per pixel gives 217088 pixels and 434176 bytes.
 */
namespace ObleVex.Scan.Native
{
    internal struct FrameDesc
    {
        internal int Height;
        internal int Width;
        internal int BytesPerPixel;
        internal int LengthInPixels;
        internal int BufferSize;
        public FrameDesc(int width, int height, int perpixel)
        {
            Height = height;              
            Width = width;
            BytesPerPixel = perpixel;
            LengthInPixels = Width * Height;
            BufferSize = LengthInPixels * BytesPerPixel;
        }
    }
}
