using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using solneVo;
using solneVo.Controls;
using solneVo.Dialogs;
using solneVo.Drawing;
using Xunit;
namespace Tests {
public class ScratchShots {
  static void Shot(string n){ Ui.Pump(300); Process.Start("import", "-window root -display :62 /tmp/shot_"+n+".png").WaitForExit(); }
  [Fact] public void Shots() {
    string dir = Path.Combine(Path.GetTempPath(), "shots"); Directory.CreateDirectory(Path.Combine(dir,"Folder A")); Directory.CreateDirectory(Path.Combine(dir,"folder b"));
    File.WriteAllText(Path.Combine(dir,"song.wav"),"x"); File.WriteAllText(Path.Combine(dir,"notes.txt"),"x");
    var l = new wLabel{Bounds=new Rectangle(5,5,150,24), Text="Plain label"};
    var g = new wLabelGrd{Bounds=new Rectangle(5,35,150,24), Text="Gradient label"};
    var m = new wLabelExt{Bounds=new Rectangle(5,65,150,24), Text="A marquee text that scrolls along"};
    var b = new wButton{Bounds=new Rectangle(5,95,100,30), Text="Button"};
    var bi = new wButtonImgGrd{Bounds=new Rectangle(110,95,100,30), Text="ImgGrd"};
    var tb = new wTextBoxFile{Bounds=new Rectangle(5,130,200,28), Text=Path.Combine(dir,"song.wav")};
    var sp = new wStackPanel{Bounds=new Rectangle(5,165,220,40), Orientation=OrientationEnum.Horizontal};
    for(int i=0;i<3;i++) sp.Controls.Add(new wButton{Text="S"+i, Height=30, TabIndex=2-i});
    var lb = new wListBox{Bounds=new Rectangle(5,210,220,70)};
    var f = Ui.Show(l,g,m,b,bi,tb,sp,lb);
    for(int i=0;i<6;i++) lb.Add("Row "+i);
    sp.Width = 221;
    m.StartScroll(); b.Focus();
    Shot("controls");
    Ui.Msg(bi, 0x201, 1, 5, 5); Shot("pressed"); Ui.Msg(bi, 0x202, 0, 5, 5);
    Ui.Answer<wFileDialog>(x => Shot("filedlg"), x => x.DialogResult = DialogResult.Cancel);
    wFileDialog.ShowDlg(Path.Combine(dir,"song.wav"));
    Ui.Answer<wListBoxDialog>(x => { x.Menu.MenuItems[1].PerformClick(); Ui.Pump(); Shot("listpopup"); }, x => { Ui.Char(x.Controls.OfType<wPopupMenu>().Last(), '1'); Ui.Pump(); Shot("listnew"); }, x => x.DialogResult = DialogResult.Cancel);
    wListBoxDialog.ShowDlg(new System.Collections.Generic.List<string>{"one","two","three"}, "Words", wControlAccess.Change);
    f.Dispose();
  }
}}
