/*
 * Stand-in for Microsoft's WebView2 browser runtime and the parts of its SDK (namespace
 * Microsoft.Web.WebView2.Core) that QuameRio calls; the tray project builds it in place of the
 * Microsoft.Web.WebView2 package when it is not built on Windows. It is not a browser: it fetches
 * each page over https, keeps the site's cookies in the user data folder like a browser profile,
 * and shows the page's text. A person posts the JSON web messages a page would send from a text
 * box; the messages QuameRio posts to the page are listed below the page.
 */
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Microsoft.Web.WebView2.Core;

public enum CoreWebView2PermissionKind { UnknownPermission, Microphone, Camera, Geolocation, Notifications, OtherSensors, ClipboardRead }

public enum CoreWebView2PermissionState { Default, Allow, Deny }

public sealed class CoreWebView2Environment
{
    CoreWebView2Environment(string userDataFolder) => UserDataFolder = userDataFolder;

    public string UserDataFolder { get; }

    public static Task<CoreWebView2Environment> CreateAsync(string? browserExecutableFolder = null, string? userDataFolder = null) =>
        Task.FromResult(new CoreWebView2Environment(userDataFolder ?? Path.Combine(AppContext.BaseDirectory, "WebView2")));
}

public sealed class CoreWebView2Settings
{
    public bool AreHostObjectsAllowed { get; set; } = true;
    public bool IsStatusBarEnabled { get; set; } = true;
    public bool AreDevToolsEnabled { get; set; } = true;
}

public sealed class CoreWebView2NavigationStartingEventArgs(string uri) : EventArgs
{
    public string Uri { get; } = uri;
    public bool Cancel { get; set; }
}

public sealed class CoreWebView2NewWindowRequestedEventArgs(string uri) : EventArgs
{
    public string Uri { get; } = uri;
    public bool Handled { get; set; }
}

public sealed class CoreWebView2PermissionRequestedEventArgs(CoreWebView2PermissionKind kind) : EventArgs
{
    public CoreWebView2PermissionKind PermissionKind { get; } = kind;
    public CoreWebView2PermissionState State { get; set; }
}

public sealed class CoreWebView2WebMessageReceivedEventArgs(string source, string json) : EventArgs
{
    public string Source { get; } = source;
    public string WebMessageAsJson { get; } = json;
}

public sealed record CoreWebView2Cookie(string Name, string Value, string Domain, string Path);

public sealed class CoreWebView2CookieManager
{
    readonly string file;

    internal CoreWebView2CookieManager(string userDataFolder)
    {
        Directory.CreateDirectory(userDataFolder);
        file = Path.Combine(userDataFolder, "Cookies.json");
        try
        {
            foreach (var cookie in JsonSerializer.Deserialize<Cookie[]>(File.ReadAllText(file)) ?? []) Container.Add(cookie);
        }
        catch (IOException) { }
    }

    internal CookieContainer Container { get; } = new();

    /// <summary>
    /// Keeps the cookies that outlive the session, as a browser profile does.
    /// </summary>
    internal void Save() => File.WriteAllText(file, JsonSerializer.Serialize(Container.GetAllCookies().Where(x => !x.Expired && x.Expires != DateTime.MinValue)));

    public Task<List<CoreWebView2Cookie>> GetCookiesAsync(string uri) =>
        Task.FromResult(Container.GetCookies(new Uri(uri)).Select(x => new CoreWebView2Cookie(x.Name, x.Value, x.Domain, x.Path)).ToList());
}

public sealed class CoreWebView2
{
    readonly HttpClient client;
    readonly Action<string> show;
    readonly Action<string> posted;

    internal CoreWebView2(CoreWebView2Environment environment, Action<string> show, Action<string> posted)
    {
        CookieManager = new(environment.UserDataFolder);
        client = new(new HttpClientHandler { CookieContainer = CookieManager.Container, AllowAutoRedirect = false });
        this.show = show;
        this.posted = posted;
    }

    public CoreWebView2Settings Settings { get; } = new();
    public CoreWebView2CookieManager CookieManager { get; }
    public string Source { get; private set; } = "about:blank";
    public bool IsSuspended { get; private set; }

    public event EventHandler<CoreWebView2NavigationStartingEventArgs>? NavigationStarting;
    public event EventHandler<CoreWebView2WebMessageReceivedEventArgs>? WebMessageReceived;
#pragma warning disable CS0067 // A page of text opens no windows and asks for no permissions.
    public event EventHandler<CoreWebView2NewWindowRequestedEventArgs>? NewWindowRequested;
    public event EventHandler<CoreWebView2PermissionRequestedEventArgs>? PermissionRequested;
#pragma warning restore CS0067

    public void Navigate(string uri) => _ = Load(uri);

    public void Reload() => _ = Load(Source);

    /// <summary>
    /// Raises NavigationStarting, then fetches the page, following redirects as new navigations.
    /// </summary>
    internal async Task Load(string uri)
    {
        var starting = new CoreWebView2NavigationStartingEventArgs(uri);
        NavigationStarting?.Invoke(this, starting);
        if (starting.Cancel) return;
        Source = uri;
        show("Loading " + uri + " …");
        try
        {
            using var response = await client.GetAsync(uri);
            CookieManager.Save();
            if (response.Headers.Location is { } location)
            {
                await Load(new Uri(new Uri(uri), location).AbsoluteUri);
                return;
            }
            var page = await response.Content.ReadAsStringAsync();
            show(WebUtility.HtmlDecode(Regex.Replace(page, "<[^>]*>", "")).Trim());
        }
        catch (HttpRequestException error)
        {
            show("Can't reach " + uri + ": " + error.Message);
        }
    }

    /// <summary>
    /// Sends a message as the loaded page would; the page's URL is its source.
    /// </summary>
    public void ReceiveWebMessage(string json) => WebMessageReceived?.Invoke(this, new(Source, json));

    public void PostWebMessageAsJson(string json) => posted(json);

    public Task<bool> TrySuspendAsync()
    {
        IsSuspended = true;
        return Task.FromResult(true);
    }

    public void Resume() => IsSuspended = false;
}
