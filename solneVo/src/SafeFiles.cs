using System;
using System.IO;
using System.Threading;
using solneVo;

namespace solneVo
{
	/// <summary>
	/// Base for files that are shared safely between processes
	/// </summary>
	public abstract class SafeFile
	{

		/// <summary>
		/// Subclasses do the actual I/O; the base class only waits until the file can be opened.
		/// </summary>
		protected abstract void Read();
		protected abstract void Write();

		public string FileName
		{
			get {return _FileName; } 
			set {_FileName = value; }
		}
		private string _FileName;

		/// <summary>
		/// Save on changed true
		/// </summary>
		public bool AllowSave
		{
			get { return _AllowSave; }
			set { _AllowSave = value; }
		}
		private bool _AllowSave;

		/// <summary>
		/// Time out for open safe file
		/// </summary>
		public static int secTimeOut
		{
			get { return _secTimeOut; }
			set { _secTimeOut = value; }
		}
		/// <summary>
		/// The timeouts are static and shared by all instances, and every constructor resets them
		/// to 30 s and 100 ms.
		/// </summary>
		private static int _secTimeOut;
		public static int msSleepInterval
		{
			get { return _msSleepInterval; }
			set { _msSleepInterval = value; }
		}
		private static int _msSleepInterval;

		/// <summary>
		/// Fire Changed Data
		/// </summary>
		private EventHandler reloadEH = null;
		public event EventHandler Reload
		{
			add { reloadEH += value; }
			remove { reloadEH -= value; }
		}
		private int msAttemptSleep	= 100;
		private int cntAttempt		= 5;
		private readonly object saveLock = new object();

		/// <summary>
		/// Stays true until the first successful Load or Save.
		/// </summary>
		protected bool	needReload = true;
		public bool NeedReload
		{
			get {return needReload;}
		}

		protected SafeFile(string fileName)
		{
			FileName				= fileName;
			AllowSave			= true;
			secTimeOut			= 30;
			msSleepInterval		= 100;
		}

		public void Clear()
		{
			Clear(FileName);
		}
		public static void Clear(string FileName)
		{
			// Empties the file: a missing file is created, and an existing one is recreated at
			// zero length.
			WaitForAccess(FileName, FileAccess.Write);
			CreateNewFile(FileName);
		}

		/// <summary>
		/// Load safe collection from file
		/// </summary>
		public virtual void Load()
		{
			if (File.Exists(FileName))
			{
				try
				{
					// The file is opened and closed again before Read, so no file lock is held while
					// reading; saveLock keeps a reload by the listener apart from a Save or Load.
					lock(saveLock)
					{
						WaitForAccess(FileName, FileAccess.ReadWrite);
						Read();
						needReload = false;
						cntAttempt = 5;
					}
				}
				catch (Exception e)
				{
					// A failed read is retried after msAttemptSleep until the attempt counter,
					// shared with Save and restored by each success, reaches zero.
					if (cntAttempt == 0)
					{
						cntAttempt =15;
						throw new Exception("SafeFile.Load : " + e.Message);
					}
					else
					{
						cntAttempt--;
						Thread.Sleep(msAttemptSleep);
						Load();
						// The retry that succeeded has raised Reload already.
						return;
					}
				}
				OnReload(this, new EventArgs());
			}		
		}

		public virtual void Save()
		{
			try
			{
				if (AllowSave)
					lock(saveLock)
					{
						// saveLock orders saves and loads within this process; WaitForAccess waits
						// out other processes before and after the write.
						WaitForAccess(FileName, FileAccess.ReadWrite);
						Write();
						WaitForAccess(FileName, FileAccess.ReadWrite);
						needReload = false;
						cntAttempt = 5;
					}
			}
			catch (Exception e)
			{
				if (cntAttempt == 0)
				{
					cntAttempt =5;
					throw new Exception("SafeFile.Save : " + e.Message);
				}
				else
				{
					cntAttempt--;
					Thread.Sleep(msAttemptSleep);
					Save();
				}
			}
		}

