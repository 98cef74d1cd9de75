/*
 * Stream states, with Error as 0, Enabled 1 and Disabled 2.
 */
namespace ObleVex.Kinect1
{
    public enum StreamStatus
    {
        Error,
        Enabled,
        Disabled
    }
}
