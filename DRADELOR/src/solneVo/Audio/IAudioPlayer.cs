/*
 * Declares a disposable, pull-based audio player that reports its sample format and buffered size.
 * Its Play method takes a callback that receives a WaveOutBuffer and a loop flag.
 */
using System;
using solneVo;

namespace solneVo.Audio
{
  public delegate void PullAudioCallback(WaveOutBuffer woBuffer, bool loop);

  public interface IAudioPlayer : IDisposable
  {
    int SamplingRate { get; }
    int BitsPerSample { get; }
    int Channels { get; }
    int GetBufferedSize();
    void Play(PullAudioCallback onAudioData);
    void Stop();
  }
}
