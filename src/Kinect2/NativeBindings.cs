/*
 * Internal sealed class with an empty constructor and no state.
 */
namespace ObleVex.Kinect2
{
#pragma warning disable 1591

    internal sealed class NativeBindings
    {              
        public NativeBindings()
        {
        }           
    }

#pragma warning restore 1591
}
