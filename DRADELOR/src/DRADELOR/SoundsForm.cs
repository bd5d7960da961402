/*
 * A read-only list dialog that shows the names of the given sounds. ShowDlg copies the names into
 * the list, selects the first one and runs the form modally. Activating an item or using the edit
 * command opens the library's extended about dialog.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using solneVo;
using solneVo.Controls;
using solneVo.Dialogs;
using solneVo.Audio;
using System.Collections.Generic;

namespace DRADELOR
{
  public class SoundsForm : wListBoxDialog
  {

    private System.ComponentModel.IContainer components;
    List<Sound> sounds;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.SuspendLayout();
      // 
      // MainCtrl
      // 
      this.MainCtrl.Size = new System.Drawing.Size(240, 268);
      // 
      // SoundsForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
      this.ClientSize = new System.Drawing.Size(240, 268);
      this.Name = "SoundsForm";
      this.ResumeLayout(false);

    }

    public static DialogResult ShowDlg(List<Sound> sounds)
    {
      // The names are copied once, so later changes to the Sound objects do not update an open
      // list.
      List<string> soundNames = new List<string>(sounds.Count);
      foreach (Sound s in sounds)
        soundNames.Add(s.Name);

      using (SoundsForm form = new SoundsForm(sounds))
      {
        form.Access = wControlAccess.ReadOnly;
        form.MainCtrl.Title = "List of Sounds";
        form.MainCtrl.ReadOnly = true;
        form.MainCtrl.AddRange(soundNames);
        form.MainCtrl.SelectedIndex = 0;
        return form.ShowDialog();
      }
    }

    public List<Sound> Sounds
    {
      get { return sounds; }
      private set { sounds = value; }
    }

    public SoundsForm(List<Sound> sounds)
    {
      InitializeComponent();
      Sounds = sounds;
      // Item activation goes to the edit handler, so both actions show the same dialog.
      this.MainCtrl.ItemActivate += new EventHandler(this.miEdit_Click);
    }

    protected override void miEdit_Click(object sender, EventArgs e)
    {
      wAboutDialog.ShowExtendedVersion(this);
    }

    private Sound GetSoundByName(string soundName)
    {
      foreach (Sound sound in Sounds)
        if (sound.Name == soundName)
          return sound;
      return null;
    }

  }
}
