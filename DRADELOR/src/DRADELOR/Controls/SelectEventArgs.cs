/*
 * Carries the index and requested state of a selection change, plus a writable Cancel flag for
 * handlers to set.
 */
using System;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using solneVo;
using solneVo.Audio;

namespace DRADELOR.Controls
{
	public class SelectEventArgs : EventArgs
	{
		public readonly int Index;
		public readonly bool State;
		public bool Cancel;

		public SelectEventArgs(int index, bool state)
		{
			Index = index;
			State = state;
		}
	}
}
