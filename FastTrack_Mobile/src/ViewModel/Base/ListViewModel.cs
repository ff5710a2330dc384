using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using CalneZa.Model;

namespace FastTrack_Mobile.ViewModel.Base
{
    /// <summary>
    /// A list screen: subclasses build the rows in OnReload and react to taps, row options and the
    /// main action. The rows are rebuilt every time the view appears.
    /// </summary>
    public class ListViewModel : DSNavigationViewModel
    {
        public DSObservableRangeCollection<TextItemViewModel> Items { get; } = new DSObservableRangeCollection<TextItemViewModel>();

        public ICommand ItemSelectedCommand { get; }
        public ICommand ItemOptionsCommand { get; }
        public ICommand MainActionCommand { get; }

        private string mainActionTitle;
        /// <summary>
        /// The title of the button above the list; null hides it.
        /// </summary>
        public string MainActionTitle
        {
            get { return mainActionTitle; }
            set
            {
                mainActionTitle = value;
                OnPropertyChanged(nameof(MainActionTitle));
            }
        }

        public ListViewModel()
        {
            ItemSelectedCommand = new DSAsyncCommand<TextItemViewModel>(OnItemSelectedAsync);
            ItemOptionsCommand = new DSAsyncCommand<TextItemViewModel>(OnItemOptionsAsync);
            MainActionCommand = new DSAsyncCommand(OnMainActionAsync);
        }

        public override void OnAppear()
        {
            base.OnAppear();
            ReloadData();
        }

        /// <summary>
        /// Rebuilds the rows without waiting for them.
        /// </summary>
        public void ReloadData()
        {
            ReloadDataAsync().FireAndForgetAsync();
        }

        public async Task ReloadDataAsync()
        {
            var items = await OnReload(null);
            Items.ReplaceRange(items ?? new List<TextItemViewModel>());
        }

        public virtual Task<List<TextItemViewModel>> OnReload(string filter)
        {
            return Task.FromResult(new List<TextItemViewModel>());
        }

        public virtual Task OnItemSelectedAsync(TextItemViewModel item)
        {
            return Task.CompletedTask;
        }

        public virtual Task OnItemOptionsAsync(TextItemViewModel item)
        {
            return Task.CompletedTask;
        }

        public virtual Task OnMainActionAsync()
        {
            return Task.CompletedTask;
        }
    }
}
