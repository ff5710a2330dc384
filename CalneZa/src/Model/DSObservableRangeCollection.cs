using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace CalneZa.Model
{
	/// <summary>
	/// An observable collection that takes many items at once and tells its observers with one
	/// reset instead of one notification per item.
	/// </summary>
	public class DSObservableRangeCollection<T> : ObservableCollection<T>
	{
		public DSObservableRangeCollection() { }

		public DSObservableRangeCollection(IEnumerable<T> items) : base(items) { }

		public void AddRange(IEnumerable<T> items)
		{
			CheckReentrancy();
			bool added = false;
			foreach (var item in items)
			{
				Items.Add(item);
				added = true;
			}
			if (added)
				RaiseReset();
		}

		/// <summary>
		/// Clears the collection and fills it with the given items, raising a single reset.
		/// </summary>
		public void ReplaceRange(IEnumerable<T> items)
		{
			CheckReentrancy();
			Items.Clear();
			if (items != null)
			{
				foreach (var item in items)
					Items.Add(item);
			}
			RaiseReset();
		}

		private void RaiseReset()
		{
			OnPropertyChanged(EventArgsCache.CountPropertyChanged);
			OnPropertyChanged(EventArgsCache.IndexerPropertyChanged);
			OnCollectionChanged(EventArgsCache.ResetCollectionChanged);
		}
	}
}
