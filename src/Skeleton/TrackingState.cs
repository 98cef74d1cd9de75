namespace ObleVex.Skeleton
{
    /// <summary>
    /// Tracking state enumeration.
    /// </summary>
    ///
    public enum TrackingState
    {
        /// <summary>
        /// Untracked item.
        /// </summary>
        NotTracked = 0,

        /// <summary>
        /// Inferred information.
        /// </summary>
        Infered = 1,

        /// <summary>
        /// Position-only value.
        /// </summary>
        PositionOnly = 1,

        /// <summary>
        /// Totally tracked value.
        /// </summary>
        Tracked = 2
    }
}
