/*
 * Provides the root navigation page. While it is visible, it shows a header banner with the number
 * of records still waiting to be sent, and updates it whenever the record service reports a change
 * in send status.
 */
using CalneZa.View;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FastTrack_Mobile.Service;

namespace FastTrack_Mobile
{
    [DesignTimeVisible(true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : DSNavigationPage
    {
        public MainPage()
        {
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Subscribing on appear and unsubscribing on disappear keeps the singleton service
            // from updating a page that is not shown. The header is refreshed at once because the
            // count may have changed while the page was hidden.
            GlobalRecordService.Instance.TaskSendStatusChanged += TaskSendStatusChanged;
            UpdateHeader();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            GlobalRecordService.Instance.TaskSendStatusChanged -= TaskSendStatusChanged;
        }

        void TaskSendStatusChanged(object sender, GlobalRecordService.TaskSendStatusChangedEventArgs e) 
        {
            UpdateHeader();
        }

        void UpdateHeader() 
        {
            if(GlobalRecordService.Instance.PendingRecords > 0) 
            {
                var message = "Aufgaben warten auf Übertragung: " + GlobalRecordService.Instance.PendingRecords.ToString();
                // An existing label is reused, so repeated updates only change its text.
                if(HeaderView is Label label) 
                {
                    label.Text = message;
                }
                else
                {
                    HeaderView = new Label
                    {
                        Text = message,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        HeightRequest = 30,
                        BackgroundColor = Color.Blue,
                        TextColor = Color.White,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center
                    };
                }
            }
            else
            {
                // Clearing the header removes the banner when no records are pending.
                HeaderView = null;
            }
        }
    }
}
