using System;
using Xamarin.Forms;

namespace CalneZa.TouchTracking
{
	/// <summary>
	/// One touch action: what happened and where, in the coordinates of the tracked view.
	/// </summary>
	public class TouchActionEventArgs : EventArgs
	{
		public TouchActionEventArgs(TouchActionType type, Point location)
		{
			Type = type;
			Location = location;
		}

		public TouchActionType Type { get; }
		public Point Location { get; }
	}
}
