/*
 * Draws the tray icon's red count badge and runs the self-update flow. Download fetches the stable
 * manifest and passes it to Verify, which checks the version, origin, path, hash format and
 * RSA-PSS signature. The installer is then streamed to a size-capped partial file, hash-checked
 * and recorded in pending.json. FindPending later rereads that record, verifies it again and
 * rehashes the installer. ValidatePendingPayload accepts an installer either as that pending file
 * or by checking it against a freshly fetched manifest for the running version. All requests share
 * one client that does not follow redirects.
 */
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.Win32;

namespace QuameRio;

internal static class TrayBadge
{
    [DllImport("user32.dll")] private static extern bool DestroyIcon(IntPtr handle);

    /// <summary>
    /// Clamps the text to at most two characters so it fits the badge: 12 gives "9+", 5 gives "5",
    /// and -3 gives "0".
    /// </summary>
    internal static string Label(int count) => count > 9 ? "9+" : Math.Max(0, count).ToString();

    /// <summary>
    /// Fills the whole 32x32 icon with the badge and draws the label even when count is zero,
    /// unlike Create.
    /// </summary>
    internal static Icon CreateOverlay(int count)
    {
        using var image = new Bitmap(32, 32, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        using (var graphics = Graphics.FromImage(image))
        {
            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            using var background = new SolidBrush(Color.FromArgb(196, 28, 49));
            using var border = new Pen(Color.White, 2);
            graphics.FillEllipse(background, 1, 1, 30, 30);
            graphics.DrawEllipse(border, 1, 1, 30, 30);
            // The two-character "9+" label gets a 15 px font instead of 20 px so it stays inside
            // the 30 px circle.
            using var font = new Font("Segoe UI", count > 9 ? 15 : 20, FontStyle.Bold, GraphicsUnit.Pixel);
            using var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
            graphics.DrawString(Label(count), font, Brushes.White, new RectangleF(0, 0, 32, 32), format);
        }
        // GetHicon returns an unmanaged handle that Icon.FromHandle does not take over, so the
        // icon is cloned and the handle is then freed with DestroyIcon to avoid leaking GDI
        // handles.
        var handle = image.GetHicon();
        try { using var icon = Icon.FromHandle(handle); return (Icon)icon.Clone(); }
        finally { DestroyIcon(handle); }
    }

    /// <summary>
    /// Scales the original icon to 32x32 and, only for a positive count, puts a 20 px badge in the
    /// lower-right corner, from (11,11) to (31,31).
    /// </summary>
    internal static Icon Create(Icon original, int count)
    {
        using var image = new Bitmap(32, 32, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        using (var graphics = Graphics.FromImage(image))
        {
            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            graphics.DrawIcon(original, new Rectangle(0, 0, 32, 32));
            if (count > 0)
            {
                using var background = new SolidBrush(Color.FromArgb(196, 28, 49));
                using var border = new Pen(Color.White, 1.5f);
                var bounds = new RectangleF(11, 11, 20, 20);
                graphics.FillEllipse(background, bounds);
                graphics.DrawEllipse(border, bounds);
                using var font = new Font("Segoe UI", count > 9 ? 8 : 10, FontStyle.Bold, GraphicsUnit.Pixel);
                using var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
                // The text box starts half a pixel before the circle and is one pixel larger, so
                // the label is centred on the circle together with its pen border.
                graphics.DrawString(Label(count), font, Brushes.White, new RectangleF(10.5f, 10.5f, 21, 21), format);
            }
        }
        var handle = image.GetHicon();
        try { using var icon = Icon.FromHandle(handle); return (Icon)icon.Clone(); }
        finally { DestroyIcon(handle); }
    }
}

internal sealed record Release(string Version, string Url, string Sha256, string Signature);
internal static class Updates
{
    /// <summary>
    /// Because redirects are off, a 3xx reply counts as a failure: manifest fetches return null or
    /// false, and the installer download throws in EnsureSuccessStatusCode.
    /// </summary>
    internal static readonly HttpClient Client = new(
        new HttpClientHandler { AllowAutoRedirect = false }) { Timeout = TimeSpan.FromMinutes(5) };
    /// <summary>
    /// Copies the source to target.new first and then moves it over the target. After a successful
    /// move the temporary file is gone; if a step fails, the finally block removes the leftover.
    /// </summary>
    internal static void ReplaceInstalled(string source, string target)
    {
        var replacement = target + ".new";
        try
        {
            File.Copy(source, replacement, true);
            File.Move(replacement, target, true);
        }
        finally { if (File.Exists(replacement)) File.Delete(replacement); }
    }
    /// <summary>
    /// Falls back to 1.0.0 when the assembly has no version.
    /// </summary>
    internal static Version Current { get => Assembly.GetExecutingAssembly().GetName().Version ?? new(1, 0, 0); }

    internal static string PublicKey
    {
        get
        {
            // Tries two embedded resource names in turn and throws only when neither exists. The
            // PEM text is read again on every access.
            using var source = Assembly.GetExecutingAssembly().GetManifestResourceStream("QuameRio.Windows.update-public-key.pem")
                ?? Assembly.GetExecutingAssembly().GetManifestResourceStream("QuameRio.update-public-key.pem")
                ?? throw new InvalidOperationException("Missing update verification key");
            using var reader = new StreamReader(source);
            return reader.ReadToEnd();
        }
    }

    /// <summary>
    /// Returns false instead of throwing for any bad input, such as a malformed URL, invalid Base64
    /// or an unreadable key. allowCurrent lets a release equal to the running version pass.
    /// </summary>
    internal static bool Verify(Release release, string key, bool allowCurrent = false)
    {
        try
        {
            if (!Version.TryParse(release.Version, out var offered)) return false;
            var normalized = new Version(offered.Major, offered.Minor, Math.Max(0, offered.Build), Math.Max(0, offered.Revision));
            if (normalized < Current || (normalized == Current && !allowCurrent)) return false;
            // The path is built from the raw version string, so the URL must name exactly the
            // installer for the version being offered.
            var expected = $"/api/desktop/releases/QuameRio-Setup-{release.Version}.exe";
            var uri = new Uri(release.Url);
            if (uri.GetLeftPart(UriPartial.Authority) != "https://app.example" ||
                uri.UserInfo != "" || uri.Query != "" || uri.Fragment != "" || uri.AbsolutePath != expected) return false;
            if (release.Sha256.Length != 64 || !release.Sha256.All(Uri.IsHexDigit)) return false;
            using var rsa = RSA.Create();
            rsa.ImportFromPem(key);
            // The signed payload is the version, URL and hash joined by newlines in that order, so
            // changing any of the three fields breaks the signature.
            var payload = Encoding.UTF8.GetBytes($"{release.Version}\n{release.Url}\n{release.Sha256}");
            return rsa.VerifyData(payload, Convert.FromBase64String(release.Signature), HashAlgorithmName.SHA256, RSASignaturePadding.Pss);
        }
        catch { return false; }
    }

    /// <summary>
    /// directory and key can be overridden; by default they are Home\Updates and the embedded key.
    /// Any missing file, parse error or failed check returns null.
    /// </summary>
    internal static string? FindPending(string? directory = null, string? key = null, bool allowCurrent = false)
    {
        try
        {
            directory ??= Path.Combine(Program.Home, "Updates");
            var release = JsonSerializer.Deserialize<Release>(File.ReadAllText(Path.Combine(directory, "pending.json")),
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            if (release is null || !Verify(release, key ?? PublicKey, allowCurrent)) return null;
            var payload = Path.Combine(directory, $"QuameRio-{release.Version}.exe");
            using var stream = File.OpenRead(payload);
            // The installer is hashed again here, so a file changed after Download finished is
            // rejected.
            return stream.Length <= 200_000_000 && Convert.ToHexString(SHA256.HashData(stream)).Equals(release.Sha256, StringComparison.OrdinalIgnoreCase)
                ? payload : null;
        }
        catch { return null; }
    }

    internal static bool ValidatePendingPayload(string source)
    {
        // A path matching the verified pending installer, ignoring case, is accepted without any
        // network call. When FindPending returns null, the comparison is simply false.
        if (source.Equals(FindPending(allowCurrent: true), StringComparison.OrdinalIgnoreCase)) return true;
        try
        {
            using var apiTimeout = new CancellationTokenSource(TimeSpan.FromSeconds(15));
            using var manifestResponse = Client.GetAsync($"https://app.example/windows/{Current.ToString(3)}.json", apiTimeout.Token).GetAwaiter().GetResult();
            if (!manifestResponse.IsSuccessStatusCode) return false;
            var manifest = manifestResponse.Content.ReadAsStringAsync(apiTimeout.Token).GetAwaiter().GetResult();
            if (manifest.Length > 16 * 1024) return false;
            var release = JsonSerializer.Deserialize<Release>(manifest, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            // Passes allowCurrent so that the installer of the version already running can still
            // be validated.
            if (release is null || !Verify(release, PublicKey, true) || Path.GetFileName(source) != $"QuameRio-{release.Version}.exe") return false;
            using var stream = File.OpenRead(source);
            return stream.Length <= 200_000_000 && Convert.ToHexString(SHA256.HashData(stream)).Equals(release.Sha256, StringComparison.OrdinalIgnoreCase);
        }
        catch { return false; }
    }

    internal static async Task<string?> Download()
    {
        using var manifestResponse = await Client.GetAsync("https://app.example/api/desktop/releases/stable.json");
        // A missing Content-Length gives a null value, so the comparison is false and the check
        // after reading the body still enforces the 16 KiB cap.
        if (!manifestResponse.IsSuccessStatusCode || manifestResponse.Content.Headers.ContentLength > 16 * 1024) return null;
        var manifest = await manifestResponse.Content.ReadAsStringAsync();
        if (manifest.Length > 16 * 1024) return null;
        var release = JsonSerializer.Deserialize<Release>(manifest, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        // Verify runs without allowCurrent here, so only a strictly newer release is downloaded.
        if (release is null || !Verify(release, PublicKey)) return null;
        // ResponseHeadersRead lets the body be streamed and counted instead of buffered whole in
        // memory.
        using var response = await Client.GetAsync(release.Url, HttpCompletionOption.ResponseHeadersRead);
        response.EnsureSuccessStatusCode();
        if (response.Content.Headers.ContentLength > 200_000_000) throw new InvalidDataException();
        var directory = Path.Combine(Program.Home, "Updates");
        Directory.CreateDirectory(directory);
        var target = Path.Combine(directory, $"QuameRio-{release.Version}.exe");
        var partial = target + ".partial";
        try
        {
            // These streams are closed before the file is reopened, so all bytes are flushed and
            // the file is not locked while it is hashed.
            await using (var output = File.Create(partial))
            await using (var input = await response.Content.ReadAsStreamAsync())
            {
                var buffer = new byte[65536];
                long total = 0;
                int count;
                while ((count = await input.ReadAsync(buffer)) > 0)
                {
                    total += count;
                    // Enforces the 200,000,000-byte cap on the bytes actually received, even when
                    // the header gave no length or a false one.
                    if (total > 200_000_000) throw new InvalidDataException();
                    await output.WriteAsync(buffer.AsMemory(0, count));
                }
            }
            await using var file = File.OpenRead(partial);
            if (!Convert.ToHexString(await SHA256.HashDataAsync(file)).Equals(release.Sha256, StringComparison.OrdinalIgnoreCase))
                throw new CryptographicException();
        }
        catch { File.Delete(partial); throw; }
        // The installer is moved into place before pending.json is written, so the record never
        // points at a partial file.
        File.Move(partial, target, true);
        var pending = Path.Combine(directory, "pending.json");
        // Writing to a .tmp file and moving it over the original means readers see either the old
        // or the new record, never a half-written one.
        File.WriteAllText(pending + ".tmp", JsonSerializer.Serialize(release));
        File.Move(pending + ".tmp", pending, true);
        return target;
    }
}
