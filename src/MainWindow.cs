/*
 * Hosts the dismissal board in an embedded browser and keeps a tray icon running so the board can
 * poll for transportation changes while the window is hidden. The page reports the signed-in
 * school, staff member, role and classrooms as web messages, and these are stored in the shared
 * DeviceState as the watch context. PollNotifications reads the browser's cookies to query the
 * notification feed for that context, adds new items to the inbox and shows balloon alerts.
 * RefreshTrayBadge then mirrors the unread count on the tray icon, tray menu and taskbar button.
 * Update checks download installers in the background, and Exit starts the installer before the
 * process closes.
 */
using System.Diagnostics;
using System.Drawing;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace QuameRio;

sealed class MainWindow : Form
{
    /// <summary>
    /// Matches feed JSON property names without regard to case when deserializing Feed.
    /// </summary>
    static readonly System.Text.Json.JsonSerializerOptions Json = new() { PropertyNameCaseInsensitive = true };
    readonly WebView2 browser = new() { Dock = DockStyle.Fill };
    readonly TaskbarBadge taskbarBadge = new();
    /// <summary>
    /// Stays false until the taskbar announces that its button exists, because taskbar badge calls
    /// made before then are skipped.
    /// </summary>
    bool taskbarReady;
    readonly NotifyIcon tray;
    readonly System.Windows.Forms.Timer poll;
    readonly System.Windows.Forms.Timer updateTimer;
    readonly ToolStripMenuItem notifications, startup, restart, reviewNotifications;
    /// <summary>
    /// Loaded once and shared by every handler; each change is persisted with state.Save().
    /// </summary>
    readonly DeviceState state = DeviceState.Load();
    readonly bool background;
    /// <summary>
    /// polling and checkingUpdate keep timer ticks and user actions from starting overlapping work.
    /// restoreRequested records that the user has shown the window, which ends the background-only
    /// behaviours.
    /// </summary>
    bool polling, checkingUpdate, closeExplained, sessionWarningShown, startupUpdateChecked, restoreRequested;
    string? pendingUpdate;
    bool contextPaused;
    Icon? badgeIcon;
    /// <summary>
    /// Starts at -1 so the first RefreshTrayBadge always builds the tray icon, even when the count
    /// is zero.
    /// </summary>
    int badgeCount = -1;
    /// <summary>
    /// notificationPath belongs to the most recent balloon only, because each Notify call
    /// overwrites it.
    /// </summary>
    string trayStatus = "starting", notificationPath = "/?view=classroom";

