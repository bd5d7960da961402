/*
 * A plain record of a sound's display name, its wave file path and a mute flag. Clone returns a
 * new instance with the same three values, so muting the clone leaves the original unchanged.
 */
using System.Windows.Forms;

using solneVo.Audio;

namespace DRADELOR
{
  public class Sound
  {
    string soundName;
    string soundFileName;
    bool silent;

    public Sound(string name, string fileName, bool mute)
    {
      Name = name;
      FileName = fileName;
      Mute = mute;
    }

    public string Name
    {
      get { return soundName; }
      set { soundName = value; }
    }

    public string FileName
    {
      get { return soundFileName; }
      set { soundFileName = value; }
    }

    public bool Mute
    {
      get { return silent; }
      set { silent = value; }
    }

    public Sound Clone()
    {
      return new Sound(Name, FileName, Mute);
    }

  }
}
