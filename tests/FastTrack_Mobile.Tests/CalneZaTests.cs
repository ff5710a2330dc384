using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using CalneZa.Model;
using CalneZa.View;
using Xamarin.Forms;
using Xunit;

namespace FastTrack_Mobile.Tests
{
    public class CalneZaTests
    {
        /// <summary>
        /// Logs each lifecycle hook by name in call order. AllowBack lets a test decide whether
        /// ShouldGoBack agrees to leave the view; it is true by default, so pops go through unless
        /// a test refuses.
        /// </summary>
        private class RecordingViewModel : DSNavigationViewModel
        {
            public List<string> Calls { get; } = new List<string>();
            public bool AllowBack { get; set; } = true;
            public override void OnAppear() => Calls.Add("appear");
            public override void OnDisappear() => Calls.Add("disappear");
            public override void OnAttach() => Calls.Add("attach");
            public override void OnDetach() => Calls.Add("detach");
            public override Task<bool> ShouldGoBack() => Task.FromResult(AllowBack);
        }

        /// <summary>
        /// Pairs a titled view with a fresh recording model set as its BindingContext, so the
        /// model's Calls show what the navigation page did to that view.
        /// </summary>
        private static (DSNavigationView view, RecordingViewModel model) NewView(string title)
        {
            var model = new RecordingViewModel();
            return (new DSNavigationView { Title = title, BindingContext = model }, model);
        }

        [Fact]
        public void PushAndPopRunTheLifecycleAndShouldGoBackCanRefuse()
        {
            Phone.Init();
            var page = new DSNavigationPage();
            var (first, firstModel) = NewView("Eins");
            var (second, secondModel) = NewView("Zwei");

            page.Container.Push(first);
            page.Container.Push(second);
            // After the second push the covered first view has disappeared but has not detached,
            // so it is still on the stack to come back to.
            Assert.Equal(new[] { "attach", "appear", "disappear" }, firstModel.Calls);
            Assert.Equal(new[] { "attach", "appear" }, secondModel.Calls);
            Assert.Same(page, second.NavigationPage);
            Assert.True(page.CanGoBack);

            // Refused pop: ShouldGoBack answers false, so the second view stays on top and its log
            // gains nothing.
            secondModel.AllowBack = false;
            page.Container.Pop().Wait();
            Assert.Same(second, page.Container.TopView);

            // Allowed pop: the popped view disappears and then detaches, and the uncovered first
            // view appears again. With one view left, the container can no longer go back.
            secondModel.AllowBack = true;
            page.Container.Pop().Wait();
            Assert.Same(first, page.Container.TopView);
            Assert.Equal(new[] { "attach", "appear", "disappear", "detach" }, secondModel.Calls);
            Assert.Equal("appear", firstModel.Calls.Last());
            Assert.False(page.Container.CanGoBack);
        }

        [Fact]
        public void ModalViewIsPushedAboveTheStackAndPopped()
        {
            Phone.Init();
            var page = new DSNavigationPage();
            var (view, _) = NewView("Liste");
            var (modal, modalModel) = NewView("Dialog");
            page.Container.Push(view);

            // The modal is pushed above the stacked view. While it shows with tap-outside
            // dismissal turned off, the page reports that it cannot go back.
            page.PushModalView(modal).Wait();
            Assert.True(page.HasModalView);
            Assert.Same(modal, page.ModalView);
            page.DismissModalOnTapOutside = false;
            Assert.False(page.CanGoBack);

            // Popping the modal runs its whole lifecycle through to detach and leaves the stacked
            // view on top, untouched.
            page.PopModalView().Wait();
            Assert.False(page.HasModalView);
            Assert.Equal(new[] { "attach", "appear", "disappear", "detach" }, modalModel.Calls);
            Assert.Same(view, page.Container.TopView);
        }

        [Fact]
        public void ActionAlertAnswersTheTappedTextOrNullOnTapOutside()
        {
            Phone.Init();
            var page = new DSNavigationPage();
            // The alert is shown on this page as its modal view, which is why the tap below is
            // sent to page.ModalView.
            DSAlertView.DefaultNavigationPage = page;

            // The task completes with the text of the tapped button, here Zwei, and the alert is
            // removed once answered.
            var tapped = DSAlertView.ShowActionAlertAsync("Titel", "Abbrechen", "Löschen", "Eins", "Zwei");
            Phone.Tap(page.ModalView, "Zwei");
            Phone.Run(() => tapped.IsCompleted);
            Assert.Equal("Zwei", tapped.Result);
            Assert.False(page.HasModalView);

            // The first BoxView in the page that carries a tap recognizer stands for the area
            // outside the alert. Tapping it completes the task with null.
            var dismissed = DSAlertView.ShowActionAlertAsync(null, "Abbrechen", null, null);
            var outside = Phone.Descendants(page).OfType<BoxView>()
                .First(x => x.GestureRecognizers.OfType<TapGestureRecognizer>().Any());
            outside.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(outside);
            Phone.Run(() => dismissed.IsCompleted);
            Assert.Null(dismissed.Result);
        }

        [Fact]
        public void AsyncCommandRunsOnceAtATimeAndHonoursCanExecute()
        {
            Phone.Init();
            var gate = new TaskCompletionSource<bool>();
            int runs = 0;
            bool enabled = true;
            // gate keeps the first run pending so the command stays busy; the canExecute lambda
            // reads enabled anew on every check.
            var command = new DSAsyncCommand(async () => { runs++; await gate.Task; }, () => enabled);

            Assert.True(command.CanExecute());
            ((System.Windows.Input.ICommand)command).Execute(null);
            // While the first run is pending, CanExecute is false and the second Execute does
            // nothing. So runs is still 1 once gate completes and Phone.Run sees the command free
            // again.
            Assert.False(command.CanExecute());
            ((System.Windows.Input.ICommand)command).Execute(null);
            gate.SetResult(true);
            Phone.Run(() => command.CanExecute());
            Assert.Equal(1, runs);

            // With enabled false the command refuses even though it is idle. The typed command
            // then adds the length of its argument, so runs goes from 1 to 1 + 3 = 4.
            enabled = false;
            Assert.False(((System.Windows.Input.ICommand)command).CanExecute(null));
            var typed = new DSAsyncCommand<string>(text => { runs += text.Length; return Task.CompletedTask; });
            typed.ExecuteAsync("abc").Wait();
            Assert.Equal(4, runs);
        }

        [Fact]
        public void ReplaceRangeRaisesASingleReset()
        {
            // Replacing two items with three raises exactly one Reset event rather than a Remove
            // or Add per item, and the contents become the new items only.
            var collection = new DSObservableRangeCollection<int> { 1, 2 };
            var events = new List<NotifyCollectionChangedAction>();
            collection.CollectionChanged += (sender, e) => events.Add(e.Action);

            collection.ReplaceRange(new[] { 3, 4, 5 });

            Assert.Equal(new[] { NotifyCollectionChangedAction.Reset }, events);
            Assert.Equal(new[] { 3, 4, 5 }, collection);
        }
    }
}
