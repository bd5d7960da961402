/*
 * Defines what every player offers: volume, looping, the file to play, and starting, stopping and
 * closing. It also declares two delegate types that report Windows Media Player open and play
 * state changes as an old and a new value.
 */
namespace solneVo.Audio
{
    /// <summary>What every player of the library offers.</summary>
    public interface IwPlayer
    {
        uint Volume { get; set; }
        bool Loop { get; set; }
        string FileName { get; set; }
        void Play();
        void Stop();
        void Close();
    }

    public delegate void OpenStateChangeEventHandler(WMPLib.WMPOpenState oldState, WMPLib.WMPOpenState newState);

    public delegate void PlayStateChangeEventHandler(WMPLib.WMPPlayState oldState, WMPLib.WMPPlayState newState);
}
