/*
 * Sync participant with an ID; Query takes next by ref, Report gets last and next.
 */
namespace ObleVex.Base
{
    internal interface ISynced<SyncInfo> where SyncInfo : struct
    {
        int ID { get; }

        bool Query(ref SyncInfo next);

        void Report(SyncInfo last, SyncInfo next);
    }
}
