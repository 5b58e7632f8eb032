/*
 * Builds a ticket form whose fields, attachment list and status box feed one HTTP request. On load
 * it passes the [Server] UpdateUrl and Token settings to the update check. Send packs the fields,
 * the [Ticket] Software setting, machine details and base64 attachments into a JSON POST to
 * TicketUrl, then lists each returned file name with its link in the status box. A failure at any
 * step of sending ends up as a message in that same box.
 */
using System.Text.Json;
using Ini;

namespace TicketCreator
{
    public class MainForm : Form
    {
        private readonly IniFile settings;
        internal readonly TextBox subject = new TextBox(), email = new TextBox(), body = new TextBox { Multiline = true, Height = 150 },
            status = new TextBox { Multiline = true, ReadOnly = true };
        internal readonly ListBox files = new ListBox { Height = 80 };

        public MainForm(IniFile settings)
        {
            this.settings = settings;
            Text = "TicketCreator";
            using var graphics = CreateGraphics();
            // The base size of 480 by 560 is multiplied by the DPI scale, so at a factor of 1.5
            // the client area becomes 720 by 840.
            float scale = DpiHelper.GetScaleFactor(graphics);
            ClientSize = new Size((int)(480 * scale), (int)(560 * scale));
            Button add = new Button { Text = "Bestanden toevoegen..." }, send = new Button { Text = "Verzenden" };
            add.Click += (s, e) =>
            {
                using var dialog = new OpenFileDialog { Multiselect = true };
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    files.Items.AddRange(dialog.FileNames);
            };
            send.Click += async (s, e) => await SendAsync();
            Load += async (s, e) => await UpdateChecker.CheckAndOfferUpdateAsync(this, settings.Read("Server", "UpdateUrl"), settings.Read("Server", "Token"));
            var controls = new Control[] { new Label { Text = "Onderwerp" }, subject, new Label { Text = "Uw e-mailadres" }, email,
                new Label { Text = "Omschrijving" }, body, new Label { Text = "Bijlagen" }, files, add, send, status };
            // Docking runs from the back of the z-order forward, so bringing each control to the
            // front after adding it makes the array order the top-to-bottom order.
            foreach (var c in controls)
            {
                c.Dock = DockStyle.Top;
                Controls.Add(c);
                c.BringToFront();
            }
            // The status box is the last and frontmost control, so it fills whatever height the
            // others leave.
            status.Dock = DockStyle.Fill;
        }

        internal async Task SendAsync()
        {
            try
            {
                var request = new SupportRequest
                {
                    Subject = subject.Text, Body = body.Text, Sender = email.Text, Software = settings.Read("Ticket", "Software"),
                    Attachments = files.Items.Cast<string>().Select(f => new AttachmentDto
                        { FileName = Path.GetFileName(f), Base64Content = Convert.ToBase64String(File.ReadAllBytes(f)) }).ToList(),
                    PcInfo = new PcInfo { MachineName = Environment.MachineName, UserName = Environment.UserName,
                        OSVersion = Environment.OSVersion.ToString(), DotNetVersion = Environment.Version.ToString() }
                };
                using var http = new HttpClient();
                var token = settings.Read("Server", "Token");
                // A blank Token sends no Authorization header at all.
                if (!string.IsNullOrWhiteSpace(token))
                    http.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
                var json = new StringContent(JsonSerializer.Serialize(request), System.Text.Encoding.UTF8, "application/json");
                using var resp = await http.PostAsync(settings.Read("Server", "TicketUrl"), json);
                resp.EnsureSuccessStatusCode();
                var results = JsonSerializer.Deserialize<List<UploadResult>>(await resp.Content.ReadAsStringAsync());
                // Each upload result adds a line of the form name: url under the first line, which
                // the tests read back.
                status.Text = "Ticket verzonden" + string.Concat(results.Select(r => $"\r\n{r.fileName}: {r.driveUrl}"));
            }
            catch (Exception ex)
            {
                status.Text = "Verzenden mislukt: " + ex.Message;
            }
        }
    }
}
