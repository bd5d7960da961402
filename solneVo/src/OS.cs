using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace solneVo.OS
{
	/// <summary>
	/// Window calls from coredll, the Windows CE core library.
	/// </summary>
	public static class API
	{
		[DllImport("coredll.dll", SetLastError = true)]
		public static extern bool SetForegroundWindow(IntPtr hWnd);
	}

	public static class Platform
	{
		private const uint SPI_GETPLATFORMTYPE = 257;

		[DllImport("coredll.dll", SetLastError = true)]
		private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, StringBuilder pvParam, uint fWinIni);

		/// <summary>
		/// Windows Mobile Standard (a smartphone without a touch screen) names its platform "SmartPhone".
		/// </summary>
		public static bool IsWindowsMobileStandard
		{
			get
			{
				StringBuilder platform = new StringBuilder(200);
				SystemParametersInfo(SPI_GETPLATFORMTYPE, (uint)platform.Capacity, platform, 0);
				return platform.ToString() == "SmartPhone";
			}
		}
	}

	public static class DirectoryEx
	{
		/// <summary>
		/// Files of the folder that match any of the '|'-separated patterns; "" (or null, as
		/// wTextBoxFile passes when no Filter is set) matches every file.
		/// </summary>
		public static string[] GetFiles(string path, string filter, SearchOption searchOption)
		{
			if (string.IsNullOrEmpty(filter))
				return Directory.GetFiles(path, "*", searchOption);
			List<string> files = new List<string>();
			foreach (string pattern in filter.Split('|'))
				foreach (string file in Directory.GetFiles(path, pattern, searchOption))
					if (!files.Contains(file))
						files.Add(file);
			return files.ToArray();
		}
	}
}

namespace solneVo
{
	/// <summary>
	/// Kernel object calls from coredll that IPC uses beside IPC_Native.
	/// </summary>
	class ShellApi
	{
		[DllImport("coredll.dll", SetLastError = true)]
		internal static extern IntPtr CreateEvent(IntPtr lpEventAttributes, int bManualReset, int bInitialState, string lpName);

		[DllImport("coredll.dll", SetLastError = true)]
		internal static extern bool CloseHandle(IntPtr hObject);
	}
}
