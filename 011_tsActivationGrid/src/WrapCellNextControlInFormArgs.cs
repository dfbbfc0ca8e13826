/*
 * Event data raised when focus wraps out of the activation grid, carrying the wrap direction and
 * the grid's own wrap arguments.
 */
using System;
using Syncfusion.Windows.Forms.Grid;

namespace tsActivationGrid
{

	public class WrapCellNextControlInFormArgs : EventArgs
	{
		private bool _IsMovingForward;
		private EventArgs _parentEventArgs;

		public bool IsMovingForward
		{
			get { return _IsMovingForward; }
			set { _IsMovingForward = value; }
		}


		/// <summary>
		/// Holds the grid's original wrap arguments, so handlers can read or change them.
		/// </summary>
		public EventArgs ParentEventArgs
		{
			get { return _parentEventArgs; }
			set { _parentEventArgs = value; }
		}
	}
}
