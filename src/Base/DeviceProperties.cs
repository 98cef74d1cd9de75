using System.ComponentModel;
using System.Windows.Media;

namespace ObleVex.Base
{
  /// <summary>
  /// Device settings base class
  /// </summary>
  public abstract class DeviceProperties : ViewModel
  {
    /// <summary>
    /// Backing fields exist so the setters can raise change notifications.
    /// </summary>
    bool useName;
    string name;

    /// <summary>
    /// Gets or sets device identifier.
    /// </summary>
    [Description("Device identifier")]
    [Category("Device")]
    [DisplayName("Name")]
    public string Name
    {
      get { return name; }
      set
      {
        // Notifies even when the value is unchanged, so bound views refresh on every assignment.
        name = value;
        OnPropertyChanged( "Name" );
      }
    }

    /// <summary>
    /// Gets or sets the device unique identifier.
    /// </summary>
    [Description("Device Unique Identifier")]
    [DisplayName("Unique ID")]
    public string UniqueID { get; protected set; }

    /// <summary>
    /// Gets or sets the device serial number.
    /// </summary>
    [Description("Device Serial Number")]
    [DisplayName("Serial")]
    public string SerialNo { get; protected set; }

    /// <summary>
    /// Gets device type.
    /// </summary>
    [DisplayName("Type")]
    [ReadOnly( true )]
    [Description("Device Type")]
    public abstract DeviceType Type { get; }

    /// <summary>
    /// Gets or sets specifies if the name should be used instead of the id.
    /// </summary>
    [Browsable( false )]
    public bool UseName
    {
      get { return useName; }
      set
      {
        // Like Name, raises the notification on every set, including repeats.
        useName = value;
        OnPropertyChanged( "UseName" );
      }
    }

    /// <summary>
    /// Gets or sets custom color ( single color mode rendering ).
    /// </summary>
    [DisplayName("Single Color")]
    [Category("Render")]
    [Description("Render Color ( Single Color Mode )")]
    public Color Color { get; set; }

    /// <summary>
    /// Exports settings to a compatible settings header class.
    /// </summary>
    /// <returns>The exported settings, or null if nothing to export.</returns>
    internal abstract IHeader ToHeader();

    /// <summary>
    ///  Imports settings from a compatible settings header class.
    /// </summary>
    /// <param name="header">The header to import settings from.</param>
    internal abstract void FromHeader( IHeader header );
  }
}
