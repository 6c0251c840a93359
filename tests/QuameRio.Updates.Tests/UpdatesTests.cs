/*
 * Runs Updates against release files in the stubs server's releases folder and its own temporary
 * Home. The first test writes a 1.0.1 setup file there, downloads it into Home\Updates, checks the
 * pending record, and deletes the file in finally. The second signs Release records with a fresh
 * RSA key and checks which ones Verify accepts.
 */
using System.Security.Cryptography;
using System.Text;
using QuameRio;

/// <summary>The self-update rules, against the stand-in update server.</summary>
public class UpdatesTests
{
    /// <summary>
    /// The releases folder is reached by climbing five levels up from the test output folder.
    /// </summary>
    static readonly string Releases = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/Server/releases"));

    [Fact]
    public async Task ANewerReleaseIsDownloadedVerifiedAndRecheckedBeforeItIsApplied()
    {
        var release = Path.Combine(Releases, "QuameRio-Setup-1.0.1.exe");
        File.WriteAllText(release, "QuameRio 1.0.1");
        try
        {
            var saved = await Updates.Download();
            Assert.Equal(Path.Combine(Program.Home, "Updates", "QuameRio-1.0.1.exe"), saved);
            Assert.True(File.Exists(Path.Combine(Program.Home, "Updates", "pending.json")));
            Assert.Equal(saved, Updates.FindPending());
            Assert.True(Updates.ValidatePendingPayload(saved!));
            // Changing the payload after download makes FindPending return null, so the pending
            // record is checked against the file's current content.
            File.WriteAllText(saved!, "QuameRio 1.0.2");
            Assert.Null(Updates.FindPending());
        }
        finally { File.Delete(release); }
    }

    [Fact]
    public void OnlyANewerSignedInstallerOfThisServerPasses()
    {
        using var rsa = RSA.Create(2048);
        var key = rsa.ExportSubjectPublicKeyInfoPem();
        const string Url = "https://app.example/api/desktop/releases/QuameRio-Setup-1.0.1.exe";
        // Sixty-four hex characters is the length of a SHA-256 digest. The test uses 'g' further
        // down because it is not a hex digit.
        var sha256 = new string('a', 64);
        Release Signed(string version, string url = Url, string? hash = null)
        {
            hash ??= sha256;
            // The signature covers version, URL and hash joined by newlines, using RSA-PSS with
            // SHA-256.
            var signature = rsa.SignData(Encoding.UTF8.GetBytes($"{version}\n{url}\n{hash}"), HashAlgorithmName.SHA256, RSASignaturePadding.Pss);
            return new(version, url, hash, Convert.ToBase64String(signature));
        }

        Assert.True(Updates.Verify(Signed("1.0.1"), key));
        var current = Signed("1.0.0", Url.Replace("1.0.1", "1.0.0"));
        // The current version passes only with allowCurrent.
        Assert.False(Updates.Verify(current, key));
        Assert.True(Updates.Verify(current, key, allowCurrent: true));
        // Each of these fails even with allowCurrent: an older version, another host, user info, a
        // query, a URL naming another version, a non-hex hash, a hash changed after signing, or a
        // signature that is not base64.
        Assert.All(new[]
        {
            Signed("0.9.0", Url.Replace("1.0.1", "0.9.0")),
            Signed("1.0.1", Url.Replace("app.example", "elsewhere.example")),
            Signed("1.0.1", Url.Replace("https://", "https://staff@")),
            Signed("1.0.1", Url + "?channel=beta"),
            Signed("1.0.1", Url.Replace("1.0.1", "1.0.2")),
            Signed("1.0.1", hash: new string('g', 64)),
            Signed("1.0.1") with { Sha256 = new string('b', 64) },
            Signed("1.0.1") with { Signature = "not base64!" },
        }, release => Assert.False(Updates.Verify(release, key, allowCurrent: true)));
    }
}
