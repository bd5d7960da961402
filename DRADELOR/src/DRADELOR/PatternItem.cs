/*
 * Represents one drum pattern: a row of '0'/'1' beat characters for each of ten named sounds, plus
 * tempo, volume and ticks per beat, kept in its own binary file in the patterns folder. The
 * constructor builds defaults from the sound tables, optionally deletes an existing file, and then
 * loads the file. Without a file it can seed a sample groove. Renaming moves the file, and Clone
 * copies the pattern under a new name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

using solneVo;

namespace DRADELOR
{
  public class PatternItem
  {
    /// <summary>
    /// SoundNames and FileNames are parallel arrays, so entry i of one matches entry i of the
    /// other. Their length sets how many sounds and beat rows exist and how many records Load
    /// reads.
    /// </summary>
    static readonly string[] SoundNames = 
      new string[] {
        "Open HiHat", "Close HiHat",
        "Tom Hi", "Tom Lo",
        "Crash Hi", "Ride", "Crash Lo",
        "Snare","Rim Click","Bass Drum"}
    ;

    static readonly string[] FileNames = 
      new string[] {
        "OpenHihat", "CloseHihat",
        "TomHi", "TomLo",
        "CrashHi", "Ride", "CrashLo",
        "Snare","RimShot","BassDrum"}
    ;

    public PatternItem(string patternName, bool defaultValues, bool createNew)
    {
      try
      {
        Initialize();

        FileName = Patterns.PatternsDir + "\\" + patternName + "." + Patterns.PatternExt;
        // Deleting the file makes Load take its no-file branch.
        if (createNew)
          File.Delete(FileName);

        Load(FileName, defaultValues);
      }
      catch { }
    }

    void Initialize()
    {
      Sounds = new List<Sound>(SoundNames.Length);
      string path = ApplicationEx.StartupPathWithSeparator + "Sounds\\";

      for (int i = 0; i < SoundNames.Length; i++)
        Sounds.Add(new Sound(SoundNames[i], path + FileNames[i] + ".wav", false));

      // Beats must be allocated before TrackLength is set, because that setter walks Beats and
      // pads each null row to 16 zeros.
      Beats = new string[Sounds.Count];
      BPM = 170;
      Volume = 60u;
      TicksPerBeat = 2;
      TrackLength = 16;
    }

    string patternItemFileName;
    public string FileName
    {
      get { return patternItemFileName; }
      private set { patternItemFileName = value; }
    }

    public string Name
    {
      get { return Path.GetFileNameWithoutExtension(FileName); }
      set
      {
        // The new name keeps the directory and extension. An existing file is moved on disk, and
        // File.Move throws if a file already has the target name.
        string newName = Path.GetDirectoryName(FileName) + "\\" + value + Path.GetExtension(FileName);
        if (FileName != newName)
        {
          if (File.Exists(FileName))
            File.Move(FileName, newName);
          FileName = newName;
        }
      }
    }

    List<Sound> sounds;
    public List<Sound> Sounds
    {
      get { return sounds; }
      set { sounds = value; }
    }

    public int TrackLength
    {
      get { return Beats[0].Length; }
      set
      {
        for (int i = 0; i < Beats.Length; i++)
        {
          if (Beats[i] == null)
            Beats[i] = "";

          // For example, growing a 16-character row to 32 appends 16 '0' characters, while
          // shrinking it to 8 gives delta -8 and keeps the first 8.
          int delta = value - Beats[i].Length;
          if (delta > 0)
            Beats[i] = Beats[i].PadRight(value, '0');

          if (delta < 0)
            Beats[i] = Beats[i].Substring(0, Beats[i].Length + delta);
        }
      }
    }

    int ticsPerBeat;
    public int TicksPerBeat
    {
      get { return ticsPerBeat; }
      set { ticsPerBeat = value; }
    }

    string[] trackItems;
    public string[] Beats
    {
      get { return trackItems; }
      set { trackItems = value; }
    }

    int bpm;
    public int BPM
    {
      get { return bpm; }
      set { bpm = value; }
    }

    uint volume;
    public uint Volume
    {
      get { return volume; }
      set { volume = value; }
    }

    /// <summary>
    /// Reads fields in the exact order Save writes them. Exactly ten sound records and ten beat
    /// strings are expected. A read error is swallowed and leaves the Initialize defaults.
    /// </summary>
    public void Load(string fileName, bool defaultValues)
    {
      try
      {
        if (File.Exists(fileName))
          using (FileStream fs = new FileStream(fileName, FileMode.Open))
          using (BinaryReader br = new BinaryReader(fs))
          {
            Sounds = new List<Sound>(SoundNames.Length);
            Beats = new string[SoundNames.Length];

            Volume = br.ReadUInt32();
            BPM = br.ReadInt32();
            TicksPerBeat = br.ReadInt32();
            // This sizes the newly allocated, all-null Beats to rows of zeros, which the loop
            // below then replaces with the stored strings.
            TrackLength = br.ReadInt32();
            for (int i = 0; i < SoundNames.Length; i++)
            {
              Sound sound = new Sound(br.ReadString(), br.ReadString(), br.ReadBoolean());
              Sounds.Add(sound);
            }

            for (int i = 0; i < Beats.Length; i++)
              Beats[i] = br.ReadString();
          }
        else
        {
          // The indices follow SoundNames: 9 is the bass drum, 7 the snare, 0 the open hi-hat and
          // 1 the closed hi-hat. The other rows keep their zeros.
          if (defaultValues)
          {
            Beats[9] = "1001100010011000";
            Beats[7] = "0010001000100010";
            Beats[0] = "0000000100000001";
            Beats[1] = "1101110011011100";
          }
        }
      }
      catch (Exception) { Initialize(); }
    }

    public void Save()
    {
      using (FileStream fs = new FileStream(FileName, FileMode.OpenOrCreate))
      using (BinaryWriter bw = new BinaryWriter(fs))
      {
        bw.Write(Volume);
        bw.Write(BPM);
        bw.Write(TicksPerBeat);
        bw.Write(TrackLength);
        for (int i = 0; i < Sounds.Count; i++)
        {
          bw.Write(Sounds[i].Name);
          bw.Write(Sounds[i].FileName);
          bw.Write(Sounds[i].Mute);
        }
        for (int i = 0; i < Beats.Length; i++)
          bw.Write(Beats[i]);
      }
    }

    public PatternItem Clone(string newName)
    {
      // The clone is built with createNew, so any file already named newName is deleted. Nothing
      // is written until Save.
      PatternItem clone = new PatternItem(newName, false, true);
      clone.BPM = BPM;
      clone.Volume = Volume;
      clone.TrackLength = TrackLength;
      clone.TicksPerBeat = TicksPerBeat;
      clone.Sounds = new List<Sound>();
      foreach (Sound s in Sounds)
        clone.Sounds.Add(s.Clone());
      // Strings are immutable, so copying the array references still gives rows independent of the
      // source.
      Beats.CopyTo(clone.Beats, 0);
      return clone;
    }

  }

}
