namespace ObleVex.Skeleton
{
    /// <summary>
    /// Kinect 1 and 2 names alias the same indices; 20 is both SpineShoulder and Kinect1Count.
    /// </summary>
    public enum Joint
    {
        HipCenter = 0,
        SpineBase = 0,
        SpineMid = 1,
        ShoulderCenter = 2,
        Neck = 2,
        Head = 3,
        ShoulderLeft = 4,
        ElbowLeft = 5,
        WristLeft = 6,
        HandLeft = 7,
        ShoulderRight = 8,
        ElbowRight = 9,
        WristRight = 10,
        HandRight = 11,
        HipLeft = 12,
        KneeLeft = 13,
        AnkleLeft = 14,
        FootLeft = 15,
        HipRight = 16,
        KneeRight = 17,
        AnkleRight = 18,
        FootRight = 19,
        SpineShoulder = 20,

        /// <summary>
        /// Kinect 1 joints are 0..19; index 20 exists only on Kinect 2.
        /// </summary>
        Kinect1Count = 20,   // Joint Count if using Kinect 1 (20)

        // New in Kinect v2

        HandTipLeft = 21,
        ThumbLeft = 22,
        HandTipRight = 23,
        ThumbRight = 24,

        /// <summary>
        /// Array length covering all Kinect 2 joints, 0..24.
        /// </summary>
        Kinect2Count = 25    // Joint Count for Kinect v2 <- "Neutral" count enum for filling fusion arrays
    }
}
