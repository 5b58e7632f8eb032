/*
 * Looks up a key in one section of an INI-style text file, rereading the whole file on each call;
 * an empty string means no match.
 */
namespace Ini
{
    // Eigen parser: kernel32 bestaat niet onder Mono.
    public class IniFile
    {
        private readonly string path;

        public IniFile(string path) => this.path = path;

        public string Read(string section, string key)
        {
            string current = null;
            foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                if (line.StartsWith("["))
                    current = line.Trim('[', ']');
                else if (current == section && line.StartsWith(key + "="))
                    return line.Substring(key.Length + 1).Trim();
            }
            return "";
        }
    }
}
