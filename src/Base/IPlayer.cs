namespace ObleVex.Base
{
    public interface IPlayer
    {
        /// <summary>
        /// Capability flags; callers should check them before play or seek.
        /// </summary>
        bool CanPlay { get; }

        bool CanSeek { get; }

        /// <summary>
        /// The internal state of the player is either in playing or not playing
        /// </summary>
        bool IsPlaying { get; set; }

        /// <summary>
        /// If true the internal state will be kept in not playing independently
        /// of what the set parameters says.
        /// </summary>
        bool Paused { get; set; }

        bool TryNext();

        /// <summary>
        /// Returns false when the position cannot be reached.
        /// </summary>
        bool Seek(int seekTo);

        int Max { get; }
    }
}
