/*
 * Base for transport controls: the constructor wraps seven abstract On* handlers in ICommand
 * objects, and the three abstract Can* checks plus the player's IsPlaying flag decide when each
 * command is available. Subclasses supply the handlers and checks, and the commands call back into
 * them each time they run or are queried. Writes to Frame go through the Seek command instead of
 * storing the value.
 */
using System;
using System.Windows.Input;
using ObleVex.Base;

namespace ObleVex.Commands
{
	public abstract class PlayerCommands
	{
        #region private fields

        protected const int SleepMilliseconds = 30;
        protected static TimeSpan WaitTimeout = new TimeSpan(0, 0, 0, 0, 500);

        /// <summary>
        /// Set once in the constructor; the Next, Previous and Seek guards read its IsPlaying each
        /// time they are queried.
        /// </summary>
        protected IPlayer player;

        private int frame;
        #endregion

        #region constructors
        public PlayerCommands(IPlayer player)
        {
            this.player = player;

            Rewind = new RelayCommand(() =>
            {                
                OnRewind();                
            }, () => CanPlay());

            Play = new RelayCommand(() =>
            {
                OnPlay();
            }, () => CanPlay());

            Pause = new RelayCommand(() =>
            {                 
                OnPause();                 
            }, () => CanCancelPlay());
            
            Stop = new RelayCommand(() =>
            {
                OnStop();                
            }, () => CanCancelPlay());

            // Stepping forward needs CanPlay and a stopped player, while Previous and Seek below
            // need CanSeek, so a source that cannot seek can still step ahead.
            Next = new RelayCommand(() =>
            {   
                OnNext();
            }, () => CanPlay() && !this.player.IsPlaying);      

            Previous = new RelayCommand(() =>
            {
                OnPrevious();                
            }, () => CanSeek() && !this.player.IsPlaying);           

            // The frame argument is passed to OnSeek; the bool that OnSeek returns is not used by
            // the command.
            Seek = new RelayCommand<int>((frame) =>
            {   
                OnSeek(frame);                               
            },(frame) => CanSeek() && !this.player.IsPlaying);
        }
		#endregion

		#region public properties

        public ICommand Play { get; protected set; }
        public ICommand Pause { get; protected set; }
        public ICommand Stop { get; protected set; }
        public ICommand Rewind { get; protected set; }

        public ICommand Next { get; protected set; }
        public ICommand Previous { get; protected set; }
        public ICommand Seek { get; protected set; }
        public int Frame
        {
            get { return frame; }
            // Setting Frame runs the Seek command with the value instead of assigning the field.
            protected set { Seek.Execute(value); }
        }

        public abstract int Max { get; }
		#endregion

		#region operations

        protected abstract bool CanPlay();
        protected abstract bool CanCancelPlay();
        protected abstract bool CanSeek();

        protected abstract void OnPlay();
        protected abstract void OnPause();
        protected abstract void OnStop();
        protected abstract void OnRewind();        
        protected abstract bool OnSeek(int value);
        protected abstract void OnNext();
        protected abstract void OnPrevious();       
       
		#endregion
	}
}
