using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using QuameRio;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The program as a person meets it: the published QuameRio.exe (QUAMERIO_EXE), its Home and its
/// dialogs, the board server stand-in, and a WinForms thread for windows made in this process.
/// </summary>
static class Device
{
    [DllImport("user32.dll", CharSet = CharSet.Unicode)] static extern IntPtr FindWindow(string? className, string title);
    [DllImport("user32.dll")] static extern IntPtr SendMessage(IntPtr window, int message, IntPtr w, IntPtr l);

    public static readonly string Exe = Environment.GetEnvironmentVariable("QUAMERIO_EXE")!;
    public static readonly HttpClient Server = new();
    static readonly Control ui = StartUi();

    /// <summary>Waits for a window with this title to appear (or, with gone, to go).</summary>
    public static IntPtr Window(string title, bool gone = false)
    {
        for (var i = 0; i < 600; i++)
        {
            var window = FindWindow(null, title);
            if ((window != IntPtr.Zero) != gone) return window;
            Thread.Sleep(100);
        }
        throw new TimeoutException(title);
    }

    /// <summary>Answers OK to the dialog with this title.</summary>
    public static void Confirm(string title) => SendMessage(Window(title), 0x0111 /* WM_COMMAND */, 1 /* IDOK */, IntPtr.Zero);

    public static Process Start(string exe, params string[] args) => Process.Start(new ProcessStartInfo(exe, args))!;

    public static void Until(Func<bool> condition)
    {
        for (var i = 0; i < 300 && !condition(); i++) Thread.Sleep(100);
        Assert.True(condition());
    }

    /// <summary>Ends every QuameRio copy and forgets its install, as a new account has none.</summary>
    public static void Reset()
    {
        foreach (var running in Process.GetProcessesByName("QuameRio")) { running.Kill(); running.WaitForExit(); }
        Program.SetStartup(false);
        Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\QuameRio", false);
        if (Directory.Exists(Program.Home)) Directory.Delete(Program.Home, true);
        Directory.CreateDirectory(Program.Home);
    }

    public static T Ui<T>(Func<T> code) => (T)ui.Invoke(code);

    public static void Ui(Action code) => ui.Invoke(code);

    public static T Field<T>(object owner, string name) => (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(owner)!;

    public static Task Call(object owner, string method, params object[] args) => Ui(() => (Task)owner.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(owner, args)!);

    static Control StartUi()
    {
        var ready = new ManualResetEventSlim();
        Control? control = null;
        var thread = new Thread(() =>
        {
            control = new Control();
            _ = control.Handle;
            ready.Set();
            Application.Run();
        }) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        ready.Wait();
        return control!;
    }
}
