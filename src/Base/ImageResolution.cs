/*
 * Resolution codes; Kinect2 shares value 4 with R1920x1080, so both name the same value.
 */
namespace ObleVex.Base
{
    public enum ImageResolution
    {
        Invalid = -1,
        R80x60 = 0,
        R320x240 = 1,
        R640x480 = 2,
        R1280x960 = 3,
        R1920x1080 = 4,
        Kinect2 = 4,
        R512x424 = 5
    }
}
