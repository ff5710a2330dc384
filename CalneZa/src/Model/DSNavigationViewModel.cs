using System.ComponentModel;
using System.Threading.Tasks;

namespace CalneZa.Model
{
	/// <summary>
	/// Base of the view models behind navigation views. The view passes its lifecycle calls on to
	/// its binding context when that is a DSNavigationViewModel.
	/// </summary>
	public class DSNavigationViewModel : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// A null name tells bindings that every property may have changed.
		/// </summary>
		public void OnPropertyChanged(string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public virtual void OnAppear() { }
		public virtual void OnDisappear() { }
		public virtual void OnAttach() { }
		public virtual void OnDetach() { }

		/// <summary>
		/// Asked before the view is popped; answering false keeps it on the stack.
		/// </summary>
		public virtual Task<bool> ShouldGoBack()
		{
			return Task.FromResult(true);
		}
	}
}
