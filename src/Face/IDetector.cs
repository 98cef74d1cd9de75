/*
 * Face detector settings; DetectorMode flags combine, so Record | Sync is 3, and Play, being 0,
 * means neither.
 */
using System;

namespace ObleVex.Face
{
    public enum DetectorType
    {
        Virtual,
        Live
    }

    public enum DetectorSync
    {
        Virtual
    }

    [Flags]
    public enum DetectorMode : byte
    {
        Play = 0,

        Record = 1,

        Sync = 2
    }
}
