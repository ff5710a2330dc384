/*
 * Provides shared, pre-built change-notification arguments and command contracts that add an
 * awaitable execution method to ICommand. Caching the arguments lets each raise reuse one instance
 * instead of allocating a new one.
 */
using System.Windows.Input;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CalneZa.Model
{
	internal static class EventArgsCache
	{
		internal static readonly System.ComponentModel.PropertyChangedEventArgs CountPropertyChanged = new System.ComponentModel.PropertyChangedEventArgs("Count");
		/// <summary>
		/// "Item[]" is the property name that bindings read as meaning indexer values changed.
		/// </summary>
		internal static readonly System.ComponentModel.PropertyChangedEventArgs IndexerPropertyChanged = new System.ComponentModel.PropertyChangedEventArgs("Item[]");
		/// <summary>
		/// Reset arguments carry no item list or index, so one shared instance can be reused.
		/// </summary>
		internal static readonly System.Collections.Specialized.NotifyCollectionChangedEventArgs ResetCollectionChanged = new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset);

	}

	public interface IDSAsyncCommand : ICommand
	{
		Task ExecuteAsync();
		bool CanExecute();
	}

	public interface IDSAsyncCommand<T> : ICommand
	{
		Task ExecuteAsync(T parameter);
		bool CanExecute(T parameter);
	}
}
