/*
 * Fixed-size binary header for scan files: a resolution int, a 64-bit sync value, 307244 intrinsic
 * floats and 16 extrinsic floats, packed back to back. ToBytes writes that layout and FromBytes
 * reads it back into fresh arrays, so the two must stay in step field by field.
 */
using System;
using System.Text;
using ObleVex.Base;

namespace ObleVex.Scan.Headers
{
    /// <summary>
    /// .scnz Header of the 1.0 format.
    /// </summary>
    public sealed class FirstVersion : IHeader
    {
        #region internals
        internal const int DefaultKinectIntrinsicsSize = 307244;
        internal const int DefaultKinectExtrinsicsSize = 16;
        #endregion
        
        public FirstVersion()
        {
            Intrinsics = new float[DefaultKinectIntrinsicsSize];
            Extrinsics = new float[DefaultKinectExtrinsicsSize];
            Resolution = ImageResolution.R1920x1080;
            SyncInfo = new SynchronizationInfo(0);
        }

        public float[] Extrinsics { get; private set; }
        public float[] Intrinsics { get; private set; }

        /// <summary>
        /// 4 + 8 + 307244*4 + 16*4 = 1229052 bytes; this must change with either array size
        /// constant.
        /// </summary>
        public int Size
        {
            get { return 1229052; }
        }

        public ImageResolution Resolution { get; private set; }

        public SynchronizationInfo SyncInfo { get; private set; }      
      
        public byte[] ToBytes()
        {
            var bytes = new byte[Size];
            Buffer.BlockCopy(BitConverter.GetBytes((int)Resolution), 0, bytes, 0, sizeof(int));
            Buffer.BlockCopy(BitConverter.GetBytes((long)SyncInfo), 0, bytes, sizeof(int), sizeof(long));
            // Intrinsics start at byte 12 and extrinsics at 12 + 1228976 = 1228988; BitConverter
            // uses the machine's byte order.
            Buffer.BlockCopy(Intrinsics, 0, bytes, sizeof(int) + sizeof(long), DefaultKinectIntrinsicsSize * sizeof(float));
            Buffer.BlockCopy(Extrinsics, 0, bytes, sizeof(int) + sizeof(long) + DefaultKinectIntrinsicsSize * sizeof(float), DefaultKinectExtrinsicsSize * sizeof(float));
            return bytes;
        }

        /// <summary>
        /// Needs at least Size bytes or a BlockCopy throws; the arrays are replaced, so earlier
        /// references keep the old values.
        /// </summary>
        public void FromBytes(byte[] bytes)
        {
            Resolution = (ImageResolution)BitConverter.ToInt32(bytes, 0);
            SyncInfo = BitConverter.ToInt64(bytes, sizeof(int));
            Intrinsics = new float[DefaultKinectIntrinsicsSize];
            Extrinsics = new float[DefaultKinectExtrinsicsSize];
            Buffer.BlockCopy(bytes, (sizeof(int) + sizeof(long)), Intrinsics, 0, DefaultKinectIntrinsicsSize * sizeof(float));
            Buffer.BlockCopy(bytes, (sizeof(int) + sizeof(long) + DefaultKinectIntrinsicsSize * sizeof(float)), Extrinsics, 0, DefaultKinectExtrinsicsSize * sizeof(float));
        }
    }
}
