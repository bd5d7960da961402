/*
 * Tests the file list, file dialog, file text box, combo box and list dialog against a fresh
 * temporary folder that is built before each test and deleted after it. Each test puts a control
 * on a form shown through Ui, drives it with key characters, taps and soft-key clicks, and then
 * checks rows, selections, file names or file contents. Modal dialogs are answered by Ui.Answer,
 * whose steps run one per timer tick once the dialog shows. For that reason Answer is always
 * called before the ShowDlg call, tap or key that opens the dialog, because that call blocks until
 * the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using solneVo.Controls;
using solneVo.Dialogs;
using Xunit;

namespace Tests
{
    /// <summary>
    /// File picking (wListBoxFile, wFileDialog, wTextBoxFile, wTextBoxBtn) and the list dialog,
    /// in a temporary folder: Alpha/inner.wav, beta/, a.wav, b.txt.
    /// </summary>
    public class FilesListsTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder under a new
        /// GUID and no test sees another's files.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "files-" + Guid.NewGuid().ToString("N"));

        public FilesListsTests()
        {
            // The folders are made first because File.WriteAllText does not create missing
            // directories, and Alpha/inner.wav needs Alpha.
            Directory.CreateDirectory(Path.Combine(dir, "Alpha"));
            Directory.CreateDirectory(Path.Combine(dir, "beta"));
            foreach (string f in new[] { "Alpha/inner.wav", "a.wav", "b.txt" })
                File.WriteAllText(Path.Combine(dir, f), "x");
        }

        /// <summary>
        /// The delete is recursive, so it also removes inner.wav and any lines.txt a test wrote.
        /// </summary>
        public void Dispose() => Directory.Delete(dir, true);

        // Opens the list dialog's Menu soft key and picks a row of it by its digit.
        static void Popup(Form f, char digit)
        {
            // The Pump lets the popup appear before its digit is sent. Last() takes the newest
            // popup, which is the open submenu when there is one.
            f.Menu.MenuItems[1].PerformClick();
            Ui.Pump(50);
            Ui.Char(f.Controls.OfType<wPopupMenu>().Last(), digit);
        }

        // Types a line into the list dialog's open editor and commits it with Enter.
        static void Commit(wListBoxDialog f, string text)
        {
            // Single() fails the test unless exactly one editor is open, so New or Edit must have
            // been picked before Commit.
            TextBox editor = f.MainCtrl.Controls.OfType<TextBox>().Single();
            editor.Text = text;
            Ui.Char(editor, '\r');
        }

        /// <summary>
        /// An empty list gives an empty array, which the OnlyDirectory test relies on.
        /// </summary>
        static string[] Rows(wBaseListBox lb) => Enumerable.Range(0, lb.Count).Select(i => lb[i].Text).ToArray();

        wListBoxFile NewFileList(string filter, bool onlyDir)
        {
            // The list is shown on its own form before RefreshList reads the folder. Callers
            // dispose that form through TopLevelControl.
            var lb = new wListBoxFile { Bounds = new System.Drawing.Rectangle(0, 0, 200, 240), Filter = filter, OnlyDirectory = onlyDir, CurrentDirectory = dir };
            Ui.Show(lb);
            lb.RefreshList();
            return lb;
        }

        [Fact]
        public void FileListWalksFoldersAndPicksAFile()
        {
            wListBoxFile lb = NewFileList("", false);
            // Disposing the hosting form disposes the list with it.
            using (lb.TopLevelControl)
            {
                int picked = 0;
                lb.ItemSelected += (s, e) => picked++;
                // Folders first, then files, each sorted without regard to case.
                Assert.Equal(new[] { "Alpha", "beta", "a.wav", "b.txt" }, Rows(lb));
                // Image 0 marks the folder rows and image 1 the file rows.
                Assert.Equal(new[] { 0, 0, 1, 1 }, Enumerable.Range(0, 4).Select(i => lb[i].ImageIndex));
                // Enter on the first row, Alpha, goes into the folder and raises no ItemSelected;
                // only Enter on a file counts as a pick.
                Ui.Char(lb, '\r');
                Assert.Equal(Path.Combine(dir, "Alpha"), lb.CurrentDirectory);
                Assert.Equal(new[] { "inner.wav" }, Rows(lb));
                Assert.Equal(0, picked);
                Ui.Char(lb, '\r');
                Assert.Equal(1, picked);
                Assert.Equal(Path.Combine(dir, "Alpha", "inner.wav"), lb.FileName);
                lb.UpDirectory();
                // After Up, the folder path ends with a separator, unlike the Path.Combine path
                // that was set at the start.
                Assert.Equal(dir + Path.DirectorySeparatorChar, lb.CurrentDirectory);
                Assert.Equal(4, lb.Count);
                // Up from the root shows the root entry, and Up again stays there.
                lb.CurrentDirectory = Path.DirectorySeparatorChar.ToString();
                lb.UpDirectory();
                lb.UpDirectory();
                // Above the root, CurrentDirectory is the empty string and the single row is the
                // backslash entry.
                Assert.Equal("", lb.CurrentDirectory);
                Assert.Equal(new[] { @"\" }, Rows(lb));
            }
        }

        [Fact]
        public void FilterAndOnlyDirectoryNarrowTheList()
        {
            wListBoxFile lb = NewFileList("*.wav|*.mp3", false);
            // The two patterns are joined by '|'. Folders pass the filter regardless, so only
            // b.txt drops out.
            Assert.Equal(new[] { "Alpha", "beta", "a.wav" }, Rows(lb));
            lb.TopLevelControl.Dispose();
            lb = NewFileList("", true);
            using (lb.TopLevelControl)
            {
                int picked = 0;
                lb.ItemSelected += (s, e) => picked++;
                Assert.Equal(new[] { "Alpha", "beta" }, Rows(lb));
                // Only folders may be picked: Enter goes into the folder instead.
                Ui.Char(lb, '\r');
                Assert.Equal(0, picked);
                // Alpha holds only a file, which OnlyDirectory hides, so entering it leaves no
                // rows.
                Assert.Empty(Rows(lb));
                // FileName of an existing file opens its folder with the file selected.
                lb.OnlyDirectory = false;
                // FileName takes effect on the RefreshList that follows, which lists b.txt's
                // folder and selects it.
                lb.FileName = Path.Combine(dir, "b.txt");
                lb.RefreshList();
                Assert.Equal("b.txt", lb.Text);
                Assert.Equal(Path.Combine(dir, "b.txt"), lb.FileName);
            }
        }

        [Fact]
        public void DoubleClickOnAFileRaisesItemSelectedOnce()
        {
            wListBoxFile lb = NewFileList("", false);
            using (lb.TopLevelControl)
            {
                int picked = 0;
                lb.ItemSelected += (s, e) => picked++;
                lb.SelectedIndex = 0;
                // Rows are ItemHeight tall from y = 0, so this point is 5 px into the third row.
                int y = 2 * solneVo.Drawing.GDI.ItemHeight + 5; // row 2: a.wav
                Ui.Tap(lb, 10, y);
                // 0x203 is the double-click message and 0x202 the button release. Together with
                // the tap before them, they must raise ItemSelected only once.
                Ui.Msg(lb, 0x203, 1, 10, y);
                Ui.Msg(lb, 0x202, 0, 10, y);
                Assert.Equal("a.wav", lb.Text);
                Assert.Equal(1, picked);
            }
        }

        [Fact]
        public void FileDialogReturnsThePickedFileOrTheGivenNameOnCancel()
        {
            // Opened on the file's folder, the list under the path label; Up, then Enter on b.txt.
            string start = Path.Combine(dir, "Alpha", "inner.wav");
            bool listUnderPath = false;
            // The steps check the layout, press the first soft key to go up, select the fourth row
            // (b.txt) by its digit, and pick it with Enter.
            Ui.Answer<wFileDialog>(
                f => listUnderPath = f.Controls.OfType<wListBoxFile>().Single().Top == f.Controls.OfType<wLabelGrd>().Single().Bottom,
                f => f.Menu.MenuItems[0].PerformClick(),
                f => Ui.Char(f.Controls.OfType<wListBoxFile>().Single(), '4'),
                f => Ui.Char(f.Controls.OfType<wListBoxFile>().Single(), '\r'));
            Assert.Equal(Path.Combine(dir, "b.txt"), wFileDialog.ShowDlg(start));
            Assert.True(listUnderPath);

            // On Cancel, ShowDlg returns the given name, even when the filter would hide that
            // file.
            Ui.Answer<wFileDialog>(f => f.DialogResult = DialogResult.Cancel);
            Assert.Equal(start, wFileDialog.ShowDlg(start, "*.txt"));
        }

        [Fact]
        public void TextBoxFileOpensTheDialogFromItsButtonOrEnter()
        {
            using (var box = new wTextBoxFile { Bounds = new System.Drawing.Rectangle(0, 0, 200, 30), Text = Path.Combine(dir, "a.wav") })
            {
                int changed = 0;
                box.FileNameChanged += (s, e) => changed++;
                Ui.Show(box);
                // The answer is queued before the tap because the tap blocks inside the modal
                // dialog. Digit 4 selects b.txt and OK returns it.
                Ui.Answer<wFileDialog>(f => Ui.Char(f.Controls.OfType<wListBoxFile>().Single(), '4'), f => f.DialogResult = DialogResult.OK);
                Ui.Tap(box.Controls.OfType<wButtonImgGrd>().Single(), 5, 5);
                Assert.Equal(Path.Combine(dir, "b.txt"), box.FileName);
                Assert.Equal(1, changed);

                // Enter in the edit field opens it too; Cancel leaves the name and raises nothing.
                box.Focus();
                // The Pump lets the focus settle before Enter reaches the inner TextBox.
                Ui.Pump(50);
                Ui.Answer<wFileDialog>(f => f.DialogResult = DialogResult.Cancel);
                Ui.Char(box.Controls.OfType<TextBox>().Single(), '\r');
                Assert.Equal(Path.Combine(dir, "b.txt"), box.FileName);
                Assert.Equal(1, changed);
            }
        }

        [Fact]
        public void ListDialogAddsEditsAndRemovesWithFullControl()
        {
            var list = new List<string> { "one", "two", "three" };
            Ui.Answer<wListBoxDialog>(
                f => Popup(f, '1'), // New
                f => Commit(f, "four"),
                f => { f.MainCtrl.SelectedIndex = 1; Popup(f, '3'); }, // Remove "two"
                f => { Popup(f, '2'); Commit(f, "THREE"); }, // Edit
                f => f.Menu.MenuItems[0].PerformClick()); // Done
            // After "two" is removed, the selection is on "three", so Edit changes that row. The
            // passed list is changed in place.
            Assert.Equal(DialogResult.OK, wListBoxDialog.ShowDlg(list, "Words", wControlAccess.FullControl));
            Assert.Equal(new[] { "one", "THREE", "four" }, list);
        }

        [Fact]
        public void ComboBoxSelectionFollowsItsItemWhenTheListIsReplaced()
        {
            // FullControl lets Enter open the list dialog, where items may be added or removed.
            var cb = new wComboBox { Bounds = new System.Drawing.Rectangle(0, 0, 200, 30), Access = wControlAccess.FullControl };
            cb.AddStringItems(new List<string> { "a", "b", "c", "d" });
            using (Ui.Show(cb))
            {
                cb.SelectedIndex = 3;
                // The dialog removes "a" and "b" and closes with nothing picked: "d" stays chosen.
                Ui.Answer<wListBoxDialog>(
                    f => { f.MainCtrl.SelectedIndex = 0; Popup(f, '3'); },
                    f => Popup(f, '3'),
                    f => { f.MainCtrl.SelectedIndex = -1; f.Menu.MenuItems[0].PerformClick(); });
                // After "a" is removed, the selection is on "b" at index 0, so the second Remove
                // takes "b". The final SelectedIndex of -1 closes the dialog with no pick.
                Ui.Char(cb, '\r');
                Assert.Equal(new object[] { "c", "d" }, cb.Items);
                // "d" moved from index 3 to 1, and the combo box kept it selected.
                Assert.Equal(1, cb.SelectedIndex);
                Assert.Equal("d", cb.Text);
                // Lines sorts its items; the selection moves with "d".
                cb.Lines = "x,d";
                // The two names are sorted to "d", "x", so "d" is at index 0.
                Assert.Equal(0, cb.SelectedIndex);
                Assert.Equal("d", cb.Text);
            }
        }

        [Fact]
        public void ListDialogFromAFileKeepsToItsAccess()
        {
            string file = Path.Combine(dir, "lines.txt");
            // The dialog reads these lines, and on OK writes the edited list back to the same
            // file.
            File.WriteAllLines(file, new[] { "a", "b" });
            // Change: New and Remove stay shut (picking them leaves the menu open until Escape),
            // Edit works, and Done writes the file.
            Ui.Answer<wListBoxDialog>(
                f => Popup(f, '1'),
                f => Ui.Char(f.Controls.OfType<wPopupMenu>().Last(), '3'),
                f => { Ui.Char(f.Controls.OfType<wPopupMenu>().Last(), (char)27); Popup(f, '2'); Commit(f, "A"); },
                f => f.Menu.MenuItems[0].PerformClick());
            // With Change access, row 1 (New) and row 3 (Remove) do nothing, and Escape closes the
            // menu that stays open.
            Assert.Equal(DialogResult.OK, wListBoxDialog.ShowDlg(file, "Lines", wControlAccess.Change));
            Assert.Equal(new[] { "A", "b" }, File.ReadAllLines(file));

            // Cancel writes back the lines as read.
            Ui.Answer<wListBoxDialog>(f => { Popup(f, '2'); Commit(f, "zzz"); }, f => Popup(f, '4'));
            // Menu row 4 cancels, so the "zzz" edit is lost and the file keeps "A", "b".
            Assert.Equal(DialogResult.Cancel, wListBoxDialog.ShowDlg(file, "Lines", wControlAccess.Change));
            Assert.Equal(new[] { "A", "b" }, File.ReadAllLines(file));

            // ReadOnly: Enter on a line closes with OK, selects it, and writes no file.
            string missing = Path.Combine(dir, "none.txt");
            var lines = new List<string> { "x", "y" };
            int sel = 0;
            // Digit 2 selects the second line, and Enter closes the dialog with that line.
            Ui.Answer<wListBoxDialog>(f => Ui.Char(f.MainCtrl, '2'), f => Ui.Char(f.MainCtrl, '\r'));
            // The selected index comes back through the ref parameter: "y" gives 1.
            Assert.Equal(DialogResult.OK, wListBoxDialog.ShowDlg(ref lines, "RO", wControlAccess.ReadOnly, ref sel, false));
            Assert.Equal(1, sel);
            Ui.Answer<wListBoxDialog>(f => f.Menu.MenuItems[0].PerformClick());
            // ReadOnly access with a file that does not exist shows an empty list and creates no
            // file on OK.
            Assert.Equal(DialogResult.OK, wListBoxDialog.ShowDlg(missing, "RO", wControlAccess.ReadOnly));
            Assert.False(File.Exists(missing));
        }
    }
}
