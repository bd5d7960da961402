/*
 * Gets the running program's own file path from coredll's GetModuleFileName. AppFileName passes a
 * null module handle, which asks for the current process's executable, and StartupPath cuts that
 * path down to its directory.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace solneVo
{
	public static class ApplicationEx
	{
		[DllImport("coredll", SetLastError = true)]
		static extern uint GetModuleFileName(
			[In]			IntPtr hModule, 
			[Out]			StringBuilder lpFilename,
			[In][MarshalAs(UnmanagedType.U4)]	int nSize
			);

		/// <summary>
		/// Return Startup application Path
		/// </summary>
		public static string StartupPath
		{
			get
			{
				string s = "";
				try
				{
					s = Path.GetDirectoryName(AppFileName);
				}
				catch(Exception e)
				{
					throw e;
				}
				return s;
			}
		}

		public static string StartupPathWithSeparator
		{
			get
			{
				return StartupPath + Path.DirectorySeparatorChar;
			}
		}

		public static string AppFileName
		{
			get
			{
				return GetModuleFileName(IntPtr.Zero);
			}
		}

		/// <summary>
		/// Gets the fully qualified path of the specified hModule
		/// </summary>
		public static string GetModuleFileName(IntPtr hModule)
		{
			// The builder's capacity is passed as nSize, so the native call writes at most 32767
			// characters into it.
			StringBuilder sb = new StringBuilder(32767);
			uint ret = GetModuleFileName(hModule, sb, sb.Capacity);
			// A return of 0 means failure; because SetLastError is set, the parameterless
			// Win32Exception picks up the native error code.
			if (ret == 0)
				throw new System.ComponentModel.Win32Exception();
			return sb.ToString();
		}
	}
}
