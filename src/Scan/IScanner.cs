/*
 * Scanner kinds, sync choices None and MinForward, and combinable mode flags where Play is 0.
 */
using System;

namespace ObleVex.Scan
{
    public enum ScannerType
    {
        Virtual,
        Live
    }
    public enum ScannerSync
    {
        None,
        MinForward
    }

    [Flags]
    public enum ScannerMode : byte
    {
        Play = 0,

        Record = 1,

        Sync = 2
    }
}