    internal MainWindow(bool background)
    {
        this.background = background;
        Text = "QuameRio";
        Width = 1280;
        Height = 850;
        MinimumSize = new(800, 550);
        if (background) WindowState = FormWindowState.Minimized;
        Icon = Icon.ExtractAssociatedIcon(Environment.ProcessPath!) ?? SystemIcons.Application;
        var menu = new ContextMenuStrip();
        menu.Items.Add("Open QuameRio", null, (_, _) => OpenBoard());
        reviewNotifications = new ToolStripMenuItem("No unread notifications") { Enabled = false };
        reviewNotifications.Click += (_, _) => OpenBoard(NotificationPath(state.Inbox.ReviewPath, state.Watch?.SchoolId));
        menu.Items.Add(reviewNotifications);
        notifications = new("Windows notifications") { Checked = state.Enabled, CheckOnClick = true };
        notifications.Click += (_, _) => { state.Enabled = notifications.Checked; state.Save(); SendSettings(); };
        menu.Items.Add(notifications);
        menu.Items.Add("Send Windows test notification", null, (_, _) => Notify("QuameRio test notification", "Windows received your QuameRio test. Alerts use QuameRio directly, without Chrome.", "/?view=classroom"));
        startup = new("Start QuameRio at Windows sign-in") { Checked = Program.StartsAtLogin, CheckOnClick = true };
        startup.Click += (_, _) => { try { Program.SetStartup(startup.Checked); } catch { startup.Checked = !startup.Checked; MessageBox.Show("Your district controls startup settings. Ask IT to configure QuameRio.", "QuameRio"); } };
        menu.Items.Add(startup);
        menu.Items.Add("Check for updates", null, async (_, _) => await CheckUpdates(true));
        restart = new("Restart to install update") { Enabled = false };
        restart.Click += (_, _) => Exit(true);
        menu.Items.Add(restart);
        menu.Items.Add("Windows notification settings", null, (_, _) => Process.Start(new ProcessStartInfo("ms-settings:notifications") { UseShellExecute = true }));
        menu.Items.Add("Quit QuameRio", null, (_, _) => Exit(false));
        tray = new() { Icon = Icon, Text = "QuameRio — starting", Visible = true, ContextMenuStrip = menu };
        RefreshTrayBadge();
        tray.DoubleClick += (_, _) => OpenBoard(state.Inbox.Count > 0 ? NotificationPath(state.Inbox.ReviewPath, state.Watch?.SchoolId) : null);
        tray.BalloonTipClicked += (_, _) => OpenBoard(notificationPath);

        var toolbar = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };
        toolbar.Items.Add("QuameRio", null, (_, _) => OpenBoard("/"));
        toolbar.Items.Add("Refresh", null, (_, _) => browser.Reload());
        Controls.Add(browser);
        Controls.Add(toolbar);
        poll = new() { Interval = 20_000 };
        poll.Tick += async (_, _) => await PollNotifications();
        updateTimer = new() { Interval = 3_600_000 };
        updateTimer.Tick += async (_, _) => await CheckUpdates(false);
        Shown += async (_, _) => await InitializeBrowser();
        // Closing the window only minimizes it, so polling and badges keep running. A real close
        // happens only after Exit sets Program.Quitting, or when Windows shuts down or Task
        // Manager ends the process.
        FormClosing += (_, e) =>
        {
            if (!Program.Quitting && e.CloseReason is not CloseReason.WindowsShutDown and not CloseReason.TaskManagerClosing)
            {
                e.Cancel = true;
                WindowState = FormWindowState.Minimized;
                // Suspends the page while it is hidden; the Resize handler and OpenBoard resume
                // it.
                if (browser.CoreWebView2 is not null) _ = browser.CoreWebView2.TrySuspendAsync();
                if (!closeExplained) { closeExplained = true; Notify("QuameRio is still running", "QuameRio is minimized for taskbar badges and Windows alerts. Use its taskbar icon to reopen it, or choose Quit QuameRio from the tray to stop it.", "/?view=classroom"); }
            }
        };
        Resize += (_, _) =>
        {
            // A hidden browser control plus a suspended page reduces work while minimized. Any
            // non-minimized size marks restoreRequested, which stops the background re-minimize in
            // InitializeBrowser and the silent update exit in CheckUpdates.
            bool minimized = WindowState == FormWindowState.Minimized;
            browser.Visible = !minimized;
            if (!minimized) restoreRequested = true;
            if (browser.CoreWebView2 is not null)
            {
                if (minimized) _ = browser.CoreWebView2.TrySuspendAsync();
                else browser.CoreWebView2.Resume();
            }
        };
        // Matches the initial visibility to the minimized state chosen for a background launch,
        // because Resize may not fire before the form is shown.
        browser.Visible = WindowState != FormWindowState.Minimized;
        // The tray icon and any generated badge icon are disposed here, so the stale icon does not
        // remain in the notification area.
        FormClosed += (_, _) => { poll.Stop(); updateTimer.Stop(); taskbarBadge.Dispose(); tray.Dispose(); badgeIcon?.Dispose(); };
    }

    /// <summary>
    /// A background launch appears without taking focus, until the user asks for the window.
    /// </summary>
    protected override bool ShowWithoutActivation => background && !restoreRequested;

    protected override void WndProc(ref Message message)
    {
        base.WndProc(ref message);
        // A zero message id never matches. Each announcement means the taskbar button was rebuilt,
        // so the badge is reset and the current count is reapplied.
        if (TaskbarBadge.ButtonCreatedMessage != 0 && message.Msg == TaskbarBadge.ButtonCreatedMessage)
        {
            taskbarReady = true;
            taskbarBadge.Reset();
            taskbarBadge.Set(Handle, state.Inbox.Count);
        }
    }

    /// <summary>
    /// The browser profile lives under Program.Home, so cookies persist between runs. Any failure
    /// in this setup, and not only a missing runtime, ends in the same runtime message.
    /// </summary>
    async Task InitializeBrowser()
    {
        try
        {
            var environment = await CoreWebView2Environment.CreateAsync(null, Path.Combine(Program.Home, "Browser"));
            await browser.EnsureCoreWebView2Async(environment);
            browser.CoreWebView2.Settings.AreHostObjectsAllowed = false;
            browser.CoreWebView2.Settings.IsStatusBarEnabled = false;
            browser.CoreWebView2.Settings.AreDevToolsEnabled = false;
            browser.CoreWebView2.WebMessageReceived += WebMessage;
            browser.CoreWebView2.NavigationStarting += (_, e) =>
            {
                // Navigation to anything that fails Trusted is cancelled, and https links go to
                // the default browser instead.
                if (!Trusted(e.Uri)) { e.Cancel = true; OpenExternal(e.Uri); return; }
                // Leaving through a logout path forgets the watch context, so alerts stop for the
                // signed-out user.
                if (new Uri(e.Uri).AbsolutePath.Contains("/logout")) ClearContext();
            };
            browser.CoreWebView2.NewWindowRequested += (_, e) => { e.Handled = true; OpenExternal(e.Uri); };
            // Web notification permission is denied, so alerts come only from the tray balloons.
            browser.CoreWebView2.PermissionRequested += (_, e) => { if (e.PermissionKind == CoreWebView2PermissionKind.Notifications) e.State = CoreWebView2PermissionState.Deny; };
            // A stored origin is reused only if it still passes Trusted; otherwise the fixed
            // default host is used.
            browser.Source = new(Trusted(state.Origin) ? state.Origin : "https://app.schoolboard.example");
            poll.Start();
            updateTimer.Start();
            // Showing the form can restore it, so a background launch is minimized again unless
            // the user has already opened it.
            if (background && !restoreRequested) WindowState = FormWindowState.Minimized;
            await PollNotifications();
            // Runs without awaiting, so the first poll is not held up by the download.
            _ = CheckUpdates(false);
        }
        catch
        {
            MessageBox.Show("QuameRio needs Microsoft's WebView2 Evergreen Runtime. Ask district IT to install or repair it, then reopen QuameRio.", "QuameRio setup", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }

    /// <summary>
    /// Accepts only https on the default port, with no user info and an exact match on one of two
    /// hosts. A subdomain, an http URL or an explicit port such as 8443 is rejected.
    /// </summary>
    internal static bool Trusted(string uri) => Uri.TryCreate(uri, UriKind.Absolute, out var parsed) && parsed.Scheme == "https" && parsed.IsDefaultPort && parsed.UserInfo == "" && ((parsed.Host == "app.schoolboard.example") || (parsed.Host == "district.schoolboard.example"));

    static void OpenExternal(string uri)
    {
        // Anything that is not an absolute https URI is dropped without opening.
        if (Uri.TryCreate(uri, UriKind.Absolute, out var parsed) && parsed.Scheme == "https") Process.Start(new ProcessStartInfo(uri) { UseShellExecute = true });
    }

    void ClearContext()
    {
        // Clears the cursor and its owner together with the watch, so the next context starts a
        // fresh baseline rather than resuming another user's feed.
        state.Watch = null; state.Cursor = null; state.CursorOwner = null; state.Inbox.Clear(); state.Save(); RefreshTrayBadge();
    }

    void RefreshTrayBadge(string? connection = null)
    {
        if (connection is not null) trayStatus = connection;
        var count = state.Inbox.Count;
        // The icon is rebuilt only when the count changes. The old icon is disposed after the new
        // one is assigned, so the tray never holds a disposed icon.
        if (badgeCount != count)
        {
            var previous = badgeIcon;
            badgeIcon = count > 0 ? TrayBadge.Create(Icon!, count) : null;
            tray.Icon = badgeIcon ?? Icon!;
            badgeCount = count;
            previous?.Dispose();
        }
        reviewNotifications.Enabled = count > 0;
        reviewNotifications.Text = count > 0 ? $"Review notifications ({count})" : "No unread notifications";
        var status = count > 0 ? $"QuameRio — {count} unread · {trayStatus}" : $"QuameRio — {trayStatus}";
        // Clips the tooltip to 63 characters. For example, "QuameRio — 3 unread · alerts connected"
        // fits unchanged.
        tray.Text = status.Length <= 63 ? status : status[..63];
        // WebView2 restores as a fresh native instance while Windows preserves the
        // taskbar button. Wait for the taskbar list owner's rebuild announcement.
        if (taskbarReady && IsHandleCreated) taskbarBadge.Set(Handle, count);
    }

    void SendSettings()
    {
        // Settings are posted only while the loaded page passes Trusted, so no other page receives
        // them.
        if (browser.CoreWebView2 is null) return;
        if (Trusted(browser.Source?.AbsoluteUri ?? ""))
            browser.CoreWebView2.PostWebMessageAsJson(System.Text.Json.JsonSerializer.Serialize(new { type = "quamerio.settings", enabled = state.Enabled }));
    }

    void WebMessage(object? sender, CoreWebView2WebMessageReceivedEventArgs e)
    {
        // Messages from pages that fail Trusted are ignored. Malformed JSON, missing properties or
        // wrong value types throw, and the empty catch drops the message.
        if (!Trusted(e.Source)) return;
        try
        {
            // Oversized messages are rejected before parsing.
            if (e.WebMessageAsJson.Length > 20_000) return;
            using var document = System.Text.Json.JsonDocument.Parse(e.WebMessageAsJson);
            var body = document.RootElement;
            var type = body.GetProperty("type").GetString();
            if (type == "quamerio.get-settings") SendSettings();
            else if (type == "quamerio.pause-context") contextPaused = true;
            else if (type == "quamerio.clear-context") ClearContext();
            else if (type == "quamerio.broadcasts-acknowledged")
            {
                // Acknowledgements count only for the current school and staff while the context
                // is not paused. At most 200 ids are taken from one message.
                if (!contextPaused && state.Watch is not null && body.GetProperty("schoolId").GetString() == state.Watch.SchoolId &&
                    body.GetProperty("staffId").GetString() == state.Watch.StaffId)
                {
                    state.Inbox.AcknowledgeBroadcasts(body.GetProperty("ids").EnumerateArray().Select(x => x.GetString() ?? "").Take(200));
                    state.Save();
                    RefreshTrayBadge();
                }
            }
            else if (type == "quamerio.notifications-viewed")
            {
                // Marks the inbox reviewed only while the window is actually on screen, so a
                // hidden or minimized page cannot clear unread items.
                if (Visible && WindowState != FormWindowState.Minimized && !contextPaused && state.Watch is not null &&
                    body.GetProperty("schoolId").GetString() == state.Watch.SchoolId && body.GetProperty("staffId").GetString() == state.Watch.StaffId)
                {
                    state.Inbox.Review(body.GetProperty("snapshotAt").GetString() ?? "");
                    state.Save();
                    RefreshTrayBadge();
                }
            }
            else if (type == "quamerio.test-notification") Notify("QuameRio test notification", "Your Windows app received this test independently of Chrome.", "/?view=classroom");
            else if (type == "quamerio.notifications")
            {
                state.Enabled = body.GetProperty("enabled").GetBoolean();
                notifications.Checked = state.Enabled;
                state.Save();
                SendSettings();
            }
            else if (type == "quamerio.context")
            {
                var role = body.GetProperty("role").GetString() ?? "";
                // An unknown role clears the whole context, while a bad school or staff length
                // below keeps the old context.
                if (role is not ("teacher" or "substitute" or "site_admin" or "car_caller" or "bus_caller" or "coordinator" or "district_admin")) { ClearContext(); return; }
                var school = body.GetProperty("schoolId").GetString() ?? "";
                var staff = body.GetProperty("staffId").GetString() ?? "";
                // Classroom ids are kept only if they are 1 to 120 characters long, then
                // de-duplicated, sorted and capped at 64. For example, ["b","a","a",""] becomes
                // ["a","b"], so the SequenceEqual check ignores the order the page sends.
                var rooms = body.GetProperty("classroomIds").EnumerateArray().Select(x => x.GetString() ?? "").Where(x => x.Length is > 0 and <= 120).Distinct().Order().Take(64).ToArray();
                if (school.Length is > 120 or 0 || staff.Length is > 120 or 0) return;
                var watch = new WatchContext(school, staff, role, rooms);
                var changed = state.Watch is null || state.Watch.SchoolId != school || state.Watch.StaffId != staff || state.Watch.Role != role || !state.Watch.ClassroomIds.SequenceEqual(rooms);
                state.Watch = watch;
                // The origin comes from the sending page, which has already passed Trusted.
                state.Origin = new Uri(e.Source).GetLeftPart(UriPartial.Authority);
                // Any change of school, staff, role or classrooms drops the inbox and the cursor,
                // so the next poll sets a new baseline.
                if (changed) { state.Cursor = null; state.CursorOwner = null; state.Inbox.Clear(); }
                contextPaused = false;
                state.Save();
                // Allows a later session expiry to warn again.
                sessionWarningShown = false;
                RefreshTrayBadge();
                _ = PollNotifications();
            }
        }
        catch { }
    }

    async Task PollNotifications()
    {
        // Returns immediately on any missing precondition, so the timer, OpenBoard and context
        // messages can all call this freely.
        if (polling || contextPaused || !state.Enabled || state.Watch is null || browser.CoreWebView2 is null || !Trusted(state.Origin)) return;
        polling = true;
        var watch = state.Watch;
        try
        {
            var cookies = await browser.CoreWebView2.CookieManager.GetCookiesAsync(state.Origin);
            // The request reuses the signed-in browser session by sending its cookies as one
            // header; the handler's own cookie store is switched off.
            var header = string.Join("; ", cookies.Select(x => x.Name + "=" + x.Value));
            // For school "s1" with rooms "r1" and "r2", this builds
            // "/api/desktop/notifications?broadcasts=1&schoolId=s1&classroom=r1&classroom=r2",
            // then adds "&after=" when a cursor exists.
            var path = "/api/desktop/notifications?broadcasts=1&schoolId=" + Uri.EscapeDataString(watch.SchoolId) + "&" + string.Join("&", watch.ClassroomIds.Select(x => "classroom=" + Uri.EscapeDataString(x)));
            if (state.Cursor is not null) path += "&after=" + state.Cursor.Value;
            // With redirects switched off, a 3xx response fails EnsureSuccessStatusCode and is
            // treated as a connection problem.
            using var handler = new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false };
            using var client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(15) };
            using var request = new HttpRequestMessage(HttpMethod.Get, state.Origin + path);
            request.Headers.Add("Cookie", header);
            using var response = await client.SendAsync(request);
            // If the context was replaced or paused during the request, the reply belongs to old
            // state and is discarded.
            if (contextPaused || state.Watch != watch) return;
            if (response.StatusCode is System.Net.HttpStatusCode.Unauthorized or System.Net.HttpStatusCode.Forbidden)
            {
                ClearContext();
                RefreshTrayBadge("sign in for alerts");
                if (!sessionWarningShown) { sessionWarningShown = true; Notify("Sign in to QuameRio", "Your session has ended. Open QuameRio and sign in to resume Windows alerts.", "/?view=classroom"); }
                return;
            }
            response.EnsureSuccessStatusCode();
            var feed = System.Text.Json.JsonSerializer.Deserialize<Feed>(await response.Content.ReadAsStringAsync(), Json);
            if (feed is null || contextPaused || state.Watch != watch) return;
            // The feed identity must end with ":school:staff" for the watched context; otherwise
            // the context is cleared.
            if (!feed.Identity.EndsWith(":" + watch.SchoolId + ":" + watch.StaffId, StringComparison.Ordinal)) { ClearContext(); return; }
            // A cursor recorded for another identity is discarded without alerting, so the next
            // poll starts a new baseline.
            if (state.CursorOwner is not null && state.CursorOwner != feed.Identity) { state.Cursor = null; state.CursorOwner = null; state.Save(); return; }
            // Items count as new only when a cursor already existed. The first poll only records
            // the cursor, so earlier items never raise alerts.
            if (state.Cursor is not null && feed.Notifications.Length > 0)
            {
                var before = state.Inbox.Count;
                state.Inbox.Add(feed.Notifications);
                state.CursorOwner = feed.Identity;
                state.Cursor = feed.Cursor;
                state.Save();
                RefreshTrayBadge();
                // An alert appears only when the unread count rose. The newest unreviewed school
                // broadcast supplies its text and link; otherwise a single item's body or a count
                // summary is used.
                if (state.Inbox.Count > before)
                {
                    var newAdvisory = feed.Notifications.LastOrDefault(x => x.Kind == "school_broadcast" && !state.Inbox.ReviewedBroadcasts.Contains(x.Id));
                    Notify(newAdvisory?.Title ?? "QuameRio transportation changes",
                        newAdvisory?.Body ?? (feed.Notifications.Length == 1 ? feed.Notifications[0].Body : $"{feed.Notifications.Length} transportation updates need review for classes you watch. Open QuameRio to review them."),
                        newAdvisory?.Url ?? "/?view=classroom");
                }
            }
            // The cursor and owner are recorded on every successful reply, including empty ones.
            state.CursorOwner = feed.Identity;
            state.Cursor = feed.Cursor;
            state.Save();
            RefreshTrayBadge("alerts connected");
        }
        catch
        {
            RefreshTrayBadge("reconnecting");
            // Temporary Wi-Fi loss is normal on school devices; retain cursor and retry.
        }
        finally { polling = false; }
    }

    internal static string NotificationPath(string path, string? schoolId)
    {
        // Only the broadcasts view passes through; any other path becomes the classroom view. For
        // example, ("/x", "s 1") gives "/?view=classroom&school=s%201".
        var safe = path == "/?view=broadcasts" ? path : "/?view=classroom";
        return string.IsNullOrEmpty(schoolId) ? safe : safe + "&school=" + Uri.EscapeDataString(schoolId);
    }

    void Notify(string title, string body, string path = "/?view=classroom")
    {
        notificationPath = NotificationPath(path, state.Watch?.SchoolId);
        tray.ShowBalloonTip(10_000, title, body, ToolTipIcon.Info);
    }

    internal void RestoreFromTaskbar()
    {
        restoreRequested = true;
        OpenBoard();
    }

    /// <summary>
    /// Also serves tray clicks and balloon clicks. The path is appended to the stored origin, and
    /// an immediate poll refreshes counts once the user is looking.
    /// </summary>
    void OpenBoard(string? path = null)
    {
        restoreRequested = true;
        Show();
        if (WindowState == FormWindowState.Minimized) WindowState = FormWindowState.Normal;
        BringToFront();
        Activate();
        browser.CoreWebView2?.Resume();
        if (path is not null && browser.CoreWebView2 is not null) browser.CoreWebView2.Navigate(state.Origin + path);
        _ = PollNotifications();
    }

    async Task CheckUpdates(bool manual)
    {
        // Once an installer is pending, no further downloads are attempted.
        if (checkingUpdate || pendingUpdate is not null) return;
        checkingUpdate = true;
        try
        {
            pendingUpdate = await Updates.Download();
            restart.Enabled = pendingUpdate is not null;
            // Installs silently only on the first check of a background launch that the user has
            // not opened and that is still hidden or minimized. The installer is then asked to
            // restart in the background.
            if (pendingUpdate is not null && background && !startupUpdateChecked && !restoreRequested && (!Visible || WindowState == FormWindowState.Minimized))
            {
                Exit(true, true);
                return;
            }
            if (pendingUpdate is not null) Notify("QuameRio update ready", "Your update is verified. It will install when you quit QuameRio. Use the tray menu to restart when convenient.", "/?view=classroom");
            else if (manual) MessageBox.Show("QuameRio is up to date. Routine QuameRio screen updates load from the server.", "QuameRio updates");
        }
        catch
        {
            if (manual) MessageBox.Show("QuameRio could not check for an update. It will retry automatically.", "QuameRio updates");
        }
        finally { checkingUpdate = false; startupUpdateChecked = true; }
    }

    void Exit(bool restartAfterUpdate, bool restartInBackground = false)
    {
        if (pendingUpdate is not null)
        {
            // The installer receives this process id, plus restart flags when requested.
            var installer = new ProcessStartInfo(pendingUpdate) { UseShellExecute = true };
            installer.ArgumentList.Add("--apply-update");
            installer.ArgumentList.Add(Environment.ProcessId.ToString());
            if (restartAfterUpdate) installer.ArgumentList.Add("--restart");
            if (restartInBackground) installer.ArgumentList.Add("--background");
            Process.Start(installer);
        }
        // Set before Close so the FormClosing handler lets the window close instead of minimizing
        // it.
        Program.Quitting = true;
        Close();
    }
}
