/*
 * Drives a real MainWindow on the shared WinForms thread from Device and checks how page messages,
 * the notification feed and the tray icon work together. Each test gets a fresh instance: the
 * constructor wipes the install with Reset, shows the window and waits for the browser to reach
 * the sign-in page, and Dispose closes the window and resets again. Private fields such as
 * browser, state, tray and the browser's posted and page list boxes are read through Field, and
 * every control access goes through Ui. Messages enter as JSON through ReceiveWebMessage, feed
 * items are created with the server's notifications API, and PollNotifications is invoked directly
 * instead of waiting for it.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using QuameRio;
using static Device;

/// <summary>
/// The board window against the board server stand-in: what the page posts, what the feed
/// brings, and what the tray shows.
/// </summary>
public sealed class BoardTests : IDisposable
{
    /// <summary>
    /// Every navigation, cookie lookup and API call is built from this https origin, and the waits
    /// and asserts compare page.Source against it with a path appended.
    /// </summary>
    const string Board = "https://app.schoolboard.example";
    readonly MainWindow window;
    readonly WebView2 browser;
    readonly CoreWebView2 page;
    readonly DeviceState state;
    readonly NotifyIcon tray;

    public BoardTests()
    {
        // Reset kills any running copy and recreates an empty Home, so DeviceState.Load inside the
        // window starts from its defaults.
        Reset();
        window = Ui(() => new MainWindow(false));
        Ui(window.Show);
        browser = Field<WebView2>(window, "browser");
        // CoreWebView2 stays null until WebView2 has initialised, hence the null-conditional;
        // Until gives it about 30 seconds to report the sign-in URL.
        Until(() => Ui(() => browser.CoreWebView2?.Source) == Board + "/signin");
        page = browser.CoreWebView2!;
        state = Field<DeviceState>(window, "state");
        tray = Field<NotifyIcon>(window, "tray");
    }

    public void Dispose()
    {
        // Quitting is set only around this Close and cleared afterwards. Without it, Close only
        // minimizes, as the first test shows.
        Program.Quitting = true;
        Ui(window.Close);
        Program.Quitting = false;
        Reset();
    }

    /// <summary>
    /// Serializes an anonymous object and hands it to the page on the UI thread as if the page had
    /// sent it.
    /// </summary>
    void Post(object message) => Ui(() => page.ReceiveWebMessage(JsonSerializer.Serialize(message)));

    /// <summary>
    /// The tests treat item 0 of the private posted list as the most recent message sent to the
    /// page.
    /// </summary>
    string LastPosted => Ui(() => Field<ListBox>(browser, "posted").Items[0]!.ToString()!);

    /// <summary>
    /// The path of the last notification the window showed. The tests compare it with a board path
    /// and query.
    /// </summary>
    string Balloon => Field<string>(window, "notificationPath");

    void Go(string path)
    {
        Ui(() => page.Navigate(Board + path));
        // The pause gives the page text time to switch to its loading state. Without it, Until
        // could see the old page's text and return before the new page loads.
        Thread.Sleep(200);
        Until(() => !Ui(() => Field<TextBox>(browser, "page").Text).StartsWith("Loading"));
    }

    void SignIn(params string[] rooms)
    {
        Go("/signin?staff=t1");
        // Sends a teacher context for school s1 and staff t1, then waits until state.Cursor is
        // set, which is where the tests treat sign-in as done.
        Post(new { type = "quamerio.context", role = "teacher", schoolId = "s1", staffId = "t1", classroomIds = rooms });
        Until(() => state.Cursor is not null);
    }

    static void Add(string? classroom, string title) =>
        Server.PostAsJsonAsync(Board + "/api/notifications", new { schoolId = "s1", classroomId = classroom, title, body = title + "." }).Result.EnsureSuccessStatusCode();

    /// <summary>
    /// Blocks on the Task returned by PollNotifications, so the feed's effect is visible to the
    /// next assert.
    /// </summary>
    void Poll() => Call(window, "PollNotifications").Wait();

    /// <summary>
    /// Matches on a prefix, so "Review" finds "Review notifications (1)". First throws if no item
    /// matches.
    /// </summary>
    ToolStripItem Menu(string text) => tray.ContextMenuStrip!.Items.Cast<ToolStripItem>().First(x => x.Text!.StartsWith(text));

    [Fact]
    public void TheBoardOpensOnTheTrustedOriginAndClosingOnlyMinimizes()
    {
        Go("/signin?staff=t1");
        // A plain http address on the board host still leaves the page on the https root.
        Ui(() => page.Navigate("http://app.schoolboard.example/"));
        Assert.Equal(Board + "/", Ui(() => page.Source));
        Assert.Contains("Dismissal board: Ada Park", Ui(() => Field<TextBox>(browser, "page").Text));

        // Closing without Program.Quitting keeps the window alive and minimized, suspends the page
        // and records that the close was explained.
        Ui(window.Close);
        Assert.False(window.IsDisposed);
        Assert.Equal(FormWindowState.Minimized, Ui(() => window.WindowState));
        Assert.True(page.IsSuspended);
        Assert.True(Field<bool>(window, "closeExplained"));

        // A window built with true starts minimized.
        var background = Ui(() => new MainWindow(true));
        Assert.Equal(FormWindowState.Minimized, Ui(() => background.WindowState));
        Ui(background.Dispose);
    }

    [Fact]
    public void BoardMessagesSetTheContextAndSettingsOnlyWhenTheyPassTheChecks()
    {
        Post(new { type = "quamerio.get-settings" });
        // In a fresh Home, alerts start enabled.
        Assert.Equal("Posted to the page: {\"type\":\"quamerio.settings\",\"enabled\":true}", LastPosted);
        Post(new { type = "quamerio.notifications", enabled = false });
        // Turning alerts off from the page must clear all three: the live state, the tray menu
        // check and the saved state.
        Assert.False(state.Enabled || Ui(() => ((ToolStripMenuItem)Menu("Windows notifications")).Checked) || DeviceState.Load().Enabled);
        Assert.EndsWith("\"enabled\":false}", LastPosted);
        Post(new { type = "quamerio.notifications", enabled = true });

        // A role other than teacher is ignored, so no watch is set.
        Post(new { type = "quamerio.context", role = "janitor", schoolId = "s1", staffId = "t1", classroomIds = new[] { "r1" } });
        Assert.Null(state.Watch);
        // The rooms r2, r1, r1 and an empty string become r1 and r2: duplicates and blanks are
        // dropped, and the list is sorted.
        SignIn("r2", "r1", "r1", "");
        Assert.Equal(new[] { "r1", "r2" }, state.Watch!.ClassroomIds);
        Assert.Equal(Board, DeviceState.Load().Origin);
        // A context with an empty schoolId is ignored, and the earlier watch on s1 stays.
        Post(new { type = "quamerio.context", role = "teacher", schoolId = "", staffId = "t1", classroomIds = new[] { "r9" } });
        Assert.Equal("s1", state.Watch!.SchoolId);

        // While the context is paused, a new item in a watched room does not reach the inbox.
        Post(new { type = "quamerio.pause-context" });
        Add("r1", "Bus 4 is late");
        Poll();
        Assert.Equal(0, state.Inbox.Count);
        Post(new { type = "quamerio.test-notification" });
        Assert.Equal("/?view=classroom&school=s1", Balloon);
        Post(new { type = "quamerio.clear-context" });
        Assert.Null(state.Watch);
        SignIn("r1");
        // Navigating the page to logout clears the watch.
        Go("/logout");
        Assert.Null(state.Watch);
    }

    [Fact]
    public void NewFeedItemsAlertOnceAndAnEndedSessionAsksToSignInAgain()
    {
        SignIn("r1");
        Assert.Contains("alerts connected", Ui(() => tray.Text));
        Add("r1", "Bus 4 is late");
        Add("r3", "Not watched");
        Poll();
        // A second poll does not add the same item again, and the item for r3 is skipped because
        // r3 is not watched.
        Poll();
        Assert.Equal(["Bus 4 is late"], state.Inbox.Items.Select(x => x.Title));
        Assert.Equal("/?view=classroom&school=s1", Balloon);
        Add(null, "Early dismissal");
        Poll();
        // A school-wide item switches the review path to broadcasts, and its balloon keeps the
        // school.
        Assert.Equal(("/?view=broadcasts", "/?view=broadcasts&school=s1"), (state.Inbox.ReviewPath, Balloon));

        // Single requires the browser to hold exactly one cookie for the board. Replaying it on
        // logout ends that session on the server side.
        var session = page.CookieManager.GetCookiesAsync(Board).Result.Single();
        using var logout = new HttpRequestMessage(HttpMethod.Get, Board + "/logout") { Headers = { { "Cookie", session.Name + "=" + session.Value } } };
        Server.Send(logout);
        Poll();
        Assert.Null(state.Watch);
        // After the ended session, the next poll drops the watch, empties the inbox and falls back
        // to the classroom view without a school.
        Assert.Equal((0, "/?view=classroom"), (state.Inbox.Count, Balloon));
        Assert.EndsWith("sign in for alerts", Ui(() => tray.Text));
    }

    [Fact]
    public void TheUnreadCountShowsOnTheTrayUntilTheBoardShowsIt()
    {
        SignIn("r1");
        Add("r1", "Bus 4 is late");
        Poll();
        Assert.Equal("QuameRio — 1 unread · alerts connected", Ui(() => tray.Text));
        Assert.Equal("Review notifications (1)", Ui(() => Menu("Review").Text));
        // While there are unread items, the tray uses its own icon instead of the window's.
        Assert.NotSame(window.Icon, Ui(() => tray.Icon));
        Ui(() => Field<TaskbarBadge>(window, "taskbarBadge").Set(window.Handle, 1));

        var viewed = new { type = "quamerio.notifications-viewed", schoolId = "s1", staffId = "t1", snapshotAt = DateTimeOffset.UtcNow.ToString("o") };
        Ui(() => window.WindowState = FormWindowState.Minimized);
        // A viewed message while the window is minimized leaves the unread count as it was.
        Post(viewed);
        Assert.Equal(1, state.Inbox.Count);
        Ui(() => window.WindowState = FormWindowState.Normal);
        // The same message sent with the window restored clears the count, the tray text, the menu
        // entry and the tray icon.
        Post(viewed);
        Assert.Equal("QuameRio — alerts connected", Ui(() => tray.Text));
        Assert.False(Ui(() => Menu("No unread").Enabled));
        Assert.Same(window.Icon, Ui(() => tray.Icon));
    }

    [Fact]
    public void TheTrayMenuSwitchesAlertsAndStartupAndChecksForUpdates()
    {
        Ui(() => Menu("Windows notifications").PerformClick());
        // In a fresh Home alerts start on, so one click turns them off, and the change is saved.
        Assert.False(DeviceState.Load().Enabled);
        var startup = Program.StartsAtLogin;
        Ui(() => Menu("Start QuameRio").PerformClick());
        Assert.NotEqual(startup, Program.StartsAtLogin);

        // BeginInvoke is used because the click opens a modal dialog: Ui would block until the
        // dialog closes, so Confirm answers it from the test thread.
        window.BeginInvoke(() => Menu("Check for updates").PerformClick());
        Confirm("QuameRio updates");
        // With no update downloaded, the restart entry stays disabled.
        Assert.False(Ui(() => Menu("Restart to install update").Enabled));

        Ui(() => window.WindowState = FormWindowState.Minimized);
        Ui(() => Menu("Open QuameRio").PerformClick());
        Assert.Equal(FormWindowState.Normal, Ui(() => window.WindowState));
    }
}
