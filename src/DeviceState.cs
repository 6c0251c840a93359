/*
 * The device's settings and alert state, kept as JSON in Home\state.json so that the next start
 * (and a --preview run, whose Home is its own) reads back the same watch context, feed cursor and
 * unread inbox. The records below are the watch context the board reports and the notification
 * feed PollNotifications reads.
 */
using System.Globalization;
using System.Text.Json;

namespace QuameRio;

internal sealed record WatchContext(string SchoolId, string StaffId, string Role, string[] ClassroomIds);
internal sealed record Notification(string Id, string Kind, string Title, string Body, string Url, DateTimeOffset CreatedAt);
internal sealed record Feed(string Identity, long Cursor, Notification[] Notifications);

internal sealed class DeviceState
{
    static string FilePath => Path.Combine(Program.Home, "state.json");

    public bool Enabled { get; set; } = true;
    public string Origin { get; set; } = "https://app.schoolboard.example";
    public WatchContext? Watch { get; set; }
    public long? Cursor { get; set; }
    public string? CursorOwner { get; set; }
    public Inbox Inbox { get; set; } = new();

    /// <summary>
    /// A missing or unreadable file gives a new device: notifications on, nothing watched.
    /// </summary>
    internal static DeviceState Load()
    {
        try { return JsonSerializer.Deserialize<DeviceState>(File.ReadAllText(FilePath)) ?? new(); }
        catch { return new(); }
    }

    internal void Save()
    {
        // Written to a .tmp file first, like pending.json, so a reader never sees half a file.
        File.WriteAllText(FilePath + ".tmp", JsonSerializer.Serialize(this));
        File.Move(FilePath + ".tmp", FilePath, true);
    }
}

/// <summary>
/// The unread notifications, and the ids of school broadcasts the board has acknowledged.
/// </summary>
internal sealed class Inbox
{
    public List<Notification> Items { get; set; } = [];
    public HashSet<string> ReviewedBroadcasts { get; set; } = [];

    public int Count => Items.Count;

    /// <summary>
    /// An unread school broadcast is reviewed on the broadcasts view, everything else on the
    /// classroom view.
    /// </summary>
    public string ReviewPath => Items.Any(IsBroadcast) ? "/?view=broadcasts" : "/?view=classroom";

    static bool IsBroadcast(Notification item) => item.Kind == "school_broadcast";

    /// <summary>
    /// Keeps each id once and skips broadcasts that were already acknowledged.
    /// </summary>
    public void Add(IEnumerable<Notification> notifications)
    {
        foreach (var item in notifications)
        {
            if (Items.Any(x => x.Id == item.Id) || (IsBroadcast(item) && ReviewedBroadcasts.Contains(item.Id))) continue;
            Items.Add(item);
        }
    }

    public void Clear()
    {
        Items.Clear();
        ReviewedBroadcasts.Clear();
    }

    /// <summary>
    /// Drops the classroom items the board showed at its snapshot time; broadcasts wait for their
    /// own acknowledgement. An unreadable time drops nothing.
    /// </summary>
    public void Review(string snapshotAt)
    {
        if (!DateTimeOffset.TryParse(snapshotAt, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var shown)) return;
        Items.RemoveAll(x => !IsBroadcast(x) && x.CreatedAt <= shown);
    }

    public void AcknowledgeBroadcasts(IEnumerable<string> ids)
    {
        ReviewedBroadcasts.UnionWith(ids);
        Items.RemoveAll(x => IsBroadcast(x) && ReviewedBroadcasts.Contains(x.Id));
    }
}
