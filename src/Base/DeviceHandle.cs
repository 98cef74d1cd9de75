namespace ObleVex.Base
{
  /// <summary>
  /// Represents a generic device handle.
  /// </summary>
  public struct DeviceHandle
  {
    /// <summary>
    /// -1 marks a device without an acquired handle; Device starts from this value.
    /// </summary>
    internal static int InvalidHandle = -1;

    /// <summary>
    /// Fixed handles of the scnz codec, which keys its decompressor and compressor by them.
    /// </summary>
    internal static int ScnzReader = 3333;
    internal static int ScnzWriter = 4444;

    internal readonly int Handle;

    /// <summary>
    /// Private so instances come only from the implicit int conversion.
    /// </summary>
    private DeviceHandle( int handle )
    {
      Handle = handle;
    }

    /// <summary>
    /// Performs an implicit conversion from <see cref="DeviceHandle"/> to <see cref="int"/>.
    /// </summary>
    /// <param name="handle">The value of the handle.</param>
    /// <returns>The handle as <see cref="int"/>.</returns>
    public static implicit operator int( DeviceHandle handle )
    {
      return handle.Handle;
    }

    /// <summary>
    /// Performs an implicit conversion from <see cref="int"/> to <see cref="DeviceHandle"/>.
    /// </summary>
    /// <param name="handle">The value of the handle.</param>
    /// <returns>The handle as <see cref="DeviceHandle"/>.</returns>
    public static implicit operator DeviceHandle( int handle )
    {
      // Any int converts, including InvalidHandle, so callers must check against -1 themselves.
      return new DeviceHandle( handle );
    }
  }
}
