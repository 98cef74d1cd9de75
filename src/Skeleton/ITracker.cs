/*
 * Skeleton tracker kinds and flag modes; this namespace declares its own ScannerSync, separate
 * from the one in ObleVex.Scan.
 */
using System;

namespace ObleVex.Skeleton
{
    public enum TrackerType
    {
        Virtual,
        Live
    }

    public enum ScannerSync
    {
        Virtual
    }

    [Flags]
    public enum TrackerMode : byte
    {
        Play = 0,

        Record = 1,

        Sync = 2
    }
}
