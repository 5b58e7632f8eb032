using System.Diagnostics;
using System.Windows.Forms;
using Ini;
using Xunit;

namespace TicketCreator.Tests
{
    // One class: the update check's Application.Exit closes every open window.
    public class Tests
    {
        // Sends a ticket with these files from the running window, as its Verzenden button does.
        static MainForm Send(string url, string token, params byte[][] contents)
        {
            var ini = Path.GetTempFileName();
            File.WriteAllText(ini, $"[Server]\nTicketUrl={url}/ticket\nToken={token}");
            var form = new MainForm(new IniFile(ini)) { subject = { Text = "Printer" } };
            foreach (var bytes in contents)
            {
                var file = Path.GetTempFileName();
                File.WriteAllBytes(file, bytes);
                form.files.Items.Add(file);
            }
            Run(form, form.SendAsync);
            return form;
        }

        static void Run(Form form, Func<Task> job)
        {
            form.Shown += async (s, e) => { await job(); form.Close(); };
            Application.Run(form);
        }

        static bool offered;

        // Answers the update dialog Yes, as a user would.
        static Tests() => Application.Idle += (s, e) =>
        {
            foreach (var dialog in Application.OpenForms.Cast<Form>().Where(f => f.Text == "Update beschikbaar").ToList())
            {
                offered = true;
                dialog.DialogResult = DialogResult.Yes;
            }
        };

        // Checks for an update as MainForm does; tells whether it was offered.
        static bool CheckForUpdate(string version)
        {
            using var server = new StubServer("--version " + version);
            offered = false;
            var form = new Form();
            Run(form, () => UpdateChecker.CheckAndOfferUpdateAsync(form, server.Url + "/update.json", null));
            return offered;
        }

        [Fact]
        public void NewerVersionIsDownloadedAndStarted()
        {
            var log = Path.Combine(Path.GetTempPath(), "TicketCreatorUpdate.log");
            File.Delete(log);
            Assert.True(CheckForUpdate("99.0.0"));
            for (int i = 0; i < 100 && !File.Exists(log); i++)
                Thread.Sleep(100);
            Assert.Equal("/VERYSILENT /SUPPRESSMSGBOXES /NORESTART", File.ReadAllText(log));
        }

        [Fact]
        public void SameVersionIsNotDownloaded()
        {
            var installer = Path.Combine(Path.GetTempPath(), "TicketCreatorUpdate.exe");
            File.Delete(installer);
            Assert.False(CheckForUpdate("0.0.0"));
            Assert.False(File.Exists(installer));
        }

        [Fact]
        public void SendsTicketWithTwoFiles()
        {
            using var server = new StubServer("--token geheim");
            var contents = new[] { new byte[] { 0, 1, 255 }, new byte[] { 7 } };
            var lines = Send(server.Url, "geheim", contents).status.Lines;
            Assert.Equal("Ticket verzonden", lines[0]);
            Assert.Equal(contents, lines.Skip(1).Select(l => File.ReadAllBytes(new Uri(l.Substring(l.IndexOf(": ") + 2)).LocalPath)));
        }

        [Fact]
        public void WrongTokenShowsFailureAndStoresNothing()
        {
            using var server = new StubServer("--token geheim");
            var tickets = Directory.CreateDirectory(Path.Combine(StubServer.Stubs, "tickets"));
            int stored = tickets.GetDirectories().Length;
            var form = Send(server.Url, "fout");
            Assert.StartsWith("Verzenden mislukt", form.status.Text);
            Assert.Contains("401", form.status.Text);
            Assert.Equal(stored, tickets.GetDirectories().Length);
            Assert.Equal("Printer", form.subject.Text);
        }
    }

    // Starts stubs/server.py on a free port; disposing stops it.
    sealed class StubServer : IDisposable
    {
        public static readonly string Stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs"));
        private readonly Process process;
        public readonly string Url;

        public StubServer(string args)
        {
            process = Process.Start(new ProcessStartInfo("python3", $"{Stubs}/server.py --port 0 {args}") { UseShellExecute = false, RedirectStandardOutput = true });
            Url = process.StandardOutput.ReadLine();
        }

        public void Dispose() => process.Kill();
    }
}
