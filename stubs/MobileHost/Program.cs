// Stands in for the phone: does the platform's part and no more. It sets Forms up through the platform
// stand-in (one main-thread queue), sets the data folder, server address and position from the
// environment, registers the device stand-ins, starts the app as a phone does, and then prints each
// screen as text and takes typed commands (one per line, see README).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using Acr.UserDialogs;
using CalneZa.View;
using DSFormsApplicationSupport.Media;
using FastTrack_Mobile;
using FastTrack_Mobile.Config;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.View.Base;
using FormsPlatform;
using Mapsui.UI;
using StandIns;
using Xamarin.Forms;

namespace MobileHost
{
    public static class Program
    {
        private static App app;
        private static Screen screen;

        public static int Main()
        {
            var data = Environment.GetEnvironmentVariable("FASTTRACK_DATA");
            data = Path.GetFullPath(string.IsNullOrEmpty(data) ? Path.Combine(Path.GetTempPath(), "fasttrack-phone") : data);
            Directory.CreateDirectory(data);
            ApiConfig.BaseUrl = Environment.GetEnvironmentVariable("FASTTRACK_API_URL") ?? "http://127.0.0.1:5080";
            var position = Environment.GetEnvironmentVariable("FASTTRACK_POSITION");
            if (!string.IsNullOrEmpty(position) && !SetPosition(position.Split(',')))
                Console.WriteLine("(FASTTRACK_POSITION ungültig, erwartet lat,lon)");

            PhonePlatform.Init(Path.Combine(data, "properties.json"));
            GlobalRecordService.BaseDirectoryPath = data;
            PermissionStore.FilePath = Path.Combine(data, "permissions.txt");
            var input = new EchoReader(Console.In, Console.Out, Console.IsInputRedirected);
            StandInConsole.In = input;
            StandInConsole.Out = Console.Out;
            DependencyService.Register<IDSMediaService, ConsoleMediaService>();
            PhonePlatform.UriOpened = uri => Console.WriteLine($"OPEN {uri}");

            app = new App();
            app.SendStart();
            app.MainPage.SendAppearing();
            Show(Settle(TimeSpan.FromSeconds(30)));

            string line;
            while ((line = input.ReadLine()) != null)
            {
                var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0)
                    continue;
                var rest = parts.Length > 1 ? parts[1] : "";
                var args = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (parts[0] == "quit")
                    break;
                var answer = Run(parts[0], rest, args);
                if (answer != null)
                    Console.WriteLine(answer);
                else
                    Show(parts[0] == "wait"
                        ? Settle(TimeSpan.FromSeconds(60), () => !GlobalRecordService.Instance.IsSending)
                        : Settle(TimeSpan.FromSeconds(30)));
            }
            app.SendSleep();
            Settle(TimeSpan.FromSeconds(5));
            return 0;
        }

