/*
 * Drives the program's main window end to end. Each test starts a MainForm and arms a WinForms
 * timer that waits for a dialog of a given type, then clicks a menu item; the timer fills in the
 * dialog it opens and closes it with a soft key. Click and Answer share the answer timer and
 * answerError, so Answer must be called before the Click it serves. An exception raised while
 * filling in the dialog surfaces from Click after the dialog has closed. The constructor records
 * the settings file and the pattern folder's file names so Dispose can put them back, and each
 * test gets its own temporary folder.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DRADELOR;
using DRADELOR.Controls;
using solneVo;
using solneVo.Controls;
using solneVo.Dialogs;
using Xunit;
using ColorTranslator = solneVo.Drawing.ColorTranslator;

namespace Tests
{
    /// <summary>
    /// Options, Buttons, the beat pulse, About and Help through MainForm as the program wires them:
    /// its menu items are clicked, and each dialog is answered from a timer with its own soft keys
    /// (left Done, right Cancel). MainForm keeps Dradelor.Settings and Patterns in the test host's
    /// folder: what was there is put back afterwards.
    /// </summary>
    [Collection(AudioTests.WaveOutCollection)]
    public class OptionsTests : IDisposable
    {
        /// <summary>
        /// MainForm reads and writes this file beside the program; it is deleted before each test
        /// so the form starts from defaults.
        /// </summary>
        readonly string settingsFile = ApplicationEx.StartupPathWithSeparator + "Dradelor.Settings";
        /// <summary>
        /// Null when no settings file existed, in which case Dispose leaves none behind.
        /// </summary>
        readonly byte[] settingsBefore;
        /// <summary>
        /// Holds names only: Dispose deletes any pattern file whose name is not listed, so patterns
        /// saved during a test are removed while files that were already there are kept as they
        /// are.
        /// </summary>
        readonly string[] patternsBefore;
        /// <summary>
        /// Unique per test through a GUID, and deleted with everything in it by Dispose.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "options-" + Guid.NewGuid().ToString("N"));

        public OptionsTests()
        {
            settingsBefore = File.Exists(settingsFile) ? File.ReadAllBytes(settingsFile) : null;
            // File.Delete does nothing when the file is absent, so this runs whether or not a copy
            // was taken.
            File.Delete(settingsFile);
            patternsBefore = Directory.GetFiles(Patterns.PatternsDir).Select(Path.GetFileName).ToArray();
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // MenuColor is static, so without this reset a colour chosen in one test would carry
            // into later ones.
            ColorTranslator.MenuColor = SystemColors.MenuText;
            File.Delete(settingsFile);
            if (settingsBefore != null)
                File.WriteAllBytes(settingsFile, settingsBefore);
            foreach (string f in Directory.GetFiles(Patterns.PatternsDir))
                if (!patternsBefore.Contains(Path.GetFileName(f)))
                    File.Delete(f);
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Reads a private instance field by name through reflection. A wrong name makes GetField
        /// return null, and the call then throws NullReferenceException.
        /// </summary>
        static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        static MainForm Start()
        {
            MainForm form = new MainForm();
            form.Show();
            Ui.Pump(300);
            return form;
        }

        /// <summary>
        /// Answer sets this timer and Click disposes it. answerError carries an exception from the
        /// dialog handler out to the test.
        /// </summary>
        System.Windows.Forms.Timer answer;
        Exception answerError;

        /// <summary>
        /// Clicks the menu item; the dialog it opens is answered by the timer Answer started.
        /// </summary>
        void Click(MainForm form, string menuItem)
        {
            // The assertions after each Click rely on PerformClick returning only once the dialog
            // has been answered and closed. The finally disposes the timer even if the click
            // throws.
            try
            {
                Field<MenuItem>(form, menuItem).PerformClick();
            }
            finally
            {
                if (answer != null)
                    answer.Dispose();
                answer = null;
            }
            // A failed assertion inside the handler is rethrown here, so it still fails the test.
            if (answerError != null)
                throw answerError;
        }

        /// <summary>
        /// Answers the next dialog of type T once it shows: act on it, then press soft key 0 or 1.
        /// </summary>
        void Answer<T>(Action<T> act, int softKey) where T : Form
        {
            // Polls every 100 ms because the dialog does not exist yet when Answer is called.
            answer = new System.Windows.Forms.Timer();
            answer.Interval = 100;
            answer.Tick += delegate
            {
                // Only a visible form of type T counts, so a dialog that is not yet shown is
                // skipped until a later tick.
                T dlg = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (dlg == null)
                    return;
                // Stopped before acting, so later ticks cannot answer the same dialog a second
                // time.
                answer.Stop();
                try
                {
                    act(dlg);
                }
                catch (Exception e)
                {
                    answerError = e;
                }
                // Soft key 0 is the left item (Done) and 1 the right one (Cancel). The key is
                // pressed even after a failed act, so the dialog always closes.
                dlg.Menu.MenuItems[softKey].PerformClick();
            };
            answer.Start();
        }

        static T Find<T>(Form dlg, string name) where T : Control
        {
            // Searches the whole control tree. Single throws unless exactly one control has the
            // name, so a renamed or duplicated control fails the test.
            return (T)dlg.Controls.Find(name, true).Single();
        }

        [Fact]
        public void OptionsAreAppliedAndSavedOnDoneKeptAcrossARestartAndUntouchedOnCancel()
        {
            MainForm form = Start();
            BeatControl grid = Field<BeatControl>(form, "plMain");
            // Collects the three colour names the dialog opened with, read before any Select
            // changes them.
            string opened = null;
            Answer<OptionsForm>(dlg =>
            {
                opened = Find<wColorBox>(dlg, "cbMenu").Text + "," + Find<wColorBox>(dlg, "cbBackground").Text + "," + Find<wColorBox>(dlg, "cbForeground").Text;
                Find<wColorBox>(dlg, "cbMenu").Select("Navy");
                Find<wColorBox>(dlg, "cbBackground").Select("White");
                Find<wColorBox>(dlg, "cbForeground").Select("Maroon");
                Find<wSwitch>(dlg, "swSoundName").Value = false;
                Find<wSwitch>(dlg, "swVibrate").Value = true;
                Find<wSwitch>(dlg, "swLed").Value = false;
            }, 0);
            Click(form, "miOptions");

            // the boxes offered the defaults (names from OptionsForm.resx), and Done applied the choice
            Assert.Equal("MenuText,ScrollBar,Highlight", opened);
            Assert.Equal(Color.Navy, ColorTranslator.MenuColor);
            Assert.Equal(Color.White, grid.BackColor);
            Assert.Equal(Color.Maroon, grid.ForeColor);
            Assert.False(grid.ShowSoundName);
            // Reads the file back through a new DradelorSettings, so the check covers what was
            // written to disk, not the live objects.
            DradelorSettings saved = new DradelorSettings(settingsFile);
            Assert.Equal(new object[] { Color.Navy, Color.White, Color.Maroon, false, true, false },
                new object[] { saved.MenuColor, saved.Background, saved.Foreground, saved.ShowSoundName, saved.Vibrate, saved.Led });

            // These bytes are taken after Done, so the Cancel round below can be checked to leave
            // the file unchanged byte for byte.
            byte[] file = File.ReadAllBytes(settingsFile);
            // These changes are discarded with soft key 1 (Cancel), so neither the menu colour nor
            // the file may change.
            Answer<OptionsForm>(dlg =>
            {
                Find<wColorBox>(dlg, "cbMenu").Select("Black");
                Find<wSwitch>(dlg, "swLed").Value = true;
            }, 1);
            Click(form, "miOptions");
            Assert.Equal(Color.Navy, ColorTranslator.MenuColor);
            Assert.Equal(file, File.ReadAllBytes(settingsFile));
            form.Close();

            // Resetting the static colour means the restarted form passes only if it loads Navy
            // from the file.
            ColorTranslator.MenuColor = SystemColors.MenuText;
            form = Start();
            grid = Field<BeatControl>(form, "plMain");
            Assert.Equal(Color.Navy, ColorTranslator.MenuColor);
            Assert.Equal(Color.White, grid.BackColor);
            Assert.False(grid.ShowSoundName);
            form.Close();
        }

        [Fact]
        public void ButtonsSavesANewHotkeyThatThenActsOnTheMainForm()
        {
            MainForm form = Start();
            string pressKey = null;
            Answer<ButtonsForm>(dlg =>
            {
                // a tap on the Play/Stop button, then the new key
                wButtonKey key = Find<wButtonKey>(dlg, "bkPlayStop");
                // OnClick and OnKeyDown are protected, so reflection raises them the way a tap and
                // a key press would. The tap puts the key box into its waiting state, and its text
                // is read before the new key arrives.
                typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(key, new object[] { EventArgs.Empty });
                pressKey = key.Text;
                typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(key, new object[] { new KeyEventArgs(Keys.P) });
            }, 0);
            Click(form, "miButtons");
            Assert.Equal("<press key>", pressKey);
            // Done saved the hotkey; reading it through DradelorSettings proves it reached the
            // file.
            Assert.Equal(Keys.P, new DradelorSettings(settingsFile).hkPlayStop);

            // with the grid focused (a tap), the form sees each key first (KeyPreview)
            DRADELOR.Rhythm.RythmMachineApp machine = Field<DRADELOR.Rhythm.RythmMachineApp>(form, "mMachine");
            // Focusing the grid matches a tap, so the key goes to MainForm's handler as it would
            // through KeyPreview.
            Field<BeatControl>(form, "plMain").Focus();
            Ui.Pump(100);
            // Calls MainForm's protected OnKeyDown directly with each key.
            Action<Keys> press = k => typeof(MainForm).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { new KeyEventArgs(k) });
            press(Keys.P);
            Assert.True(machine.IsPlaying);
            // D5 is sent between the two P presses. Playback must keep running across it, and only
            // the second P turns it off.
            press(Keys.D5);
            Assert.True(machine.IsPlaying);
            press(Keys.P);
            Assert.False(machine.IsPlaying);
            form.Close();
        }

        [Fact]
        public void TheLedAndVibratorPulseOnEachBeatOnceSwitchedOnInOptions()
        {
            string log = Path.Combine(dir, "device.log");
            // The test expects device events in this file; the variable is cleared in finally so
            // later tests write no log.
            Environment.SetEnvironmentVariable("DEVICE_LOG", log);
            try
            {
                MainForm form = Start();
                Answer<OptionsForm>(dlg => Find<wSwitch>(dlg, "swVibrate").Value = true, 0);
                Click(form, "miOptions");
                Click(form, "miPlay");
                // Waits up to 100 × 50 ms, five seconds, for at least eight lines, which is two
                // beats of four events each.
                for (int i = 0; i < 100 && (!File.Exists(log) || File.ReadAllLines(log).Length < 8); i++)
                    Ui.Pump(50);
                // This second miPlay click stops playback. The pump after Close gives the last
                // pulse time to finish before the log is read.
                Click(form, "miPlay");
                form.Close();
                Ui.Pump(300);
            }
            finally
            {
                Environment.SetEnvironmentVariable("DEVICE_LOG", null);
            }
            // two beats or more (170 BPM: one every 0.35 s), each a whole pulse; the LED is on by
            // default, the vibrator now too
            string[] lines = File.ReadAllLines(log);
            // A multiple of four means no pulse was cut off halfway. The joined lines appear in
            // the failure message.
            Assert.True(lines.Length >= 8 && lines.Length % 4 == 0, string.Join("|", lines));
            string[] beat = { "vibrate on", "led 0 on", "vibrate off", "led 0 off" };
            for (int i = 0; i < lines.Length; i++)
                Assert.Equal(beat[i % 4], lines[i]);
        }

        [Fact]
        public void AboutShowsTheProgramAndDoneClosesIt()
        {
            MainForm form = Start();
            string shown = null;
            Answer<wAboutDialog>(dlg => shown = dlg.Text, 0);
            Click(form, "miAbout");
            Assert.Equal("DRADELOR 2010", shown);
            // After Done, no wAboutDialog may still be open.
            Assert.Empty(Application.OpenForms.OfType<wAboutDialog>());
            form.Close();
        }

        [Fact]
        public void HelpHandsThePageBesideTheProgramToTheDesktopsOpener()
        {
            string log = Path.Combine(dir, "opener.log");
            // Writes a shell script named xdg-open that prints each argument on its own line into
            // the log, so whatever the program hands the opener can be read back.
            File.WriteAllText(Path.Combine(dir, "xdg-open"), "#!/bin/sh\nprintf '%s\\n' \"$@\" > \"" + log + "\"\n");
            // chmod makes the script executable; WaitForExit ensures that is done before the
            // program can run it.
            Process.Start("chmod", "+x \"" + Path.Combine(dir, "xdg-open") + "\"").WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            // Putting the folder first in PATH makes this script the one that is found. PATH is
            // restored in finally.
            Environment.SetEnvironmentVariable("PATH", dir + ":" + path);
            try
            {
                MainForm form = Start();
                Click(form, "miHelpX");
                // The opener runs as a separate process, so the test polls up to five seconds for
                // its log.
                for (int i = 0; i < 100 && !File.Exists(log); i++)
                    Ui.Pump(50);
                form.Close();
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
            // Exactly one argument is expected: the Help.htm path under ApplicationEx.StartupPath.
            Assert.Equal(new[] { Path.Combine(ApplicationEx.StartupPath, "Help.htm") }, File.ReadAllLines(log));
            // the build ships the page beside the program
            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(typeof(MainForm).Assembly.Location), "Help.htm")));
        }

        [Fact]
        public void ASettingsFileCutShortKeepsWhatWasReadAndDefaultsForTheRest()
        {
            // Works on a file in the scratch folder, not on the live settings file.
            string file = Path.Combine(dir, "Dradelor.Settings");
            DradelorSettings s = new DradelorSettings(file);
            s.Background = Color.White;
            s.MenuColor = Color.Navy;
            s.hkPlayStop = Keys.P;
            s.hkBpmUp = Keys.U;
            s.Led = false;
            s.Save();
            // cut inside hkBpmUp: "White", "Highlight", ShowSoundName, LastPatternIndex, "Navy", hkPlayStop, 2 bytes
            byte[] bytes = File.ReadAllBytes(file);
            // Each string is one length byte plus its characters, so "White" takes 1 + 5 = 6 bytes
            // and "Highlight" 1 + 9 = 10. The sum 6 + 10 + 1 + 4 + 5 + 4 + 2 = 32 keeps every
            // field up to hkPlayStop whole, plus two bytes of hkBpmUp.
            File.WriteAllBytes(file, bytes.Take(6 + 10 + 1 + 4 + 5 + 4 + 2).ToArray());

            DradelorSettings cut = new DradelorSettings(file);
            Assert.Equal(Color.White, cut.Background);
            Assert.Equal(Color.Navy, cut.MenuColor);
            Assert.Equal(Keys.P, cut.hkPlayStop);
            // hkBpmUp was set to U but cut mid-value, so it and every field after it fall back to
            // the defaults: D2, D8, Led on and LedLength 100.
            Assert.Equal(Keys.D2, cut.hkBpmUp);
            Assert.Equal(Keys.D8, cut.hkBpmDown);
            Assert.True(cut.Led);
            Assert.Equal(100, cut.LedLength);
        }
    }
}
