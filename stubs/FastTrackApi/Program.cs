// Stands in for the FastTrack server: host set-up, command line, JSON and error handling.
using System.Net;
using System.Text.Json;
using FastTrack_Mobile.Model.ApiResult;

namespace FastTrackApi;

public static class Program
{
    public static int Main(string[] args)
    {
        string urls = "http://127.0.0.1:5080", seed = null;
        TimeSpan? lifetime = null;
        for (int i = 0; i < args.Length; i++)
        {
            var parts = args[i].Split('=', 2);
            var (key, value) = parts.Length == 2 ? (parts[0], parts[1]) : (args[i], i + 1 < args.Length ? args[++i] : null);
            if (value == null) return Fail($"{key} needs a value");
            switch (key)
            {
                case "--urls": urls = value; break;
                case "--seed": seed = value; break;
                case "--token-lifetime":
                    if (!double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var s) || s <= 0)
                        return Fail("--token-lifetime takes a positive number of seconds");
                    lifetime = TimeSpan.FromSeconds(s); break;
                default: return Fail($"unknown argument {key} (known: --urls, --seed, --token-lifetime)");
            }
        }
        WebApplication app;
        try { app = FastTrackServer.Start(urls, seed, lifetime); }
        catch (Exception e) when (e is ArgumentException || e is IOException || e is JsonException) { return Fail(e.Message); }
        Console.WriteLine("FastTrack server stand-in listening on " + string.Join(", ", app.Urls));
        app.WaitForShutdown();
        return 0;
    }

    private static int Fail(string message)
    {
        Console.Error.WriteLine("FastTrackApi: " + message);
        return 2;
    }
}

/// <summary>An error answer: status code and message, written as FTApiError.</summary>
internal class ApiError(int status, string message) : Exception(message)
{
    public int Status { get; } = status;
}

public static class FastTrackServer
{
    /// <summary>
    /// Starts a server with its own in-memory state, seeded from seedPath (default: seed.json beside
    /// the assembly). Port 0 picks a free port; BaseUrl tells the bound address.
    /// </summary>
    public static WebApplication Start(string url = "http://127.0.0.1:0", string seedPath = null, TimeSpan? tokenLifetime = null)
    {
        foreach (var u in url.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            if (!IsLoopback(u)) throw new ArgumentException($"refusing to listen on {u}: only 127.0.0.1, localhost or [::1] are allowed");
        var state = new State(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json"), tokenLifetime ?? TimeSpan.FromHours(1));

        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = [], ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls(url);
        builder.WebHost.ConfigureKestrel(k => k.Limits.MaxRequestBodySize = 200L * 1024 * 1024);
        builder.Services.Configure<Microsoft.AspNetCore.Http.Features.FormOptions>(f => f.MultipartBodyLengthLimit = 200L * 1024 * 1024);
        builder.Services.AddSingleton(state);
        var app = builder.Build();

        app.Use(async (c, next) =>
        {
            // One request at a time: the state needs no further locking.
            await state.Gate.WaitAsync();
            try { await next(); }
            catch (Exception e) when (!c.Response.HasStarted)
            {
                var (status, message) = e switch
                {
                    ApiError a => (a.Status, a.Message),
                    BadHttpRequestException b => (b.StatusCode, b.Message),
                    _ => (500, e.Message)
                };
                if (status == 500) Console.Error.WriteLine(e);
                c.Response.Clear();
                c.Response.StatusCode = status;
                await c.Response.WriteAsJsonAsync(new FTApiError { StatusCode = status, Message = message }, Json);
            }
            finally { state.Gate.Release(); }
        });
        Endpoints.MapSession(app);
        Endpoints.MapCatalog(app);
        Endpoints.MapObjects(app);
        app.StartAsync().GetAwaiter().GetResult();
        return app;
    }

    /// <summary>The first address the started server listens on, e.g. http://127.0.0.1:41234.</summary>
    public static string BaseUrl(this WebApplication app) => app.Urls.First();

    /// <summary>PascalCase out (as Newtonsoft writes), any case in, enums as numbers.</summary>
    internal static readonly JsonSerializerOptions Json = new()
    {
        PropertyNamingPolicy = null, PropertyNameCaseInsensitive = true,
        Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };

    private static bool IsLoopback(string url)
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || (uri.Scheme != "http" && uri.Scheme != "https")) return false;
        if (uri.Host == "localhost") return true;
        return IPAddress.TryParse(uri.Host, out var ip) && IPAddress.IsLoopback(ip);
    }
}
