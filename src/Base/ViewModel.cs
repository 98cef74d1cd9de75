using System.ComponentModel;
using System.Threading;
using System;
using System.Diagnostics;

namespace ObleVex.Base
{
  /// <summary>
  /// Provides abstract base nesting classes with convenience change notification support.
  /// </summary>
  public abstract class ViewModel : INotifyPropertyChanged
  {
    /// <summary>
    /// Backing delegate for PropertyChanged, updated only through compare-and-swap so concurrent
    /// subscribers are not lost.
    /// </summary>
    private PropertyChangedEventHandler _propertyChanged;

    internal bool ThrowOnInvalidPropertyName => true;

    /// <summary>
    /// Occurs when the specified property value has been changed.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged
    {
      add
      {
        // Lock-free add: retry until no other thread replaced the delegate between the read and
        // the exchange.
        PropertyChangedEventHandler newHandler = _propertyChanged;
        PropertyChangedEventHandler comparand;

        do
        {
          comparand = newHandler;
          var handler = (PropertyChangedEventHandler)Delegate.Combine( comparand, value );

          // CompareExchange returns the value it found; the loop ends only when that equals the
          // snapshot the combine was built from.
          newHandler = Interlocked.CompareExchange( ref _propertyChanged, handler, comparand );
        } while( newHandler != comparand );
      }
      remove
      {
        // Same retry loop as add, so a removal racing with an add keeps both changes.
        PropertyChangedEventHandler newHandler = _propertyChanged;
        PropertyChangedEventHandler comparand;

        do
        {
          comparand = newHandler;
          var handler = (PropertyChangedEventHandler)Delegate.Remove( comparand, value );

          newHandler = Interlocked.CompareExchange( ref _propertyChanged, handler, comparand );
        } while( newHandler != comparand );
      }
    }

    /// <summary>
    /// Raises the PropertyChanged event with the provided arguments.
    /// </summary>
    /// <param name="propertyName">Caller property.</param>
    protected virtual void OnPropertyChanged( string propertyName )
    {
      // Copying to a local first means a handler removed on another thread cannot make the invoked
      // reference null.
      PropertyChangedEventHandler handler = _propertyChanged;
      if( handler != null )
      {
        var e = new PropertyChangedEventArgs( propertyName );
        handler( this, e );
      }
    }

    /// <summary>
    /// Verifies that a property name exists in this ViewModel instance.
    /// </summary>
    /// <param name="propertyName">Name of the property to verify.</param>
    [DebuggerStepThrough, Conditional( "DEBUG" )]
    public void VerifyPropertyName( string propertyName )
    {
      // Verify that the property name matches a real, public, instance property on this object.
      if( TypeDescriptor.GetProperties( this )[propertyName] == null )
      {
        // With ThrowOnInvalidPropertyName always true, an unknown name always throws in DEBUG
        // builds; the whole call is dropped otherwise.
        string message = "Invalid property name: " + propertyName;
        if( ThrowOnInvalidPropertyName )
        {
          throw new Exception( message );
        }
      }
    }
  }
}
