namespace ObleVex.Base
{
  /// <summary>
  /// Represents an abstract device class.
  /// </summary>
  public abstract class Device
  {
    /// <summary>
    /// Gets device  handle.
    /// </summary>
    protected DeviceHandle Handle { get; set; }

    /// <summary>
    /// Gets or sets if device is in a valid state.
    /// </summary>
    protected bool IsValid { get; set; }

    /// <summary>
    /// Initializes new instance of the Device class
    /// </summary>
    protected Device()
    {
      // A new device starts unacquired: invalid handle and not valid until a subclass sets both.
      Handle = DeviceHandle.InvalidHandle;
      IsValid = false;
    }

    /// <summary>
    /// Copy-constructor
    /// </summary>
    /// <param name="device">Device to copy.</param>
    protected Device( Device device )
    {
      // Copies the state only; DeviceHandle is a struct, so the handle value is duplicated.
      Handle = device.Handle;
      IsValid = device.IsValid;
    }
  }
}
