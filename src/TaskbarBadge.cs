/*
 * Shows the unread count as the overlay icon of the window's taskbar button, through the shell's
 * ITaskbarList3. The overlay is drawn by TrayBadge.CreateOverlay; a zero count clears it. The
 * shell announces each new taskbar button with the registered "TaskbarButtonCreated" message,
 * after which MainWindow calls Reset so the next Set works on a new shell object.
 */
using System.Runtime.InteropServices;

namespace QuameRio;

internal sealed class TaskbarBadge : IDisposable
{
    [DllImport("user32.dll", CharSet = CharSet.Unicode)] private static extern int RegisterWindowMessage(string name);

    internal static readonly int ButtonCreatedMessage = RegisterWindowMessage("TaskbarButtonCreated");

    ITaskbarList3? taskbar;
    Icon? overlay;

    internal void Set(IntPtr window, int count)
    {
        try
        {
            if (taskbar is null)
            {
                taskbar = (ITaskbarList3)new TaskbarList();
                taskbar.HrInit();
            }
            var next = count > 0 ? TrayBadge.CreateOverlay(count) : null;
            taskbar.SetOverlayIcon(window, next?.Handle ?? IntPtr.Zero, count > 0 ? $"{count} unread notifications" : "");
            // The shell copies the icon, so the previous one can go once the new one is set.
            overlay?.Dispose();
            overlay = next;
        }
        catch (COMException) { Reset(); }
    }

    internal void Reset()
    {
        if (taskbar is not null) Marshal.ReleaseComObject(taskbar);
        taskbar = null;
    }

    public void Dispose()
    {
        Reset();
        overlay?.Dispose();
    }

    [ComImport, Guid("56FDF344-FD6D-11d0-958A-006097C9A090"), ClassInterface(ClassInterfaceType.None)]
    private class TaskbarList { }

    /// <summary>
    /// The methods before SetOverlayIcon are declared only to keep the interface's order.
    /// </summary>
    [ComImport, Guid("EA1AFB91-9E28-4B86-90E9-9E9F8A5EEFAF"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface ITaskbarList3
    {
        void HrInit();
        void AddTab(IntPtr window);
        void DeleteTab(IntPtr window);
        void ActivateTab(IntPtr window);
        void SetActiveAlt(IntPtr window);
        void MarkFullscreenWindow(IntPtr window, [MarshalAs(UnmanagedType.Bool)] bool fullscreen);
        void SetProgressValue(IntPtr window, ulong completed, ulong total);
        void SetProgressState(IntPtr window, int flags);
        void RegisterTab(IntPtr tab, IntPtr window);
        void UnregisterTab(IntPtr tab);
        void SetTabOrder(IntPtr tab, IntPtr before);
        void SetTabActive(IntPtr tab, IntPtr window, uint reserved);
        void ThumbBarAddButtons(IntPtr window, uint count, IntPtr buttons);
        void ThumbBarUpdateButtons(IntPtr window, uint count, IntPtr buttons);
        void ThumbBarSetImageList(IntPtr window, IntPtr images);
        void SetOverlayIcon(IntPtr window, IntPtr icon, [MarshalAs(UnmanagedType.LPWStr)] string description);
    }
}
