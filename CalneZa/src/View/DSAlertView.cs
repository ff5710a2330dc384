/*
 * Builds modal panels on a DSNavigationPage: an action alert whose awaited answer comes from a
 * TaskCompletionSource, a loading holder, and a progress panel that the caller drives and
 * dismisses. The alert's button handlers store their text in result and pop the view, and OnDetach
 * then completes the task, so the caller gets the answer only once the view has left the page. The
 * progress panel hands out an IProgress<double> whose reports are moved to the main thread before
 * the bar changes. It shows its cancel button only once a cancel title is set.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CalneZa.View
{
	/// <summary>
	/// A modal view offering a list of buttons. The awaited result is the text of the tapped
	/// button, or null when the view was dismissed by a tap outside.
	/// </summary>
	public class DSAlertView : DSNavigationView
	{
		/// <summary>
		/// Read by ShowActionAlertAsync; while it is null, that method answers null at once and
		/// shows nothing.
		/// </summary>
		public static DSNavigationPage DefaultNavigationPage { get; set; }

		/// <summary>
		/// Completed only from OnDetach; TrySetResult returns false instead of throwing if a second
		/// detach comes.
		/// </summary>
		private readonly TaskCompletionSource<string> completion = new TaskCompletionSource<string>();
		/// <summary>
		/// Set by a button tap just before the pop; whatever it holds at detach becomes the answer.
		/// </summary>
		private string result;

		public static Task<string> ShowActionAlertAsync(string title, string cancel, string destructive, params string[] buttons)
		{
			return ShowActionAlertOnPageAsync(DefaultNavigationPage, title, cancel, destructive, buttons);
		}

		/// <summary>
		/// Awaits the push first and then the completion, so the returned task ends only after the
		/// view is detached.
		/// </summary>
		internal static async Task<string> ShowActionAlertOnPageAsync(DSNavigationPage page, string title, string cancel, string destructive, string[] buttons)
		{
			if (page == null)
				return null;
			var alert = new DSAlertView(title, cancel, destructive, buttons);
			await page.PushModalView(alert, true);
			return await alert.completion.Task;
		}

		private DSAlertView(string title, string cancel, string destructive, string[] buttons)
		{
			WidthRequest = 300;
			var stack = new StackLayout { Padding = new Thickness(0, 20), Spacing = 10 };
			if (!string.IsNullOrEmpty(title))
			{
				stack.Children.Add(new Label { Text = title, FontSize = 17, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.Black });
			}
			// A null buttons array counts as empty, so only the title, destructive and cancel rows
			// appear.
			foreach (var text in buttons ?? new string[0])
			{
				stack.Children.Add(CreateButton(text, Color.Blue));
			}
			// The row order is fixed: ordinary buttons, then destructive in red, then cancel in
			// grey at the bottom. A null text skips that row, while an empty string still adds a
			// button.
			if (destructive != null)
			{
				stack.Children.Add(CreateButton(destructive, Color.Red));
			}
			if (cancel != null)
			{
				stack.Children.Add(CreateButton(cancel, Color.Gray));
			}
			Content = new Frame { CornerRadius = 10, Padding = 0, HasShadow = false, BackgroundColor = Color.White, Content = stack };
		}

		private Button CreateButton(string text, Color color)
		{
			var button = new Button { Text = text, TextColor = color, BackgroundColor = Color.Transparent };
			button.Clicked += async (sender, e) =>
			{
				// Ignores taps once this alert is no longer the page's top modal view, so result
				// is not overwritten and no other modal view is popped.
				if (NavigationPage?.ModalView != this)
					return;
				// Stored before popping because the answer is handed over from OnDetach, not here.
				result = text;
				await NavigationPage.PopModalView();
			};
			return button;
		}

		public override void OnDetach()
		{
			base.OnDetach();
			// Runs after the base cleanup; the awaiting caller resumes with result, which is null
			// if no button set it.
			completion.TrySetResult(result);
		}
	}

	/// <summary>
	/// The page on which loading overlays are shown.
	/// </summary>
	public class DSLoadingView : DSNavigationView
	{
		public static DSNavigationPage DefaultNavigationPage { get; set; }
	}

	/// <summary>
	/// A modal view showing the progress of a long operation, optionally with a cancel button.
	/// </summary>
	public class DSProgressView : DSNavigationView
	{
		/// <summary>
		/// Used by ShowProgress when no page is passed.
		/// </summary>
		public static DSNavigationPage DefaultNavigationPage { get; set; }

		private readonly ProgressBar progressBar;
		private readonly Button cancelButton;

		public static async Task<DSProgressView> ShowProgress(string title, string message, DSNavigationPage navigationPage = null)
		{
			// With neither a passed page nor a default, the view is still built and returned, but
			// it is never shown.
			var page = navigationPage ?? DefaultNavigationPage;
			var view = new DSProgressView(title, message);
			if (page != null)
			{
				await page.PushModalView(view, true);
				// Turned off so that a tap outside cannot close the progress view; the caller ends
				// it through Dismiss.
				page.DismissModalOnTapOutside = false;
			}
			return view;
		}

		private DSProgressView(string title, string message)
		{
			Title = title;
			WidthRequest = 300;
			progressBar = new ProgressBar { ProgressColor = Color.Blue };
			cancelButton = new Button { TextColor = Color.Blue, BackgroundColor = Color.Transparent, IsVisible = false };
			cancelButton.Clicked += (sender, e) => CancelAction?.Invoke();
			// Progress<T> posts reports through the context captured at construction, and each
			// report is then queued onto the main thread before the bar is set, so a background
			// worker can report safely.
			ProgressHandler = new Progress<double>(value => Device.BeginInvokeOnMainThread(() => progressBar.Progress = value));
			Content = new Frame
			{
				CornerRadius = 10,
				HasShadow = false,
				BackgroundColor = Color.White,
				Content = new StackLayout
				{
					Spacing = 10,
					Children =
					{
						new Label { Text = title, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center },
						new Label { Text = message, HorizontalTextAlignment = TextAlignment.Center },
						progressBar,
						cancelButton
					}
				}
			};
		}

		public System.IProgress<double> ProgressHandler { get; }

		public string CancelButtonTitle
		{
			get { return cancelButton.Text; }
			set
			{
				cancelButton.Text = value;
				// A null or empty title hides the button, so no cancel option appears until a
				// caller sets one.
				cancelButton.IsVisible = !string.IsNullOrEmpty(value);
			}
		}

		/// <summary>
		/// Invoked on every tap of the cancel button. The view never dismisses itself, so the
		/// action must call Dismiss if the view should close.
		/// </summary>
		public System.Action CancelAction { get; set; }

		public async Task Dismiss(bool animated = true)
		{
			// Pops only while this view is the top modal view, so a second call, or a call after
			// another modal was pushed over it, leaves the page alone.
			if (NavigationPage != null && NavigationPage.ModalView == this)
				await NavigationPage.PopModalView(animated);
		}
	}
}
