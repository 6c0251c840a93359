/*
 * Checks the static rules behind the tray program by calling them directly: which origins are
 * trusted, alert paths, badge labels, replacing the installed copy, the inbox, saved device state,
 * the activation channel, and Main's cleanup modes. Tests that touch Home call Reset first.
 */
using System.Reflection;
using QuameRio;
using static Device;

/// <summary>The rules the tray program rests on.</summary>
public class RulesTests
{
    /// <summary>
    /// A GUID name gives each call its own empty folder.
    /// </summary>
    static string TempFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

    /// <summary>
    /// Only https on the default port and without user info passes, for the board and district
    /// hosts; a subdomain of app, a bare host and Program.Origin are all refused.
    /// </summary>
    [Theory]
    [InlineData("https://app.schoolboard.example/?view=classroom", true)]
    [InlineData("https://district.schoolboard.example", true)]
    [InlineData("http://app.schoolboard.example/", false)]
    [InlineData("https://app.schoolboard.example:8443/", false)]
    [InlineData("https://staff@app.schoolboard.example/", false)]
    [InlineData("https://x.app.schoolboard.example/", false)]
    [InlineData(Program.Origin, false)]
    [InlineData("app.schoolboard.example", false)]
    public void OnlyTheBoardsHttpsHostsAreTrusted(string uri, bool trusted) => Assert.Equal(trusted, MainWindow.Trusted(uri));

    /// <summary>
    /// A path outside the two views falls back to the classroom view with the school escaped, so "s
    /// 1" becomes s%201. A null school leaves the parameter out.
    /// </summary>
    [Theory]
    [InlineData("/?view=broadcasts", null, "/?view=broadcasts")]
    [InlineData("https://elsewhere.example/", "s 1", "/?view=classroom&school=s%201")]
    public void AlertLinksOpenOnlyTheBoardsTwoViews(string path, string? school, string expected) => Assert.Equal(expected, MainWindow.NotificationPath(path, school));

    /// <summary>
    /// Counts above nine show as "9+", and negative counts show as "0".
    /// </summary>
    [Theory]
    [InlineData(12, "9+")]
    [InlineData(5, "5")]
    [InlineData(-3, "0")]
    public void TheBadgeLabelKeepsToTwoCharacters(int count, string label) => Assert.Equal(label, TrayBadge.Label(count));

    [Fact]
    public void ReplacingTheInstalledCopyLeavesNoPartialFile()
    {
        var folder = TempFolder();
        var installed = Path.Combine(folder, "QuameRio.exe");
        File.WriteAllText(installed, "1.0.0");
        File.WriteAllText(Path.Combine(folder, "new.exe"), "1.0.1");
        Updates.ReplaceInstalled(Path.Combine(folder, "new.exe"), installed);
        // A missing source throws FileNotFoundException and leaves the installed content from the
        // earlier replace unchanged.
        Assert.Throws<FileNotFoundException>(() => Updates.ReplaceInstalled(Path.Combine(folder, "missing.exe"), installed));
        Assert.Equal("1.0.1", File.ReadAllText(installed));
        // The folder still holds only the two files written at the start.
        Assert.Equal(2, Directory.GetFiles(folder).Length);
    }

    [Fact]
    public void TheInboxKeepsEachItemOnceAndDropsWhatTheBoardShowedOrAcknowledged()
    {
        // A fixed start keeps the item times exact, so the review time below falls between known
        // items.
        var start = DateTimeOffset.Parse("2026-12-18T10:00:00Z");
        Notification Item(string id, string kind, int minute) => new(id, kind, "Title " + id, "Body", "/", start.AddMinutes(minute));
        var inbox = new Inbox();
        // The repeated id 1 is stored once, which gives a count of 3. Because a broadcast is
        // present, review points to broadcasts.
        inbox.Add([Item("1", "transportation_change", 0), Item("1", "transportation_change", 0), Item("2", "school_broadcast", 1), Item("3", "transportation_change", 5)]);
        Assert.Equal((3, "/?view=broadcasts"), (inbox.Count, inbox.ReviewPath));
        inbox.Review("not a time");
        // An unparseable time changes nothing. Reviewing at the two-minute mark drops item 1,
        // while broadcast 2 stays even though it is older than that time.
        inbox.Review("2026-12-18T10:02:00Z");
        Assert.Equal(["2", "3"], inbox.Items.Select(x => x.Id));
        inbox.AcknowledgeBroadcasts(["2"]);
        // An acknowledged broadcast is not taken back when the feed brings it again, which leaves
        // only item 3 and the classroom view.
        inbox.Add([Item("2", "school_broadcast", 1)]);
        Assert.Equal((1, "/?view=classroom"), (inbox.Count, inbox.ReviewPath));
        inbox.Clear();
        Assert.Equal(0, inbox.Count);
    }

    [Fact]
    public void ADeviceStartsWithAlertsOnAndReadsBackWhatItSaved()
    {
        Reset();
        var state = DeviceState.Load();
        // A fresh Home gives alerts on, the board origin, and no watch or cursor.
        Assert.Equal((true, "https://app.schoolboard.example", null, null), (state.Enabled, state.Origin, state.Watch, state.Cursor));
        state.Enabled = false;
        state.Watch = new("s1", "t1", "teacher", ["r1"]);
        state.Cursor = 7;
        state.Inbox.AcknowledgeBroadcasts(["9"]);
        state.Save();
        var again = DeviceState.Load();
        Assert.Equal((false, "t1", "r1", 7L), (again.Enabled, again.Watch!.StaffId, again.Watch.ClassroomIds.Single(), again.Cursor!.Value));
        Assert.Contains("9", again.Inbox.ReviewedBroadcasts);
        // An unreadable state.json falls back to the defaults instead of throwing.
        File.WriteAllText(Path.Combine(Program.Home, "state.json"), "{ not json");
        Assert.True(DeviceState.Load().Enabled);
    }

    [Fact]
    public void TryRestoreReachesAListenerEvenBeforeItListensAndGivesUpWithoutOne()
    {
        var channel = @"Local\QuameRio.Activate.Test." + Guid.NewGuid();
        // The GUID keeps the channel name unique to this test. With nobody listening, TryRestore
        // gives up within its 500 ms.
        Assert.False(SingleInstanceActivation.TryRestore(channel, null, 500));
        using var activated = new ManualResetEventSlim();
        using var listener = new SingleInstanceActivation(channel);
        // The listener exists but Listen has not been called yet. TryRestore still succeeds, and
        // the callback fires once Listen is called.
        Assert.True(SingleInstanceActivation.TryRestore(channel, null, 500));
        listener.Listen(activated.Set);
        Assert.True(activated.Wait(5000));
        Assert.NotEqual(SingleInstanceActivation.ChannelName(false), SingleInstanceActivation.ChannelName(true));
    }

    [Fact]
    public void FinishingAnUninstallOrApplyingAnUpdateDoNothingOutsideTheirFolders()
    {
        Reset();
        File.WriteAllText(Program.InstalledExe, "installed");
        // Main is private, so it is reached by reflection and run inside the test process, away
        // from Home and its Updates folder.
        var main = typeof(Program).GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic)!;
        main.Invoke(null, [new[] { "--finish-uninstall", "999999" }]);
        main.Invoke(null, [new[] { "--apply-update", "999999" }]);
        // Neither mode may touch the installed copy when started from here.
        Assert.Equal("installed", File.ReadAllText(Program.InstalledExe));
    }
}
