/*
 * Drives the real main form in a message loop against a Python stub server and the stub installer.
 * Run writes a temporary INI with the given [Server] lines, shows the form, runs the job once the
 * form is shown and then closes it, so Application.Run returns. The static Idle handler answers
 * the update dialog Yes. The update tests check for the installer log or download, and the ticket
 * tests check the status text and what the server stored.
 */
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Ini;
using Xunit;

namespace TicketCreator.Tests
{
    // One class: the update's Application.Exit closes all windows.
    public class Tests
    {
        // Answers the update dialog Yes, as a user would.
        static Tests() => Application.Idle += (s, e) =>
        {
            foreach (var dialog in Application.OpenForms.Cast<Form>().Where(f => f.Text == "Update beschikbaar").ToList())
                dialog.DialogResult = DialogResult.Yes;
        };

        // Runs a job in the main window with these [Server] settings.
        static MainForm Run(string settings, Func<MainForm, Task> job)
        {
            var ini = Path.GetTempFileName();
            File.WriteAllText(ini, "[Server]\n" + settings);
            var form = new MainForm(new IniFile(ini));
            form.Shown += async (s, e) => { await job(form); form.Close(); };
            Application.Run(form);
            return form;
        }

        static void CheckForUpdate(string version)
        {
            using var server = new StubServer("--version " + version);
            Run("", form => UpdateChecker.CheckAndOfferUpdateAsync(form, server.Url + "/update.json", null));
        }

        [Fact]
        public void NewerVersionIsDownloadedAndStarted()
        {
            var log = Path.Combine(Path.GetTempPath(), "TicketCreatorUpdate.log");
            File.Delete(log);
            CheckForUpdate("99.0.0");
            // Waits up to 100 × 100 ms, about ten seconds, for the log to appear before reading
            // it.
            for (int i = 0; i < 100 && !File.Exists(log); i++)
                Thread.Sleep(100);
            // The stub installer joins its arguments with spaces, so this is the exact argument
            // line it was started with.
            Assert.Equal("/VERYSILENT /SUPPRESSMSGBOXES /NORESTART", File.ReadAllText(log));
        }

        [Fact]
        public void SameVersionIsNotDownloaded()
        {
            var installer = Path.Combine(Path.GetTempPath(), "TicketCreatorUpdate.exe");
            File.Delete(installer);
            // The server reports 0.0.0, which this test expects to count as no newer version.
            CheckForUpdate("0.0.0");
            Assert.False(File.Exists(installer));
        }

        [Fact]
        public void ScaleFactorFollowsDpi()
        {
            var bitmap = new Bitmap(1, 1);
            bitmap.SetResolution(144, 144);
            // 144 dpi against the 96 dpi baseline gives 144 / 96 = 1.5.
            Assert.Equal(1.5f, DpiHelper.GetScaleFactor(Graphics.FromImage(bitmap)));
        }

        [Fact]
        public void SendsTicketWithTwoFiles()
        {
            using var server = new StubServer("--token geheim");
            var files = new[] { typeof(Tests).Assembly.Location, Path.Combine(StubServer.Stubs, "server.py") };
            var lines = Run($"TicketUrl={server.Url}/ticket\nToken=geheim", form => { form.files.Items.AddRange(files); return form.SendAsync(); }).status.Lines;
            Assert.Equal("Ticket verzonden", lines[0]);
            // Each status line after the first is name: url, and the file URI after ': ' must
            // point to a local file with the same bytes as the sent file, in the same order.
            Assert.Equal(files.Select(File.ReadAllBytes), lines.Skip(1).Select(l => File.ReadAllBytes(new Uri(l.Substring(l.IndexOf(": ") + 2)).LocalPath)));
        }

        [Fact]
        public void WrongTokenShowsFailureAndStoresNothing()
        {
            using var server = new StubServer("--token geheim");
            var tickets = Directory.CreateDirectory(Path.Combine(StubServer.Stubs, "tickets"));
            int stored = tickets.GetDirectories().Length;
            // A wrong token must fail with 401 in the message and leave the number of ticket
            // folders unchanged.
            Assert.Matches("^Verzenden mislukt: .*401", Run($"TicketUrl={server.Url}/ticket\nToken=fout", form => form.SendAsync()).status.Text);
            Assert.Equal(stored, tickets.GetDirectories().Length);
        }
    }

    // stubs/server.py on a free port, stopped on Dispose.
    sealed class StubServer : Process
    {
        public static readonly string Stubs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs");
        public readonly string Url;

        public StubServer(string args)
        {
            // Port 0 lets the server pick a free port, and its first line on stdout is taken as
            // the base URL.
            StartInfo = new ProcessStartInfo("python3", $"{Stubs}/server.py --port 0 {args}") { UseShellExecute = false, RedirectStandardOutput = true };
            Start();
            Url = StandardOutput.ReadLine();
        }

        protected override void Dispose(bool disposing) => Kill();
    }
}
