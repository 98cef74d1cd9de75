/*
 * Sensor generation codes: 0 for the first Kinect, 1 for the second.
 */
namespace ObleVex.Base
{
    public enum DeviceType
    {
        Kinect4Windows1 = 0,

        Kinect4Windows2 = 1
    }
}
