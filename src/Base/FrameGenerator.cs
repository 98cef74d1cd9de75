using System;
using System.Collections.Generic;

namespace ObleVex.Base
{
  /// <summary>
  /// Represents a frame generator.
  /// </summary>
  public abstract class FrameGenerator<FrameType>: Base.ViewModel, IObservable<FrameType>
  {
    /// <summary>
    /// The current or last frame generated.
    /// </summary>
    protected FrameType frame;

    /// <summary>
    /// The list of registered observers.
    /// </summary>
    List<IObserver<FrameType>> observers;

    /// <summary>
    /// The number of frames processed.
    /// </summary>
    FrameSpan elapsed;

    /// <summary>
    /// Initializes a new instance of the FrameGenerator class.
    /// </summary>
    public FrameGenerator()
    {
      // Shared with every FrameUnsubscriber, which adds and removes through this same list.
      observers= new List<IObserver<FrameType>>();
    }

    /// <summary>
    /// Gets the current or last frame generated.
    /// </summary>
    public FrameType Frame
    {
      get
      {
        return frame;
      }
      protected set
      {
        frame= value;
        // Observers are notified under the list lock, so subscribing from another thread waits
        // until delivery finishes.
        lock (observers)
        {
          // An InvalidOperationException, such as the list changing during enumeration, stops
          // delivery to the remaining observers for this frame without failing the setter.
          try
          {
            foreach (var observer in observers)
              observer.OnNext(frame);
          }
          catch (InvalidOperationException)
          {
          }
        }
        // Raised after observers got the frame, so bindings see the same value.
        OnPropertyChanged("Frame");
      }
    }

    /// <summary>
    /// Gets the number of frames processed.
    /// </summary>
    public FrameSpan Elapsed
    {
      get
      {
        return elapsed;
      }
      protected set
      {
        elapsed= value;
        OnPropertyChanged("Elapsed");
      }
    }

    public IDisposable Subscribe(IObserver<FrameType> observer)
    {
      // Registration happens in the unsubscriber constructor; disposing it removes the observer.
      return new FrameUnsubscriber(observers, observer);
    }

    private sealed class FrameUnsubscriber : IDisposable
    {
      private List<IObserver<FrameType>> subscribedObservers;
      private IObserver<FrameType> observer;

      public FrameUnsubscriber(List<IObserver<FrameType>> subscribedObservers, IObserver<FrameType> observer)
      {
        this.subscribedObservers = subscribedObservers;
        lock (subscribedObservers)
        {
          // Duplicate subscriptions are ignored; the second unsubscriber then holds a null
          // observer.
          if (!this.subscribedObservers.Contains(observer))
          {
            this.observer = observer;
            this.subscribedObservers.Add(observer);
          }
        }
      }

      public void Dispose()
      {
        // Takes the list lock, as subscription and frame delivery do.
        lock (subscribedObservers)
        {
          if (subscribedObservers.Contains(observer))
          {
            if (observer != null)
            {
              // The observer receives OnCompleted before removal, on unsubscribe rather than at
              // stream end.
              observer.OnCompleted();
              subscribedObservers.Remove(observer);
            }
          }
        }
      }
    }
  }
}
