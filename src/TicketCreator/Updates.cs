/*
 * Reads a JSON update manifest and, if it names a newer version and gives a SHA-256 hash, tells
 * the user about the update. For an optional update the user can say no; for a mandatory one there
 * is no choice. It then downloads the installer to the temp folder, checks its hash, starts it
 * silently and exits. CheckAndOfferUpdateAsync runs the whole flow, and the private helpers fetch
 * the manifest, stream the download, normalise version strings and hash the file. Any exception in
 * the flow is swallowed, so a failed check leaves the application running as before.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace TicketCreator
{
    /// <summary>
    /// Filled by case-insensitive JSON deserialization, so the casing of property names in the
    /// manifest does not matter.
    /// </summary>
    internal sealed class UpdateManifest
    {
        public string Version { get; set; }   // "1.0.0.0"
        public string Url { get; set; }   // mag ZONDER sha in URL
        public bool Mandatory { get; set; }   // true = afdwingen
        public string Notes { get; set; }   // optioneel (release notes)
        public string Sha256 { get; set; }   // bv. "a1b2c3..." (hex, 64 chars)
        public string Signature { get; set; }   // optioneel
    }

    internal static class UpdateChecker
    {
        // Roep dit aan vóór je hoofdform toont. 'manifestUrl' moet HTTPS zijn.
        public static async Task CheckAndOfferUpdateAsync(IWin32Window owner, string manifestUrl, string? bearerToken = null)
        {
            try
            {
                var manifest = await GetManifestAsync(manifestUrl, bearerToken);
                // A missing manifest, version or URL ends the check without showing anything.
                if (manifest is null || string.IsNullOrWhiteSpace(manifest.Version) || string.IsNullOrWhiteSpace(manifest.Url))
                    return;

                // Both versions go through the same normalization, so "1.0" and "v1.0.0-beta" both
                // compare as 1.0.0; if either cannot be parsed, no update is offered.
                var current = NormalizeVersion(Application.ProductVersion);
                var remote = NormalizeVersion(manifest.Version);
                if (current is null || remote is null) return;

                if (remote <= current)
                    return;

                // Without a hash the download could not be checked, so no update is offered.
                if (string.IsNullOrWhiteSpace(manifest.Sha256))
                    return;

                string msg = manifest.Mandatory
                    ? $"Er is een nieuwe versie beschikbaar: {remote} (huidig: {current}).\n\nDeze is verplicht en zal nu geïnstalleerd worden."
                    : $"Er is een nieuwe versie beschikbaar: {remote} (huidig: {current}).\n\nNu downloaden en installeren?";

                // A mandatory update shows only an OK button, so the user cannot decline it.
                var buttons = manifest.Mandatory ? MessageBoxButtons.OK : MessageBoxButtons.YesNo;
                var result = MessageBox.Show(owner, msg, "Update beschikbaar", buttons, MessageBoxIcon.Information);

                if (result == DialogResult.Yes || result == DialogResult.OK)
                {
                    // Download installer
                    string installerPath = Path.Combine(Path.GetTempPath(), "TicketCreatorUpdate.exe");
                    // The fixed file name in the temp folder is overwritten on each download,
                    // because the file is opened with FileMode.Create.
                    await DownloadAsync(new Uri(manifest.Url), installerPath);

                    // Installer alleen starten als de SHA256 overeenkomt met het manifest
                    if (!VerifySha256(installerPath, manifest.Sha256))
                    {
                        // On a hash mismatch the file is deleted and the check ends silently,
                        // keeping the current version.
                        File.Delete(installerPath);
                        return;
                    }

                    // Start met /VERYSILENT (zonder UI), geen wachtpagina
                    var psi = new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = installerPath,
                        Arguments = "/VERYSILENT /SUPPRESSMSGBOXES /NORESTART",
                        UseShellExecute = true
                    };
                    System.Diagnostics.Process.Start(psi);
                    // The application exits right after starting the installer and does not wait
                    // for it to finish.
                    Application.Exit(); // Application.Exit sluit alle vensters
                }
            }
            catch
            {
                // Geen update-scherm crashen door fouten
            }
        }

        private static async Task<UpdateManifest?> GetManifestAsync(string url, string? bearerToken)
        {
            // A new client with a 10-second timeout limits how long an unreachable manifest server
            // can delay the caller; the bearer header is added only when a token is given.
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
            if (!string.IsNullOrWhiteSpace(bearerToken))
                http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", bearerToken);

            // GetStringAsync throws on a non-success status, and the caller's catch absorbs it.
            var json = await http.GetStringAsync(url);
            // Returns null when the JSON body is the literal null, which the caller handles.
            return JsonSerializer.Deserialize<UpdateManifest>(json, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }

        // Maak downloaden efficiënt ; GetAsync + ResponseHeadersRead + CopyToAsync
        private static async Task DownloadAsync(Uri url, string destinationFile)
        {
            using var http = new HttpClient();
            // ResponseHeadersRead returns once the headers arrive, so the body is streamed to disk
            // instead of being buffered in memory; an error status throws before the file is
            // created.
            using var resp = await http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
            resp.EnsureSuccessStatusCode();

            using var fs = new FileStream(destinationFile, FileMode.Create, FileAccess.Write, FileShare.None);
            using var stream = await resp.Content.ReadAsStreamAsync();
            await stream.CopyToAsync(fs);
        }

        // Helper om "1.0", "1.0.0", "v1.0.0.0" netjes te vergelijken
        private static Version? NormalizeVersion(string? v)
        {
            // Null or blank input gives null, which the caller treats as a reason to skip the
            // update.
            if (string.IsNullOrWhiteSpace(v)) return null;

            // ondersteun 'v' prefix en suffixen zoals "-beta" / "+build"
            var core = v.Trim().TrimStart('v', 'V').Split('-', '+')[0];
            // vul ontbrekende delen aan tot minstens 3 segmenten "a.b.c"
            var parts = core.Split('.');
            // Pads the version to at least three parts, so "1" becomes "1.0.0" and "2.5" becomes
            // "2.5.0"; four-part versions are left as they are.
            for (int i = parts.Length; i < 3; i++) core += ".0";
            // TryParse rejects non-numeric parts such as "1.x" and returns null instead of
            // throwing.
            return Version.TryParse(core, out var parsed) ? parsed : null;
        }

        // ----- Optioneel: SHA256-verificatie (aanbevolen als je geen signing gebruikt) -----
        private static bool VerifySha256(string filePath, string expectedHex)
        {
            using var sha = SHA256.Create();
            using var fs = File.OpenRead(filePath);
            var hash = sha.ComputeHash(fs);
            // BitConverter gives dash-separated uppercase pairs; removing the dashes leaves the
            // 64-character hex string that is compared below without regard to case.
            var hex = BitConverter.ToString(hash).Replace("-", ""); // upper-case
            // spaties en streepjes verwijderen, hoofdletterongevoelig vergelijken
            return string.Equals(hex, expectedHex.Replace(" ", "").Replace("-", ""), StringComparison.OrdinalIgnoreCase);
        }
    }
}
