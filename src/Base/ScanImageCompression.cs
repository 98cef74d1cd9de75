/*
 * Scan image compression: none, or JPEG combined with LZ4.
 */
namespace ObleVex.Base
{
    public enum ScanImageCompression
    {
        NoCompression = 0,

        JpegLZ4 = 1
    }
}
