/*
 * Lets a second start restore the running instance's window. The running instance owns a named
 * event on its channel and listens for it; TryRestore sets that event. An auto-reset event stays
 * set until the listener takes it, so an activation that arrives before Listen is not lost.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace QuameRio;

internal sealed class SingleInstanceActivation : IDisposable
{
    [DllImport("user32.dll")] private static extern bool AllowSetForegroundWindow(int processId);

    readonly EventWaitHandle signal;
    RegisteredWaitHandle? registration;

    /// <summary>
    /// One channel per Windows user, and a separate one for --preview, like the mutex in Main.
    /// </summary>
    internal static string ChannelName(bool preview) => @"Local\QuameRio.Activate." + Environment.UserName + (preview ? ".Preview" : "");

    internal SingleInstanceActivation(string channel)
    {
        signal = new EventWaitHandle(false, EventResetMode.AutoReset, channel);
    }

    internal void Listen(Action activated)
    {
        registration = ThreadPool.RegisterWaitForSingleObject(signal, (_, _) => activated(), null, Timeout.Infinite, false);
    }

    /// <summary>
    /// Keeps trying until timeoutMs has passed and returns whether a listening instance was
    /// reached. With a processPath, the running copies of that program may take the foreground,
    /// which Windows otherwise refuses to a window that the user did not click.
    /// </summary>
    internal static bool TryRestore(string channel, string? processPath, int timeoutMs)
    {
        var deadline = Environment.TickCount64 + timeoutMs;
        while (true)
        {
            if (EventWaitHandle.TryOpenExisting(channel, out var existing))
            {
                using (existing)
                {
                    if (processPath is not null)
                        foreach (var running in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(processPath))) AllowSetForegroundWindow(running.Id);
                    return existing.Set();
                }
            }
            if (Environment.TickCount64 >= deadline) return false;
            Thread.Sleep(100);
        }
    }

    public void Dispose()
    {
        registration?.Unregister(null);
        signal.Dispose();
    }
}
