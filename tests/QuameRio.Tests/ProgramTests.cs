/*
 * Runs the published QuameRio.exe as separate processes and judges install, uninstall,
 * single-instance restore, the activation probe, preview and refused updates by the files,
 * registry entries, shortcut and windows they leave. Install copies the exe to a temporary
 * download folder, starts it, answers the install dialog and waits for the installer to exit and a
 * QuameRio window to appear. Tests reset before and after, since Reset kills every QuameRio
 * process and deletes Home; the assembly setting in Helpers keeps the tests from running in
 * parallel.
 */
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Microsoft.Win32;
using QuameRio;
using static Device;

/// <summary>Install, uninstall, single instance and updates, through the published QuameRio.exe.</summary>
public class ProgramTests
{
    /// <summary>
    /// The per-user uninstall key. Install writes it and uninstall must remove it.
    /// </summary>
    const string Uninstall = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\QuameRio";
    static readonly string Shortcut = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "QuameRio.lnk");

    /// <summary>Runs a downloaded copy, as a person does, and agrees to install.</summary>
    static void Install()
    {
        Reset();
        // The copy runs from the temp folder, outside Home, which is the case the install tests
        // check.
        var download = Path.Combine(Path.GetTempPath(), "QuameRio-download", "QuameRio.exe");
        Directory.CreateDirectory(Path.GetDirectoryName(download)!);
        File.Copy(Exe, download, true);
        using var installer = Start(download);
        Confirm("Install QuameRio");
        // The installer must exit within 60 seconds, and the installed copy then has to show its
        // window.
        Assert.True(installer.WaitForExit(60_000));
        Window("QuameRio");
    }

    [Fact]
    public void ARunFromOutsideHomeInstallsAndStartsTheInstalledCopy()
    {
        Install();
        // Comparing SHA-256 hashes shows the installed copy is byte-for-byte the published exe.
        Assert.Equal(SHA256.HashData(File.ReadAllBytes(Exe)), SHA256.HashData(File.ReadAllBytes(Program.InstalledExe)));
        Assert.True(File.Exists(Shortcut));
        Assert.True(Program.StartsAtLogin);
        using var entry = Registry.CurrentUser.OpenSubKey(Uninstall)!;
        Assert.Equal("1.0.0", entry.GetValue("DisplayVersion"));
        // The path is quoted, and --uninstall matches the argument the uninstall test passes.
        Assert.Equal($"\"{Program.InstalledExe}\" --uninstall", entry.GetValue("UninstallString"));
        // The path comparison ignores case, as Windows paths do.
        Assert.Contains(System.Diagnostics.Process.GetProcessesByName("QuameRio"), x => x.MainModule!.FileName.Equals(Program.InstalledExe, StringComparison.OrdinalIgnoreCase));
        Reset();
    }

    [Fact]
    public void UninstallRemovesTheEntriesEndsTheAppAndDeletesHome()
    {
        Install();
        using var uninstaller = Start(Program.InstalledExe, "--uninstall");
        Confirm("Uninstall QuameRio");
        Window("QuameRio", gone: true);
        // Home can outlive the window for a moment, so its removal is polled rather than checked
        // once.
        Until(() => !Directory.Exists(Program.Home));
        Assert.False(File.Exists(Shortcut));
        Assert.False(Program.StartsAtLogin);
        Assert.Null(Registry.CurrentUser.OpenSubKey(Uninstall));
        Reset();
    }

    [DllImport("user32.dll")] static extern bool ShowWindow(IntPtr window, int command);
    [DllImport("user32.dll")] static extern bool IsIconic(IntPtr window);

    [Fact]
    public void ASecondStartRestoresTheRunningWindow()
    {
        Install();
        var window = Window("QuameRio");
        // Minimizing first makes the restore visible through IsIconic.
        ShowWindow(window, 6 /* SW_MINIMIZE */);
        Until(() => IsIconic(window));
        using var second = Start(Program.InstalledExe);
        // The second start must exit by itself, bring the first window back and leave a single
        // QuameRio process.
        Assert.True(second.WaitForExit(60_000));
        Until(() => !IsIconic(window));
        Assert.Single(System.Diagnostics.Process.GetProcessesByName("QuameRio"));
        Reset();
    }

    [Fact]
    public void TheActivationProbeReachesASelfTestOnlyOnTestChannels()
    {
        // The self-test listens on the same channel name that the probe then calls, and both must
        // exit with 0.
        using var selfTest = Start(Exe, "--self-test", @"Local\QuameRio.Activate.Test.Probe");
        using var probe = Start(Exe, "--activation-probe", @"Local\QuameRio.Activate.Test.Probe");
        Assert.True(probe.WaitForExit(60_000) && selfTest.WaitForExit(60_000));
        Assert.Equal((0, 0), (probe.ExitCode, selfTest.ExitCode));
        // The same self-test on a channel name outside the Test prefix must fail with a non-zero
        // exit code.
        using var refused = Start(Exe, "--self-test", @"Local\QuameRio.Activate.Other");
        Assert.True(refused.WaitForExit(60_000));
        Assert.NotEqual(0, refused.ExitCode);
    }

    [Fact]
    public void PreviewUsesItsOwnProfileAndSkipsInstalling()
    {
        Reset();
        // A self-extracting QuameRio.exe runs from its extraction folder, which holds PreviewProfile.
        var extracted = Path.Combine(Path.GetTempPath(), ".net", "QuameRio");
        // Any PreviewProfile folder anywhere under the extraction folder counts. Old ones are
        // deleted first, so only a new one can pass the wait.
        string[] Profiles() => Directory.Exists(extracted) ? Directory.GetDirectories(extracted, "PreviewProfile", SearchOption.AllDirectories) : [];
        foreach (var profile in Profiles()) Directory.Delete(profile, true);
        using var preview = Start(Exe, "--preview");
        Window("QuameRio");
        // The preview counts as started once a Browser folder appears inside its profile.
        Until(() => Profiles().Any(x => Directory.Exists(Path.Combine(x, "Browser"))));
        Assert.False(File.Exists(Program.InstalledExe));
        Reset();
    }

    [Fact]
    public void AnUpdateThatIsNotVerifiedLeavesTheInstalledCopyAlone()
    {
        Reset();
        // The installed copy is a text marker, so any overwrite would show in the assert below.
        File.WriteAllText(Program.InstalledExe, "installed 1.0.0");
        // The payload is a real copy of the exe in Home\Updates, but no pending.json is written
        // beside it.
        var payload = Path.Combine(Directory.CreateDirectory(Path.Combine(Program.Home, "Updates")).FullName, "QuameRio-1.0.1.exe");
        File.Copy(Exe, payload);
        using (var apply = Start(payload, "--apply-update", "999999")) Assert.True(apply.WaitForExit(60_000));
        Assert.Equal("installed 1.0.0", File.ReadAllText(Program.InstalledExe));
        Reset();
    }
}
