namespace Ini
{
    // Leest [Section] en key=value regels zelf: kernel32 bestaat niet onder Mono.
    public class IniFile
    {
        private readonly string path;

        public IniFile(string path) => this.path = path;

        public string Read(string section, string key)
        {
            string current = null;
            foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                int eq = line.IndexOf('=');
                if (line.StartsWith("["))
                    current = line.Trim('[', ']');
                else if (eq > 0 && string.Equals(current, section, StringComparison.OrdinalIgnoreCase)
                         && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return line.Substring(eq + 1).Trim();
            }
            return "";
        }
    }
}
