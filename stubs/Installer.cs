// Stand-in for TicketCreator's real setup program: it only writes the arguments that it was started with
// to TicketCreatorUpdate.log in the temp folder, and exits.
using System.IO;

class Installer
{
    static void Main(string[] args)
    {
        File.WriteAllText(Path.Combine(Path.GetTempPath(), "TicketCreatorUpdate.log"), string.Join(" ", args));
    }
}
