/*
 * Keeps a static, process-wide list of patterns loaded from the Patterns folder beside the
 * application, plus the selected index. The static constructor creates the folder if needed and
 * scans it, so the first access to any member does that disk work. When no pattern files exist,
 * one default pattern with sample beats is created in memory.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Text;
using System.IO;
using System.Windows.Forms;
using solneVo;
using solneVo.Dialogs;
using solneVo.Drawing;
using Microsoft.Win32;

namespace DRADELOR
{
  public class Patterns
  {
    public const string DefaultPatternName = "Pattern 1";
    public const string PatternExt = "DradelorPattern";

    public static readonly string PatternsDir;

    public static List<PatternItem> Items;
    static Patterns()
    {
      Items = new List<PatternItem>(0);
      PatternsDir = ApplicationEx.StartupPath + "\\Patterns";
      if (!Directory.Exists(PatternsDir))
        Directory.CreateDirectory(PatternsDir);
      Refresh();
      SelectedIndex = 0;
    }
    private static int index;
    public static int SelectedIndex
    {
      get { return Patterns.index; }
      set { Patterns.index = value; }
    }

    public static PatternItem SelectedPattern
    {
      // SelectedIndex must lie within Items, and Refresh does not reset it.
      get { return Items[SelectedIndex]; }
    }

    public static void Refresh()
    {
      string[] list = Directory.GetFiles(PatternsDir, "*." + PatternExt);
      Items.Clear();
      if (list.Length == 0)
      {
        PatternItem item = new PatternItem(DefaultPatternName, true, true);
        Items.Add(item);
      }
      else
      {
        foreach (string f in list)
          Items.Add(new PatternItem(Path.GetFileNameWithoutExtension(f), false, false));
      }
    }

    public static string[] Names
    {
      get
      {
        string[] list = new string[Items.Count];
        int i = 0;
        foreach (PatternItem pi in Items)
        {
          list[i] = pi.Name;
          i++;
        }
        return list;
      }
    }

    public static PatternItem Add(PatternItem pItem)
    {
      Items.Add(pItem);
      return pItem;
    }

    public static void Remove(string patternName)
    {
      PatternItem item = GetByName(patternName);
      if (item != null)
      {
        // The file is removed from disk as well as from Items. An unknown name does nothing.
        File.Delete(item.FileName);
        Items.Remove(item);
      }
    }

    public static PatternItem GetByName(string patternName)
    {
      // Names are compared after trimming and lower-casing, so " pattern 1" finds "Pattern 1".
      foreach (PatternItem pi in Items)
        if (pi.Name.Trim().ToLower() == patternName.Trim().ToLower())
          return pi;
      return null;
    }

  }
}
