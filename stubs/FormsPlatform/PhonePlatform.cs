// Stand-in for the Forms platform of a phone (Android/iOS renderers are not rebuilt): one
// main-thread queue, timers, named sizes, system resources and Application.Properties kept in a
// file. Used by the phone host (stubs/MobileHost) and by the tests.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;


namespace FormsPlatform
{
    /// <summary>
    /// Sets Forms up as a phone platform does. The thread calling Init is the main thread; queued
    /// main-thread work runs only when that thread calls RunPending.
    /// </summary>
    public static class PhonePlatform
    {
        private static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private static Thread mainThread;

        /// <summary>
        /// The file holding Application.Properties.
        /// </summary>
        public static string PropertiesPath { get; set; }

        /// <summary>
        /// Told of every Device.OpenUri call, for the host to print.
        /// </summary>
        public static Action<Uri> UriOpened { get; set; }

        public static int PendingCount => queue.Count;

        private static int httpInFlight;
        private static bool watchingHttp;

        /// <summary>
        /// The HTTP requests sent and not yet answered, counted from the runtime's HTTP events.
        /// </summary>
        public static int HttpRequestsInFlight => Volatile.Read(ref httpInFlight);

        public static void Init(string propertiesPath)
        {
            PropertiesPath = propertiesPath;
            mainThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
            Device.PlatformServices = new PlatformServices();
            Device.Info = new PhoneDeviceInfo();
            DependencyService.Register<PropertiesFile>();
            DependencyService.Register<SystemResources>();
            if (!watchingHttp)
            {
                watchingHttp = true;
                DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
            }
        }

        private sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(this);
            }

            public void OnNext(KeyValuePair<string, object> e)
            {
                if (e.Key == "System.Net.Http.Request")
                    Interlocked.Increment(ref httpInFlight);
                else if (e.Key == "System.Net.Http.Response")
                    Interlocked.Decrement(ref httpInFlight);
            }

            public void OnError(Exception error) { }
            public void OnCompleted() { }
        }

        public static void Post(Action action) => queue.Add(action);

        /// <summary>
        /// Runs the queued work on the calling (main) thread until the queue is empty; answers
        /// whether anything ran.
        /// </summary>
        public static bool RunPending()
        {
            bool ran = false;
            while (queue.TryTake(out var action))
            {
                action();
                ran = true;
            }
            return ran;
        }

        /// <summary>
        /// Runs queued work until the condition holds, waiting for work that other threads post.
        /// Answers false when the timeout passes first.
        /// </summary>
        public static bool RunUntil(Func<bool> condition, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (true)
            {
                RunPending();
                if (condition())
                    return true;
                var left = end - DateTime.UtcNow;
                if (left <= TimeSpan.Zero)
                    return false;
                if (queue.TryTake(out var action, TimeSpan.FromMilliseconds(Math.Min(20, left.TotalMilliseconds))))
                    action();
            }
        }

        internal static bool IsMainThread => Thread.CurrentThread == mainThread;

        private class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread)
                    d(state);
                else
                {
                    using var done = new ManualResetEventSlim();
                    queue.Add(() => { d(state); done.Set(); });
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    internal class PhoneDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// The screen sizes and the scaling factor are fixed here, while a phone reports the sizes
        /// and density of its own display.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    internal class PlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !PhonePlatform.IsMainThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// The theme is always Light here, whatever the system is set to, while on a phone Forms
        /// reports the dark or light theme the device is set to.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => PhonePlatform.Post(action);

        public Ticker CreateTicker() => new TimerTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            var hash = MD5.HashData(Encoding.UTF8.GetBytes(input));
            return Convert.ToHexString(hash).ToLowerInvariant();
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 28;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Body: return 16;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using var client = new System.Net.Http.HttpClient();
            var response = await client.GetAsync(uri, cancellationToken);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync(cancellationToken);
        }

        public IIsolatedStorageFile GetUserStoreForApplication() =>
            new IsolatedStore(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(PhonePlatform.PropertiesPath)), "isolated"));

        public void OpenUriAction(Uri uri) => PhonePlatform.UriOpened?.Invoke(uri);

        public void QuitApplication() { }

        /// <summary>
        /// Nothing is drawn, so every native view asks for a fixed size within its constraints.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // Every view gets at most 100 by 40 here, whatever it holds, while a phone's renderer
            // measures the native control, so a long text or a large image does not make a view
            // grow.
            return new SizeRequest(new Size(Math.Min(widthConstraint, 100), Math.Min(heightConstraint, 40)));
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => PhonePlatform.Post(() =>
            {
                if (callback())
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                else
                    timer.Dispose();
            }), null, interval, Timeout.InfiniteTimeSpan);
        }
    }

    /// <summary>
    /// The app's private storage (UriImageSource caches downloaded images there): a folder beside
    /// the properties file.
    /// </summary>
    internal class IsolatedStore : IIsolatedStorageFile
    {
        private readonly string root;

        public IsolatedStore(string root) => this.root = root;

        private string Full(string path) => Path.Combine(root, path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }

    internal class TimerTicker : Ticker
    {
        private Timer timer;

        protected override void EnableTimer()
        {
            timer = new Timer(_ => PhonePlatform.Post(() => SendSignals()), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    /// <summary>
    /// Application.Properties kept as JSON in PhonePlatform.PropertiesPath; values are strings,
    /// numbers, booleans or null.
    /// </summary>
    public class PropertiesFile : IDeserializer
    {
        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            var result = new Dictionary<string, object>();
            var path = PhonePlatform.PropertiesPath;
            if (path != null && File.Exists(path))
            {
                var stored = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path));
                foreach (var pair in stored)
                {
                    // Numbers always come back as double, and arrays or objects come back as null,
                    // so an int stored in Application.Properties reads back as a double here. The
                    // Forms deserializer keeps the type a value was stored with.
                    result[pair.Key] = pair.Value.ValueKind switch
                    {
                        JsonValueKind.String => pair.Value.GetString(),
                        JsonValueKind.Number => pair.Value.GetDouble(),
                        JsonValueKind.True => true,
                        JsonValueKind.False => false,
                        _ => null
                    };
                }
            }
            return Task.FromResult<IDictionary<string, object>>(result);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            var path = PhonePlatform.PropertiesPath;
            if (path != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                File.WriteAllText(path, JsonSerializer.Serialize(properties));
            }
            return Task.CompletedTask;
        }
    }

    public class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// The dictionary is empty here, while the Android platform supplies the styles behind
        /// Device.Styles, so a DynamicResource on such a style key finds nothing.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
