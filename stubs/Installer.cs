// Stand-in for TicketCreator's setup program: writes its arguments to TicketCreatorUpdate.log in the temp folder.
using System.IO;

class Installer
{
    static void Main(string[] args)
    {
        File.WriteAllText(Path.Combine(Path.GetTempPath(), "TicketCreatorUpdate.log"), string.Join(" ", args));
    }
}
