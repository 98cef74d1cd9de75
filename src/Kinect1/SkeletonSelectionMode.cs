namespace ObleVex.Kinect1
{
    public enum SkeletonSelectionMode
    {
        /// <summary>
        /// Values are passed to the native API by number; keep them unchanged.
        /// </summary>
        Default = 0,                // no bias
        Closest1 = 1,               // One closest
        Closest2 = 2,               // Two closest
        Sticky1 = 3,                // Sticky to one
        Sticky2 = 4,                // Sticky to two
        Active1 = 5,                // One closest actively tracked
        Active2 = 6                // Two closest actively tracked
    }
}
