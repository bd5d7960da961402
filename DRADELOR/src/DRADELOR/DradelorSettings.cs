/*
 * Holds the application's colors, last pattern index, hotkeys, and vibrate and LED options, and
 * persists them as one binary record with a fixed field order. The constructor applies defaults
 * first and then overwrites them from the file if it exists. Load and Save must keep the same
 * field sequence, because the format has no field names or version marker.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using solneVo;
using solneVo.Controls;
using solneVo.Dialogs;
using solneVo.Drawing;
using DRADELOR;
using ColorTranslator = solneVo.Drawing.ColorTranslator;

namespace DRADELOR
{
  public class DradelorSettings
  {
    string settingsFileName;
    Color backgroundColor;
    Color foregroundColor;
    bool showSoundName;
    int lastPatternIndex;
    Color menuColor;

    /// <summary>
    /// Hotkeys are public fields. Their initializers act as defaults, and Load replaces them with
    /// stored integer key codes.
    /// </summary>
    public Keys hkPlayStop = Keys.D5;
    public Keys hkBpmUp = Keys.D2;
    public Keys hkBpmDown = Keys.D8;
    public Keys hkPatternNext = Keys.D4;
    public Keys hkPatternPrev = Keys.D6;

    /// <summary>
    /// Every exception from defaults or loading is swallowed, so construction never fails, though
    /// the result may hold only defaults.
    /// </summary>
    public DradelorSettings(string fileName)
    {
      try
      {
        Initialize();
        FileName = fileName;
        Load(fileName);
      }
      catch { }
    }

    void Initialize()
    {
      Background = SystemColors.ScrollBar;
      Foreground = SystemColors.Highlight;
      MenuColor = SystemColors.MenuText;
      LastPatternIndex = 0;
      ShowSoundName = true;
      Vibrate = false;
      Led = true;
      VibrateLength = 50;
      LedLength = 100;
    }

    public string FileName
    {
      get { return settingsFileName; }
      set { settingsFileName = value; }
    }

    public Color Background
    {
      get { return backgroundColor; }
      set { backgroundColor = value; }
    }

    public Color Foreground
    {
      get { return foregroundColor; }
      set { foregroundColor = value; }
    }

    public bool ShowSoundName
    {
      get { return showSoundName; }
      set { showSoundName = value; }
    }

    public int LastPatternIndex
    {
      get { return lastPatternIndex; }
      set { lastPatternIndex = value; }
    }

    public Color MenuColor
    {
      get { return menuColor; }
      set { menuColor = value; }
    }

    bool vibrate;
    public bool Vibrate
    {
      get { return vibrate; }
      set { vibrate = value; }
    }

    bool led;
    public bool Led
    {
      get { return led; }
      set { led = value; }
    }

    int vibrateLength;
    public int VibrateLength
    {
      get { return vibrateLength; }
      set { vibrateLength = value; }
    }

    int ledLength;
    public int LedLength
    {
      get { return ledLength; }
      set { ledLength = value; }
    }

    /// <summary>
    /// Reads fields strictly in Save's order. A missing file leaves all values untouched. If the
    /// file is too short, the read throws partway, and the catch keeps the fields read so far plus
    /// the defaults for the rest.
    /// </summary>
    public void Load(string fileName)
    {
      try
      {
        if (File.Exists(fileName))
          using (FileStream fs = new FileStream(fileName, FileMode.Open))
          using (BinaryReader br = new BinaryReader(fs))
          {
            Background = ColorTranslator.ColorFromString(br.ReadString());
            Foreground = ColorTranslator.ColorFromString(br.ReadString());
            ShowSoundName = br.ReadBoolean();
            LastPatternIndex = br.ReadInt32();
            MenuColor = ColorTranslator.ColorFromString(br.ReadString());
            hkPlayStop = (Keys)br.ReadInt32();
            hkBpmUp = (Keys)br.ReadInt32();
            hkBpmDown = (Keys)br.ReadInt32();
            hkPatternNext = (Keys)br.ReadInt32();
            hkPatternPrev = (Keys)br.ReadInt32();
            Vibrate = br.ReadBoolean();
            Led = br.ReadBoolean();
            VibrateLength = br.ReadInt32();
            LedLength = br.ReadInt32();
          }
      }
      catch (Exception) { }
    }

    /// <summary>
    /// Writes the record from the start of the file, creating the file if it is absent. Nothing
    /// here catches I/O errors, so they reach the caller.
    /// </summary>
    public void Save()
    {
      using (FileStream fs = new FileStream(FileName, FileMode.OpenOrCreate))
      using (BinaryWriter bw = new BinaryWriter(fs))
      {
        // Colors are stored as strings through the library's ColorTranslator and keys as int
        // values, matching the conversions in Load.
        bw.Write(ColorTranslator.ColorToString(Background));
        bw.Write(ColorTranslator.ColorToString(Foreground));
        bw.Write(ShowSoundName);
        bw.Write(LastPatternIndex);
        bw.Write(ColorTranslator.ColorToString(MenuColor));
        bw.Write((int)hkPlayStop);
        bw.Write((int)hkBpmUp);
        bw.Write((int)hkBpmDown);
        bw.Write((int)hkPatternNext);
        bw.Write((int)hkPatternPrev);
        bw.Write(Vibrate);
        bw.Write(Led);
        bw.Write(VibrateLength);
        bw.Write(LedLength);
      }
    }

  }
}
