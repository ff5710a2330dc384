using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using CalneZa.Model;

namespace FastTrack_Mobile.ViewModel.Base
{
    /// <summary>
    /// A list screen in sections: subclasses add the sections in OnReload and react to taps and
    /// row options. The sections are rebuilt every time the view appears.
    /// </summary>
    public class GroupListViewModel : DSNavigationViewModel
    {
        public DSObservableRangeCollection<GroupItemViewModel<TextItemViewModel>> Items { get; } = new DSObservableRangeCollection<GroupItemViewModel<TextItemViewModel>>();

        public ICommand ItemSelectedCommand { get; }
        public ICommand ItemOptionsCommand { get; }

        public GroupListViewModel()
        {
            ItemSelectedCommand = new DSAsyncCommand<TextItemViewModel>(OnItemSelectedAsync);
            ItemOptionsCommand = new DSAsyncCommand<TextItemViewModel>(OnItemOptionsAsync);
        }

        public override void OnAppear()
        {
            base.OnAppear();
            ReloadData();
        }

        /// <summary>
        /// Rebuilds the sections without waiting for them.
        /// </summary>
        public void ReloadData()
        {
            ReloadDataAsync().FireAndForgetAsync();
        }

        public async Task ReloadDataAsync()
        {
            var items = new List<GroupItemViewModel<TextItemViewModel>>();
            await OnReload(null, items);
            Items.ReplaceRange(items);
        }

        public virtual Task OnReload(string filter, List<GroupItemViewModel<TextItemViewModel>> items)
        {
            return Task.CompletedTask;
        }

        public virtual Task OnItemSelectedAsync(TextItemViewModel item)
        {
            return Task.CompletedTask;
        }

        public virtual Task OnItemOptionsAsync(TextItemViewModel item)
        {
            return Task.CompletedTask;
        }
    }
}