        /// <summary>Carries out one command; answers a message instead of a new screen when nothing happened.</summary>
        private static string Run(string command, string rest, string[] args)
        {
            switch (command)
            {
                case "tap" when args.Length == 1:
                    return Element(args[0]) is Item tapped ? (tapped.Tap == null ? "(nicht tippbar)" : Do(tapped.Tap)) : "?";
                case "type" when args.Length >= 1:
                    if (!(Element(args[0]) is Item typed))
                        return "?";
                    var text = rest.Substring(rest.IndexOf(args[0], StringComparison.Ordinal) + args[0].Length).TrimStart(' ');
                    // Unlike a phone keyboard, which changes the text one key at a time, the whole
                    // text is set at once and Completed is raised right after, as if return were
                    // pressed.
                    if (typed.Element is Entry entry && entry.IsEnabled && !entry.IsReadOnly)
                        return Do(() => { entry.Text = text; entry.SendCompleted(); });
                    if (typed.Element is Editor editor && editor.IsEnabled && !editor.IsReadOnly)
                        return Do(() => editor.Text = text);
                    return "(nicht tippbar)";
                case "back" when args.Length == 0:
                    return app.GoBack() ? null : "(zurück nicht möglich)";
                case "nfc" when args.Length == 1:
                    return Plugin.NFC.CrossNFC.Current.PresentTag(args[0]) ? null : "(kein NFC-Leser aktiv)";
                case "nfc-off" when args.Length == 0:
                case "nfc-on" when args.Length == 0:
                    return Do(() => Plugin.NFC.CrossNFC.Current.IsEnabled = command == "nfc-on");
                case "scan" when rest.Length > 0:
                    return ZXing.Net.Mobile.Forms.ZXingScannerView.PresentCode(rest) ? null : "(kein Scanner aktiv)";
                case "gps" when args.Length == 2:
                    return SetPosition(args) ? null : "?";
                case "map" when args.Length == 3:
                    if (!(Element(args[0]) is Item item) || !TryNumber(args[1], out var lat) || !TryNumber(args[2], out var lon))
                        return "?";
                    if (!(item.Element is MapsUIView map))
                        return "(nicht tippbar)";
                    // A real Mapsui tap also fills in the screen position and any feature and
                    // layer that were hit. This click sets only WorldPosition, converted with
                    // FromLonLat, which takes longitude first.
                    return Do(() => map.OnMapClicked(new MapInfoEventArgs
                    {
                        MapInfo = new MapInfo { WorldPosition = Mapsui.Projection.SphericalMercator.FromLonLat(lon, lat) }
                    }));
                case "sleep" when args.Length == 0:
                    return Do(app.SendSleep);
                case "resume" when args.Length == 0:
                    return Do(app.SendResume);
                case "wait" when args.Length == 0:
                    return null;
                default:
                    return "?";
            }
        }

        private static string Do(Action action)
        {
            action();
            return null;
        }

        private static Item Element(string number) =>
            int.TryParse(number, NumberStyles.None, CultureInfo.InvariantCulture, out var n) && screen != null && n >= 1 && n <= screen.Items.Count
                ? screen.Items[n - 1]
                : null;

        private static bool TryNumber(string text, out double value) =>
            double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value);

        private static bool SetPosition(string[] latLon)
        {
            if (latLon.Length != 2 || !TryNumber(latLon[0], out var lat) || !TryNumber(latLon[1], out var lon))
                return false;
            LocationService.Instance.CurrentLatitude = lat;
            LocationService.Instance.CurrentLongitude = lon;
            return true;
        }

        private static void Show(bool ready)
        {
            screen = Screen.Of((DSNavigationPage)app.MainPage);
            Console.Write(screen.ToString());
            if (!ready)
                Console.WriteLine("(nicht bereit)");
        }

        /// <summary>
        /// Runs main-thread work until the app has been idle for 100 ms in a row: nothing queued, no
        /// HTTP request in flight, loading indicator hidden (and the extra condition). Answers false
        /// when the timeout passes first. Exceptions of the app's work end the process, as on a phone.
        /// </summary>
        private static bool Settle(TimeSpan timeout, Func<bool> extra = null)
        {
            var end = DateTime.UtcNow + timeout;
            DateTime? idleSince = null;
            while (true)
            {
                PhonePlatform.RunPending();
                var now = DateTime.UtcNow;
                if (PhonePlatform.PendingCount == 0 && PhonePlatform.HttpRequestsInFlight == 0 && !UserDialogs.Instance.IsLoadingVisible && (extra?.Invoke() ?? true))
                {
                    idleSince ??= now;
                    if (now - idleSince >= TimeSpan.FromMilliseconds(100))
                        return true;
                }
                else
                    idleSince = null;
                if (now >= end)
                    return false;
                // Waits a little for work that other threads post.
                PhonePlatform.RunUntil(() => PhonePlatform.PendingCount > 0, TimeSpan.FromMilliseconds(10));
            }
        }
    }

    /// <summary>The phone's keyboard: hands out input lines and, when input is piped, prints each as "> line".</summary>
    internal sealed class EchoReader(TextReader inner, TextWriter echo, bool echoing) : TextReader
    {
        public override string ReadLine()
        {
            lock (inner)
            {
                var line = inner.ReadLine();
                if (line != null && echoing)
                    echo.WriteLine("> " + line);
                return line;
            }
        }
    }
}
