/*
 * Touch phases a pointer reports, from entry through release, exit or cancellation.
 */
namespace CalneZa.TouchTracking
{
	public enum TouchActionType { Entered, Pressed, Moved, Released, Exited, Cancelled }
}
