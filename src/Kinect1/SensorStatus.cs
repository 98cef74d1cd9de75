/*
 * Sensor states, numbered from None = 0 up to Error = 8.
 */
namespace ObleVex.Kinect1
{
    public enum SensorStatus
    {
        None,
        Started,
        NotPowered,
        InsufficientBandwidth,
        Conflict,
        Initializing,
        NotGenuine,
        NotSupported,
        Error
    }
}
