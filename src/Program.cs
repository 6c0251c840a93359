/*
 * Main reads its arguments and picks one mode: activation probe, self-test, finishing an
 * uninstall, applying an update, uninstalling, installing into Home, or running the app. Uninstall
 * and update each hand off to a second process, passing the current process ID so that process can
 * wait for it to exit before touching files it holds. A normal run takes a per-user mutex, and a
 * second launch asks the running instance to restore its window instead. SetStartup and
 * CreateShortcut add the entries that installation creates and uninstall removes.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace QuameRio;

static class Program {
  [System.Runtime.InteropServices.DllImport("shell32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
  static extern int SetCurrentProcessExplicitAppUserModelID(string appId);

  internal const string Origin = "https://app.pickup-service.example";
  internal static bool Quitting;

  /// <summary>
  /// Home has a private setter because --preview moves it to a PreviewProfile folder before any
  /// path is built. InstalledExe is recomputed on each read, so it follows that change.
  /// </summary>
  internal static string Home { get; private set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "QuameRio");
  internal static string InstalledExe => Path.Combine(Home, "QuameRio.exe");

  [STAThread] static void Main(string[] args) {
    // The probe accepts only channel names with the test prefix and reports TryRestore's result as
    // exit code 0 for true and 1 for false.
    if (args.Length == 2 && args[0] == "--activation-probe" && args[1].StartsWith(@"Local\QuameRio.Activate.Test.", StringComparison.Ordinal)) {
      Environment.ExitCode = SingleInstanceActivation.TryRestore(args[1], null, 3000) ? 0 : 1;
      return;
    }
    if (args.Length == 2 && args[0] == "--self-test") { SelfTests.Run(args[1]); return; }
    bool preview = args.Contains("--preview");
    if (preview) Home = Path.Combine(AppContext.BaseDirectory, "PreviewProfile");
    Directory.CreateDirectory(Home);
    // This mode does nothing unless it runs from the QuameRioUninstall temp folder, so the
    // installed executable never deletes its own folder. GetProcessById throws ArgumentException
    // once the old process is gone, and that counts as already exited.
    if (args.Length >= 2 && args[0] == "--finish-uninstall") {
      if (!int.TryParse(args[1], out var previousProcess)) return;
      string current = Path.GetFullPath(Environment.ProcessPath!);
      string temp = Path.Combine(Path.GetTempPath(), "QuameRioUninstall") + Path.DirectorySeparatorChar;
      if (!current.StartsWith(temp, StringComparison.OrdinalIgnoreCase)) return;
      try { Process.GetProcessById(previousProcess).WaitForExit(60000); } catch (ArgumentException) { }
      try { Directory.Delete(Home, true); } catch { }
      return;
    }
    if (args.Length >= 2 && args[0] == "--apply-update") {
      if (!int.TryParse(args[1], out var previousProcess)) return;
      try { Process.GetProcessById(previousProcess).WaitForExit(60000); } catch (ArgumentException) { }
      string source = Environment.ProcessPath!;
      string allowed = Path.Combine(Home, "Updates") + Path.DirectorySeparatorChar;
      // The update runs only from under Home\Updates, and only if ValidatePendingPayload accepts
      // it.
      if (!Path.GetFullPath(source).StartsWith(allowed, StringComparison.OrdinalIgnoreCase)) return;
      if (!Updates.ValidatePendingPayload(source)) return;
      bool replaced = false;
      // The installed file can stay locked briefly after the old process exits, so IOException is
      // retried 20 times with 500 ms between tries, about ten seconds in all.
      for (int attempt = 0; attempt < 20; attempt++) {
        try { Updates.ReplaceInstalled(source, InstalledExe); replaced = true; break; }
        catch (IOException) { System.Threading.Thread.Sleep(500); }
      }
      if (replaced) {
        // pending.json is deleted only after a successful replace, so a failed attempt leaves it
        // in place.
        File.Delete(Path.Combine(Home, "Updates", "pending.json"));
        if (args.Contains("--restart")) {
          ProcessStartInfo restarted = new(InstalledExe) { UseShellExecute = true };
          if (args.Contains("--background")) restarted.ArgumentList.Add("--background");
          Process.Start(restarted);
        }
      }
      return;
    }
    ApplicationConfiguration.Initialize();
    if (args.Contains("--uninstall")) {
      if (System.Windows.Forms.MessageBox.Show("Remove QuameRio from this Windows account? This removes its local sign-in and notification settings. School records stay on the server.", "Uninstall QuameRio", System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Warning) != System.Windows.Forms.DialogResult.OK) return;
      // Startup is removed and other copies of the installed executable are killed before any file
      // is deleted. The empty catch skips any process whose MainModule cannot be read.
      SetStartup(false);
      foreach (Process other in Process.GetProcessesByName("QuameRio")) {
        try {
          if (other.Id == Environment.ProcessId) continue;
          if (other.MainModule?.FileName?.Equals(InstalledExe, StringComparison.OrdinalIgnoreCase) == true) {
            other.Kill();
            other.WaitForExit(10000);
          }
        } catch { }
      }
      Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\QuameRio", false);
      File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "QuameRio.lnk"));

      // Never delete the executable while Windows still considers it running.
      string temp = Path.Combine(Path.GetTempPath(), "QuameRioUninstall");
      Directory.CreateDirectory(temp);
      // A GUID name keeps a new copy from clashing with an older copy that may still be running.
      string copy = Path.Combine(temp, Guid.NewGuid() + ".exe");
      File.Copy(Environment.ProcessPath!, copy);
      Process.Start(new ProcessStartInfo(copy) { UseShellExecute = true, ArgumentList = { "--finish-uninstall", Environment.ProcessId.ToString() } });
      return;
    }
    // Outside preview, any run from a path other than InstalledExe counts as an installer run. It
    // overwrites any older install, launches the installed copy and exits.
    if (!preview && !Path.GetFullPath(Environment.ProcessPath!).Equals(InstalledExe, StringComparison.OrdinalIgnoreCase)) {
      if (System.Windows.Forms.MessageBox.Show("Install QuameRio for this Windows account?\n\nQuameRio can show Windows alerts while its window is closed. It will start at sign-in; you can change that from the tray menu. No administrator password is required.", "Install QuameRio", System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Information) != System.Windows.Forms.DialogResult.OK) return;
      try {
        File.Copy(Environment.ProcessPath!, InstalledExe, true);
        CreateShortcut();
        SetStartup(true);
        using (RegistryKey k = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\QuameRio")) {
          k!.SetValue("DisplayName", "QuameRio"); k.SetValue("DisplayVersion", Updates.Current.ToString(3)); k.SetValue("Publisher", "QuameRio"); k.SetValue("InstallLocation", Home);
          k.SetValue("DisplayIcon", InstalledExe); k.SetValue("UninstallString", $"\"{InstalledExe}\" --uninstall"); k.SetValue("NoModify", 1); k.SetValue("NoRepair", 1);
        }
        Process.Start(new ProcessStartInfo(InstalledExe) { UseShellExecute = true });
      } catch (Exception) {
        System.Windows.Forms.MessageBox.Show("QuameRio could not install. Close any running QuameRio copy and try again, or ask your district's IT team.", "QuameRio installation");
      }
      return;
    }
    using var mutex = new System.Threading.Mutex(false, @"Local\QuameRio.Windows." + Environment.UserName + (preview ? ".Preview" : ""));
    bool locked;
    // WaitOne(0) tries once without blocking. An abandoned mutex still passes ownership to this
    // thread, so it counts as locked.
    try { locked = mutex.WaitOne(0); }
    catch (System.Threading.AbandonedMutexException) { locked = true; }
    string channelName = SingleInstanceActivation.ChannelName(preview);
    if (!locked) {
      if (!SingleInstanceActivation.TryRestore(channelName, Environment.ProcessPath, 3000)) {
        System.Windows.Forms.MessageBox.Show("QuameRio is still starting or updating. Please try opening it again in a moment.", "QuameRio");
      }
      return;
    }
    try {
      // A pending update is started before any window exists. Returning runs the finally block,
      // which releases the mutex so the restarted app can take it.
      string? pending = preview ? null : Updates.FindPending();
      if (pending != null) {
        ProcessStartInfo restarted = new(pending) { UseShellExecute = true };
        restarted.ArgumentList.Add("--apply-update");
        restarted.ArgumentList.Add(Environment.ProcessId.ToString());
        restarted.ArgumentList.Add("--restart");
        if (args.Contains("--background")) restarted.ArgumentList.Add("--background");
        Process.Start(restarted);
        return;
      }
      // The ID is set before any window is created, so the taskbar and notifications use it from
      // the start.
      SetCurrentProcessExplicitAppUserModelID("QuameRio.Dismissal.Windows");
      using var singleInstance = new SingleInstanceActivation(channelName);
      using var window = new MainWindow(args.Contains("--background"));
      // Reading Handle creates the window handle now. Without it, BeginInvoke from an early
      // activation would throw.
      _ = window.Handle;
      // The callback may run on another thread, so it marshals RestoreFromTaskbar onto the UI
      // thread. It ignores InvalidOperationException raised while the window is closing.
      singleInstance.Listen(() => {
        try {
          if (!window.IsDisposed && !window.Disposing) window.BeginInvoke(window.RestoreFromTaskbar);
        } catch (InvalidOperationException) { }
      });
      System.Windows.Forms.Application.Run(window);
    } finally { mutex.ReleaseMutex(); }
  }

  internal static bool StartsAtLogin {
    // This is true only when the Run value exists as a string. A missing key or value reads as
    // false.
    get {
      using RegistryKey? key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", false);
      return key?.GetValue("QuameRio") is string;
    }
  }

  internal static void SetStartup(bool enabled) {
    using RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run")!;
    if (enabled) key.SetValue("QuameRio", $"\"{InstalledExe}\" --background");
    else key.DeleteValue("QuameRio", false);
  }

  /// <summary>
  /// The shortcut is built through the WScript.Shell COM object using late binding. If that ProgID
  /// is unregistered, no shortcut is made. Both COM objects are released once the .lnk is saved.
  /// </summary>
  static void CreateShortcut() {
    Type? shellType = Type.GetTypeFromProgID("WScript.Shell");
    if (shellType is null) return;
    dynamic shell = Activator.CreateInstance(shellType)!;
    dynamic link = shell.CreateShortcut(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "QuameRio.lnk"))!;
    link.TargetPath = InstalledExe;
    link.WorkingDirectory = Home;
    link.Description = "QuameRio dismissal and Windows notifications";
    link.IconLocation = InstalledExe + ",0";
    link.Save();
    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(link);
    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(shell);
  }
}
