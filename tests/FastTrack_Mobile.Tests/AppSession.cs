extern alias FastTrackApi;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalneZa.View;
using FastTrack_Mobile.Config;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.View;
using FastTrack_Mobile.ViewModel;
using FastTrack_Mobile.ViewModel.Base;
using FastTrackApi::FastTrackApi;
using Microsoft.AspNetCore.Builder;
using StandIns;
using Xamarin.Forms;

namespace FastTrack_Mobile.Tests
{
    /// <summary>
    /// The app started as the phone host starts it, against a fresh server stand-in, with all
    /// permissions granted and the questions of the app answered from a queue.
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        private readonly Queue<string> answers = new Queue<string>();

        public WebApplication Server { get; }
        public string Folder { get; }
        public App App { get; private set; }
        public DSNavigationPage Page { get; private set; }
        public StringWriter Output { get; } = new StringWriter();

        private AppSession(TimeSpan? tokenLifetime, string seedPath)
        {
            // Off the main thread: the server must not wait on the phone's main-thread queue.
            Server = System.Threading.Tasks.Task.Run(() => FastTrackServer.Start(seedPath: seedPath, tokenLifetime: tokenLifetime)).Result;
            Folder = Phone.Init();
            PermissionStore.FilePath = Path.Combine(Folder, "permissions.txt");
            foreach (var permission in new[] { "Camera", "Photos", "LocationWhenInUse", "Microphone", "Storage" })
                PermissionStore.Set(permission, PermissionStore.Granted);
            GlobalRecordService.BaseDirectoryPath = Folder;
            ApiConfig.BaseUrl = Server.BaseUrl();
            LocationService.Instance.CurrentLatitude = 52.52;
            LocationService.Instance.CurrentLongitude = 13.405;
            StandInConsole.In = new AnswerReader(answers);
            StandInConsole.Out = Output;
        }

        /// <summary>
        /// Starts the app; with a user name it logs in through the login screen. The server starts
        /// from its seed.json, or from the given seed file.
        /// </summary>
        public static AppSession Start(string user = "admin", string password = "admin", TimeSpan? tokenLifetime = null, string seedPath = null)
        {
            var session = new AppSession(tokenLifetime, seedPath);
            session.Restart();
            if (user != null)
                session.Login(user, password);
            return session;
        }

        /// <summary>
        /// A new App on the same data folder, as after the phone sent the app to sleep and
        /// started it again.
        /// </summary>
        public void Restart()
        {
            App?.SendSleep();
            App = new App();
            Page = (DSNavigationPage)App.MainPage;
            App.SendStart();
            Page.SendAppearing();
            Run(() => (Top is LoginView || Top is MainMenuView) && Idle);
        }

        public void Login(string user, string password)
        {
            var login = (LoginViewModel)Top.BindingContext;
            login.Name = user;
            login.Password = password;
            login.LoginCommand.Execute(null);
            Run(() => Top is MainMenuView && Idle);
        }

        public DSNavigationView Top => Page.Container.TopView;

        public T Model<T>() where T : class => Top.BindingContext as T;

        public bool Idle => FormsPlatform.PhonePlatform.PendingCount == 0 && FormsPlatform.PhonePlatform.HttpRequestsInFlight == 0 && !Acr.UserDialogs.UserDialogs.Instance.IsLoadingVisible;

        public void Run(Func<bool> condition) => Phone.Run(condition);

        /// <summary>
        /// Queues the lines that the next prompts and permission questions read.
        /// </summary>
        public void Answer(params string[] lines)
        {
            foreach (var line in lines)
                answers.Enqueue(line);
        }

        /// <summary>
        /// Taps a button of the open modal view or, without one, of the top view.
        /// </summary>
        public void Tap(string text)
        {
            Element root = Page.HasModalView ? Page.ModalView : Top;
            var button = Phone.Button(root, text) ?? throw new InvalidOperationException($"no button '{text}'");
            button.SendClicked();
            PumpALittle();
        }

        /// <summary>
        /// Runs the queued work until the app is idle.
        /// </summary>
        public void PumpALittle() => Run(() => Idle);

        public IEnumerable<string> Rows(ListViewModel model) => model.Items.Select(x => x.Title);

        public bool Printed(string text) => Output.ToString().Contains(text);

        public void Dispose()
        {
            // Work still under way belongs to this session and its server.
            Run(() => Idle && !GlobalRecordService.Instance.IsSending);
            System.Threading.Tasks.Task.Run(() => Server.StopAsync()).Wait();
        }

        private class AnswerReader : TextReader
        {
            private readonly Queue<string> lines;
            public AnswerReader(Queue<string> lines) => this.lines = lines;
            public override string ReadLine() => lines.Count > 0 ? lines.Dequeue() : null;
        }
    }
}