		/// <summary>
		/// Event ReLoad
		/// </summary>
		protected void OnReload(object sender, EventArgs e)
		{
			if (reloadEH != null)
				reloadEH(this, new EventArgs());
		}

		/// <summary>
		/// Force to open and close removable storage file for other processes
		/// </summary>
		public static void WaitForAccess (string fileName, FileAccess fileAccess)
		{
			try
			{
				// A missing file is created unless only read access is asked for.
				if (!File.Exists(fileName) && fileAccess != FileAccess.Read)
				{
					//add blank line to file
					SafeFile.CreateNewFile(fileName);
				}
				FileStream fs = null;
				bool success = false;
				try 
				{
					// Polls every msSleepInterval until the deadline; with 30 s and 100 ms that is
					// about 300 attempts.
					DateTime waitTime = DateTime.Now.AddSeconds(SafeFile.secTimeOut);
					while(!success)
					{
						if (DateTime.Now > waitTime)
							throw new Exception("SafeFile.WriteForAccess : Timeouted access to file " + fileName) ;
						if (File.Exists(fileName))
							try
							{
								fs = System.IO.File.Open(fileName, FileMode.Open, fileAccess);
								success = true;
							}
							catch
							{
								if (fs != null)
									fs.Close();
								//Make a delay for waiting other processes
								Thread.Sleep(msSleepInterval);
							}
						else
							throw new Exception("File not exist. " + fileName);
					}
				}
				finally
				{
					// The stream is opened only to test access and is closed at once, so the file
					// is not held.
					if (fs != null)
					{
						fs.Flush();
						fs.Close();
					}
				}
			} 
			catch (Exception e) 
			{
				throw new Exception("SafeFile.WaitForAccess : " + e.Message) ;
			}
		}

		private static void CreateNewFile(string FileName)
		{
			try 
			{
				// File.Create truncates an existing file to zero length.
				using (System.IO.FileStream fs = System.IO.File.Create(FileName))
				{
					fs.Flush();
					fs.Close();
				}
			} 
			catch (Exception e) 
			{
				throw new Exception("SafeFile.CreteNewFile : " + e.Message) ;
			}
		}
	}

	/// <summary>
	/// SafeFile that reloads itself when another process saves the same file
	/// </summary>
	public abstract class SafeFileEx : SafeFile, IDisposable
	{
		/// <summary>
		/// Only raise the reload flag, do not reload automatically
		/// </summary>
		public bool OnlyReloadFlag
		{
			get { return _OnlyReloadFlag; }
			set { _OnlyReloadFlag = value; }
		}
		private bool _OnlyReloadFlag;

		private bool activeLiseners = true;
		private bool ownSave;

		protected SafeFileEx(string fileName) : base(fileName)
		{
			// Each instance runs its own listener thread until Dispose.
			Thread listener = new Thread(new ThreadStart(thListenerReLoad));
			// A background thread does not keep the process alive when Dispose is not called.
			listener.IsBackground = true;
			listener.Start();
		}

		~SafeFileEx()
		{
			Dispose();
		}

		public virtual void Dispose()
		{
			// Raising the event wakes the listener so it sees the cleared flag and leaves its
			// loop.
			activeLiseners = false;
			IPC.RaiseEvent("ReLoad_" + FileName);
		}

		/// <summary>
		/// Waits for reload signals of other processes
		/// </summary>
		private void thListenerReLoad()
		{
			while (activeLiseners)
			{
				// After this instance's own Save, ownSave is set, so its own signal causes no
				// reload; a signal of another saver reloads even after a Load of this instance.
				if (IPC.WaitForEvent("ReLoad_" + FileName) && activeLiseners)
				{
					if (!ownSave && !OnlyReloadFlag)
						Load();
					ownSave = false;
					needReload = true;
				}
			}
		}

		public override void Save()
		{
			base.Save();
			ownSave = true;
			IPC.RaiseEvent("ReLoad_" + FileName);
		}
	}
}
