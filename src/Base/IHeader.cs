/*
 * Header contract: size, resolution and sync info, written by ToBytes and restored by FromBytes.
 */
namespace ObleVex.Base
{
    public interface IHeader
    {
        int Size { get; }

        ImageResolution Resolution { get; }

        SynchronizationInfo SyncInfo { get; }

        byte[] ToBytes();

        void FromBytes(byte[] bytes);
    }
}
