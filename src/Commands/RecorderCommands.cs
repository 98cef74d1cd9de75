using System.Windows.Input;
using ObleVex.Base;

namespace ObleVex.Commands
{
  /// <summary>
  /// Abstract nesting class that decouples common Icommands implementations for Recorder functionality.
  /// </summary>
  public abstract class RecorderCommands
  {
    /// <summary>
    /// The wrapped recorder; subclasses decide through the abstract hooks when commands may run.
    /// </summary>
    protected IRecorder recorder;

    /// <summary>
    /// Initializes a new instance of the RecorderCommands class.
    /// </summary>
    /// <param name="recorder">The instance to decouple.</param>
    public RecorderCommands(IRecorder recorder)
    {
      this.recorder= recorder;
      // The command parameter is the target filename passed to OnRecord.
      Start = new RelayCommand<string>(filename => OnRecord(filename), filename => CanRecord());
      Finish = new RelayCommand(() => OnFinish(), () => CanFinish());
    }

    /// <summary>
    /// Gets the ICommand for the Record functionality.
    /// </summary>
    public ICommand Start { get; protected set; }

    /// <summary>
    /// Gets the ICommnad for the Finish functionality.
    /// </summary>
    public ICommand Finish { get; protected set; }

    protected abstract bool CanRecord();

    protected abstract bool CanFinish();

    protected abstract void OnRecord( string filename );

    protected abstract void OnFinish();    
  }
}
