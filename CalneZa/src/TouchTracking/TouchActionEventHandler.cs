/*
 * Signature for handlers that receive a touch event's sender and arguments.
 */
namespace CalneZa.TouchTracking
{
	public delegate void TouchActionEventHandler(object sender, TouchActionEventArgs args);
}
