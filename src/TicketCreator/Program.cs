/*
 * Defines plain data classes for a support request and an upload result, and starts the WinForms
 * application. A support request holds the subject, body, sender, software name, attachments and
 * PC details. The main form is created with an INI settings file.
 */
using Ini;


namespace TicketCreator
{
    public class PcInfo
    {
        public string MachineName { get; set; }
        public string UserName { get; set; }
        public string OSVersion { get; set; }
        public string DotNetVersion { get; set; }

    }
    public class AttachmentDto
    {
        public string FileName { get; set; }
        public string Base64Content { get; set; }
        public string DriveUrl { get; set; }
    }

    public class SupportRequest
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public string Sender { get; set; }
        public string Software { get; set; } = "";
        public List<AttachmentDto> Attachments { get; set; }
        public PcInfo PcInfo { get; set; }
    }

    public class UploadResult
    {
        public string fileName { get; set; }
        public string driveUrl { get; set; }
    }

    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // The settings path is built from the executable's folder rather than the working
            // directory, so the same settings.ini is read however the program is launched.
            Application.Run(new MainForm(new IniFile(Path.Combine(Application.StartupPath, "settings.ini"))));
        }
    }

}
