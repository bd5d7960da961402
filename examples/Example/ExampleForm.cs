/*
 * Builds a demo form from solneVo controls and plays a chosen WAV file through wMPlayer. The Play
 * button and the Play menu item share one handler. It checks that the file exists, starts
 * playback, shows the name in the scrolling label and logs the text of the date, time and weekday
 * controls. PlayFinished later updates the label through BeginInvoke. The player is created with
 * the form and is disposed with it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using solneVo;
using solneVo.Audio;
using solneVo.Controls;

namespace Example
{
	/// <summary>
	/// One short example of the solneVo controls: a date, a time and a weekday control, a file box,
	/// a marquee label and a button that plays the chosen file and logs it.
	/// </summary>
	public class ExampleForm : wForm
	{
		private MainMenu mainMenu;
		private MenuItem miPlay;
		private MenuItem miExit;
		private wDateControl dcDate;
		private wTimeControl tcTime;
		private wWeekDayControl wdDays;
		private wTextBoxFile tbFile;
		private wLabelExt lbInfo;
		private wButton btPlay;
		private wMPlayer player = new wMPlayer();
		// The default log lies beside Example.exe, as Example.exe_LOG.txt.
		private wLogger logger = new wLogger();

		[STAThread]
		static void Main()
		{
			Application.Run(new ExampleForm());
		}

		public ExampleForm()
		{
			InitializeComponent();
			// Without a playlist the player would replay the file after it ends.
			player.Repeat = false;
			// The default logger writes Error lines only; this example logs every play.
			logger.MaxLevel = LogLevel.Info;
			// Subscribed after InitializeComponent, because the handler writes to lbInfo.
			player.PlayFinished += player_PlayFinished;
			lbInfo.StartScroll();
		}

		private void btPlay_Click(object sender, EventArgs e)
		{
			// File.Exists is false for an empty or missing name, so an unchosen file also stops
			// here.
			if (!File.Exists(tbFile.FileName))
			{
				lbInfo.Text = "Choose a file with the ... button first";
				return;
			}
			player.FileName = tbFile.FileName;
			player.Play();
			lbInfo.Text = "Playing " + Path.GetFileName(tbFile.FileName);
			logger.ToLog("btPlay_Click", "Play " + tbFile.FileName + " at " + dcDate.Text + " "
				+ tcTime.Text + ", days " + wdDays.Text, LogLevel.Info);
		}

		// PlayFinished comes on the player's thread.
		private void player_PlayFinished(object sender, EventArgs e)
		{
			// BeginInvoke moves the label update onto the UI thread without blocking the player's
			// thread.
			BeginInvoke(new EventHandler(delegate { lbInfo.Text = "Finished " + Path.GetFileName(player.FileName); }));
		}

		private void miExit_Click(object sender, EventArgs e)
		{
			Close();
		}

		protected override void Dispose(bool disposing)
		{
			// The player is released only on an explicit Dispose, not from a finalizer.
			if (disposing)
				player.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.miPlay = new System.Windows.Forms.MenuItem();
			this.miExit = new System.Windows.Forms.MenuItem();
			this.dcDate = new solneVo.Controls.wDateControl();
			this.tcTime = new solneVo.Controls.wTimeControl();
			this.wdDays = new solneVo.Controls.wWeekDayControl();
			this.tbFile = new solneVo.Controls.wTextBoxFile();
			this.lbInfo = new solneVo.Controls.wLabelExt();
			this.btPlay = new solneVo.Controls.wButton();
			this.SuspendLayout();
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.Add(this.miPlay);
			this.mainMenu.MenuItems.Add(this.miExit);
			// 
			// miPlay
			// 
			this.miPlay.Text = "Play";
			this.miPlay.Click += new System.EventHandler(this.btPlay_Click);
			// 
			// miExit
			// 
			this.miExit.Text = "Exit";
			this.miExit.Click += new System.EventHandler(this.miExit_Click);
			// 
			// dcDate
			// 
			this.dcDate.Location = new System.Drawing.Point(2, 2);
			this.dcDate.Name = "dcDate";
			this.dcDate.Size = new System.Drawing.Size(236, 32);
			this.dcDate.TabIndex = 0;
			// 
			// tcTime
			// 
			this.tcTime.Format = solneVo.Controls.DatePickerFormat.Long;
			this.tcTime.Location = new System.Drawing.Point(2, 38);
			this.tcTime.Name = "tcTime";
			this.tcTime.Size = new System.Drawing.Size(236, 32);
			this.tcTime.TabIndex = 1;
			// 
			// wdDays
			// 
			this.wdDays.Location = new System.Drawing.Point(2, 74);
			this.wdDays.Name = "wdDays";
			this.wdDays.Size = new System.Drawing.Size(236, 32);
			this.wdDays.TabIndex = 2;
			// 
			// tbFile
			// 
			this.tbFile.Filter = "*.wav";
			this.tbFile.Location = new System.Drawing.Point(2, 110);
			this.tbFile.Name = "tbFile";
			this.tbFile.Size = new System.Drawing.Size(236, 32);
			this.tbFile.TabIndex = 3;
			this.tbFile.Text = "";
			// 
			// lbInfo
			// 
			this.lbInfo.FillType = solneVo.Drawing.FillTypeEnum.GradientLabel;
			this.lbInfo.LineAlignment = System.Drawing.StringAlignment.Center;
			this.lbInfo.Location = new System.Drawing.Point(2, 146);
			this.lbInfo.Name = "lbInfo";
			this.lbInfo.Size = new System.Drawing.Size(236, 24);
			this.lbInfo.TabIndex = 4;
			this.lbInfo.Text = "Pick a WAV file, set date, time and days, then press Play";
			this.lbInfo.TextAlignment = System.Drawing.StringAlignment.Near;
			// 
			// btPlay
			// 
			this.btPlay.Location = new System.Drawing.Point(2, 174);
			this.btPlay.Name = "btPlay";
			this.btPlay.Size = new System.Drawing.Size(236, 32);
			this.btPlay.TabIndex = 5;
			this.btPlay.Text = "Play";
			this.btPlay.Click += new System.EventHandler(this.btPlay_Click);
			// 
			// ExampleForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.btPlay);
			this.Controls.Add(this.lbInfo);
			this.Controls.Add(this.tbFile);
			this.Controls.Add(this.wdDays);
			this.Controls.Add(this.tcTime);
			this.Controls.Add(this.dcDate);
			this.Menu = this.mainMenu;
			this.Name = "ExampleForm";
			this.Text = "solneVo Example";
			this.ResumeLayout(false);
		}
	}
}
