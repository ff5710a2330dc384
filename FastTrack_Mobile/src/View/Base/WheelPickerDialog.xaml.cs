/*
 * Shows a modal picker with one scrolling wheel per string array and returns the chosen string of
 * each wheel. ShowAsync pushes the dialog and awaits a task that is completed only when the view
 * detaches, so the result arrives after the modal is popped. The Select and Cancel handlers both
 * dismiss; cancel clears SelectedItems first, so a cancelled picker yields null. Wheel changes
 * arrive through WheelItemSelectedCommand and keep SelectedItems in step with the wheel positions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CalneZa.View;
using Vapolia.WheelPickerCore;
using Vapolia.WheelPickerForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FastTrack_Mobile.View.Base
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WheelPickerDialog : DSNavigationView
	{
		public static async Task<string[]> ShowAsync(string title, string[][] wheelItems, int[] selectedIndexes = null)
		{
			var completionSource = new TaskCompletionSource<string[]>();
			var dialog = new WheelPickerDialog(title, wheelItems, selectedIndexes)
			{
				AttachedObject = completionSource,
				OnSelect = async (alert, attachment) => await alert?.Dismiss(),
				OnCancel = async (alert, attachment) => await alert?.Dismiss(),
				OnDismissed = (alert, attachment) => (attachment as TaskCompletionSource<string[]>)?.SetResult(alert.SelectedItems)
			};
			await DSAlertView.DefaultNavigationPage.PushModalView(dialog, true, true);
			// Set after the push, so a tap outside cannot close the dialog.
			DSAlertView.DefaultNavigationPage.DismissModalOnTapOutside = false;
			return await completionSource.Task;
		}

		public IReadOnlyCollection<ObservableCollection<string>> WheelOptions { get; set; }

		public string[] SelectedItems { get; set; }
		public ICommand WheelItemSelectedCommand { get; set; }

		public WheelPickerDialog(string title, string[][] wheelItems, int[] selectedIndexes = null)
		{
			InitializeComponent();

			if (title != null)
			{
				TitleLabel.Text = title;
			}
			else
			{
				TitleLabel.IsVisible = false;
			}

			// The tuple shape must match what the wheel control passes to this command.
			WheelItemSelectedCommand = new Command<(int wheelIndex, int newValue, IList<int> values)>(WheelItemSelected);

			List<ObservableCollection<string>> items = new List<ObservableCollection<string>>();

			foreach (var wheel in wheelItems)
			{
				items.Add(new ObservableCollection<string>(wheel));
				Wheel.WheelDefinitions.Add(new WheelDefinition
				{
					Width = GridLength.Star,
					HorizontalOptions = default(WheelItemAlign),
					Alignment = default(WheelItemAlign)
				});
			}

			WheelOptions = items.AsReadOnly();
			// One slot per wheel, filled below from the given or default indexes.
			SelectedItems = new string[wheelItems.Length];
			BindingContext = this;

			if (selectedIndexes != null)
			{
				Wheel.SelectedItemsIndex = new List<int>(selectedIndexes);
				// Get SelectedItems array from the given indexes
				SelectedItems = WheelOptions.Select(x => x.ElementAt(selectedIndexes[items.IndexOf(x)])).ToArray();
			}
			else
			{
				List<int> defaultItems = new List<int>();
				for (int i = 0; i < wheelItems.Length; i++)
				{
					defaultItems.Add(0);
					// Defaults to index 0, so every wheel needs at least one item.
					SelectedItems[i] = wheelItems[i][0];
				}

				Wheel.SelectedItemsIndex = defaultItems;
			}
		}

		private void WheelItemSelected((int wheelIndex, int newValue, IList<int> values) tuple)
		{
			var (wheelIndex, newValue, _) = tuple;
			// Maps the new index to its string in that wheel; the full values list is not used.
			SelectedItems[wheelIndex] = WheelOptions.ElementAt(wheelIndex).ElementAt(newValue);
		}

		public Action<WheelPickerDialog, object> OnSelect { get; set; }
		public Action<WheelPickerDialog, object> OnCancel { get; set; }
		public Action<WheelPickerDialog, object> OnDismissed { get; set; }

		public override void OnDetach()
		{
			base.OnDetach();
			OnDismissed?.Invoke(this, AttachedObject);
		}

		private void Handle_Cancel(object sender, EventArgs e)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				// Cleared before OnCancel so that OnDismissed hands null to the awaiting caller.
				SelectedItems = null;
				OnCancel?.Invoke(this, AttachedObject);
			});
		}
		private void Handle_Select(object sender, EventArgs e)
		{
			Device.BeginInvokeOnMainThread(() => OnSelect?.Invoke(this, AttachedObject));
		}

		public async Task Dismiss()
		{
			// With no navigation page, nothing is popped and OnDismissed does not run from here.
			if (NavigationPage != null)
			{
				await NavigationPage.PopModalView(false);
			}
		}
	}
}
