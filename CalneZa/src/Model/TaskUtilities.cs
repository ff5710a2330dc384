using System;
using System.Threading.Tasks;

namespace CalneZa.Model
{
	public static class TaskUtilities
	{
		/// <summary>
		/// Runs the task without awaiting it at the call site. An exception is written to the
		/// console instead of being lost, since nobody observes the task.
		/// </summary>
		public static async void FireAndForgetAsync(this Task task)
		{
			try
			{
				await task;
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
			}
		}
	}
}
