/*
 * Appends text lines to a log file through SafeFile's cross-process access. ToLog formats a line
 * into lastLogText and calls Save, which waits for the file and then calls Write to append and
 * clear it; Load calls Read to copy the whole file into LogText.
 */
using System;
using System.IO;


namespace solneVo
{ 
	public class wLogger : SafeFile
	{
		string lastLogText
		{
			set { _lastLogText = value;}
			get { return _lastLogText;}
		}
		string _lastLogText;

		//Limmit of lewel to auto logging. 
		public LogLevel MaxLevel
		{
			set { _maxLevel = value;}
			get { return _maxLevel;}
		}
		LogLevel _maxLevel;

		public bool LogDateTime
		{
			set { _logDateTime = value;}
			get { return _logDateTime;}
		}
		bool _logDateTime;

		/// <summary>
		/// Allows to read/write all log file
		/// </summary>
		public string LogText
		{
			set { _logText = value;}
			get { return _logText;}
		}
		string _logText;

		/// <summary>
		/// The log file is the full executable path with "_LOG.txt" appended; only this constructor
		/// sets MaxLevel to Error and turns timestamps on.
		/// </summary>
		public wLogger() : base(ApplicationEx.AppFileName + "_LOG.txt")
		{
			
			MaxLevel = LogLevel.Error;
			LogDateTime = true;
		}

		public wLogger(string fileName) : base (fileName)
		{
		}

		protected override void Read()
		{
			using(FileStream fs = new FileStream(FileName,FileMode.Open,FileAccess.Read))
			{
				using (TextReader  tr = new StreamReader(fs))
				{
					LogText = tr.ReadToEnd();
				}
			}
		}

		protected override void Write()
		{
			if (lastLogText != "")
			{
				using (TextWriter tw = File.AppendText(FileName))
				{
					tw.WriteLine(lastLogText);
					// Cleared so that a later Save with no new line appends nothing.
					lastLogText = "";
					tw.Flush();
					tw.Close();
				}
			}
		}

		/// <summary>
		/// Writes to log file with limited level and Caller method
		/// </summary>
		public void ToLog(string MethodName, string logText, LogLevel Level)
		{
			// Levels at or above MaxLevel are written; lower ones return without touching the
			// file.
			if (Level >= MaxLevel)
			{
				string s = logText + "(" + MethodName + ")";
				
				if (LogDateTime)
				{
					// The stamp is 24-hour time followed by month and day, with no year.
					lastLogText = DateTime.Now.ToString("HH:mm:ss MM-dd") + " => " + s;
				}
				else 
					lastLogText = s;
				Save();
			}
		}
	}
}
