/*
 * Writes registry values through Dword and Sz, each of which first calls Remember to record the
 * value's earlier state in a backup file under local app data. Only the first record per root,
 * path and name is kept, so later writes never overwrite the original. Restore replays the file
 * line by line, then sets SysMain to start automatically and starts it. Write failures are caught
 * and kept in LastError, which PeekError returns.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.Win32;

// Safe registry writes: record original values on first touch so "Restaurar Padroes"
// can put the machine back before the app started tweaking.
internal static class RegSafe
{
    private static string FilePath
    {
        get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "UltraLeve", "registro.bak"); }
    }

    /// <summary>
    /// Only the most recent failure is kept, and it is never cleared, so an old message remains
    /// after later successes.
    /// </summary>
    public static string PeekError() { return LastError; }

    /// <summary>
    /// Each line has the form ROOT|path|name|kind|value. Kind X means the value was absent, D means
    /// a DWORD stored as signed int text, Q a QWORD as long text, B binary as Base64, S a string as
    /// text, and T (a string with a line break), E (an expandable string, unexpanded) and M (a
    /// multi-string, joined by NUL) their UTF-8 text as Base64. Any root other than LocalMachine is
    /// tagged HKCU.
    /// </summary>
    private static void Remember(RegistryKey root, string path, string name)
    {
        // Backup failures are ignored, and the registry write that follows still runs.
        try
        {
            string dir = Path.GetDirectoryName(FilePath);
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
            string rootTag = root == Registry.LocalMachine ? "HKLM" : "HKCU";
            string key = rootTag + "|" + path + "|" + name + "|";
            // The whole file is read on each write, so each write costs more as the file grows.
            if (File.Exists(FilePath))
                foreach (string line in File.ReadAllLines(FilePath))
                    if (line.StartsWith(key, StringComparison.OrdinalIgnoreCase))
                        return; // already remembered original

            string kind = "X";
            string last = "";
            using (RegistryKey k = root.OpenSubKey(path, false))
            {
                if (k != null)
                {
                    object v = k.GetValue(name, null);
                    if (v != null)
                    {
                        RegistryValueKind rk = k.GetValueKind(name);
                        // A DWORD is read back as an int, so a value like 0xFFFFFFFF is stored as
                        // "-1", which int.TryParse in Restore accepts.
                        if (rk == RegistryValueKind.DWord) { kind = "D"; last = ((int)Convert.ToInt64(v)).ToString(); }
                        else if (rk == RegistryValueKind.QWord) { kind = "Q"; last = Convert.ToInt64(v).ToString(); }
                        else if (rk == RegistryValueKind.Binary) { kind = "B"; last = Convert.ToBase64String((byte[])v); }
                        else if (rk == RegistryValueKind.MultiString) { kind = "M"; last = Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Join("\0", (string[])v))); }
                        else if (rk == RegistryValueKind.ExpandString) { kind = "E"; last = Convert.ToBase64String(Encoding.UTF8.GetBytes((string)k.GetValue(name, "", RegistryValueOptions.DoNotExpandEnvironmentNames))); }
                        else if (Convert.ToString(v).IndexOfAny(new[] { '\r', '\n' }) >= 0) { kind = "T"; last = Convert.ToBase64String(Encoding.UTF8.GetBytes(Convert.ToString(v))); }
                        else { kind = "S"; last = Convert.ToString(v); }
                    }
                }
            }
            File.AppendAllText(FilePath, key + kind + "|" + (last ?? "") + Environment.NewLine, Encoding.UTF8);
        }
        catch { }
    }

    public static void Dword(RegistryKey root, string path, string name, int value)
    {
        try
        {
            // The original is recorded before CreateSubKey, which creates missing keys along the
            // path.
            Remember(root, path, name);
            using (RegistryKey k = root.CreateSubKey(path, true))
                if (k != null) k.SetValue(name, value, RegistryValueKind.DWord);
        }
        catch (Exception ex) { LastError = name + ": " + ex.Message; }
    }

    public static void Sz(RegistryKey root, string path, string name, string value)
    {
        try
        {
            Remember(root, path, name);
            using (RegistryKey k = root.CreateSubKey(path, true))
                if (k != null) k.SetValue(name, value, RegistryValueKind.String);
        }
        catch (Exception ex) { LastError = name + ": " + ex.Message; }
    }

    /// <summary>
    /// Always returns a message for the user and does not throw.
    /// </summary>
    public static string Restore()
    {
        try
        {
            if (!File.Exists(FilePath))
                return "Ainda nao tem backup. Rode OTIMIZAR uma vez para gravar os valores originais, ou use o ponto de restauracao do Windows.";
            int done = 0, fail = 0;
            foreach (string line in File.ReadAllLines(FilePath))
            {
                // At most five fields, so a '|' inside the value stays in it.
                string[] bits = line.Split(new[] { '|' }, 5);
                // Lines with fewer than five fields are skipped and counted as neither done nor
                // failed.
                if (bits.Length < 5) continue;
                try
                {
                    RegistryKey root = bits[0] == "HKLM" ? Registry.LocalMachine : Registry.CurrentUser;
                    using (RegistryKey k = root.CreateSubKey(bits[1], true))
                    {
                        if (k == null) { fail++; continue; }
                        // Values that were absent originally are deleted; passing false means a
                        // value already missing does not throw.
                        if (bits[3] == "X")
                        {
                            try { k.DeleteValue(bits[2], false); }
                            catch { }
                        }
                        else if (bits[3] == "D")
                        {
                            int v;
                            // DWORD text that does not parse is skipped, yet the line still counts
                            // as done.
                            if (int.TryParse(bits[4], out v)) k.SetValue(bits[2], v, RegistryValueKind.DWord);
                        }
                        else if (bits[3] == "Q") k.SetValue(bits[2], long.Parse(bits[4]), RegistryValueKind.QWord);
                        else if (bits[3] == "B") k.SetValue(bits[2], Convert.FromBase64String(bits[4]), RegistryValueKind.Binary);
                        else if (bits[3] == "M") k.SetValue(bits[2], Encoding.UTF8.GetString(Convert.FromBase64String(bits[4])).Split('\0'), RegistryValueKind.MultiString);
                        else if (bits[3] == "E" || bits[3] == "T") k.SetValue(bits[2], Encoding.UTF8.GetString(Convert.FromBase64String(bits[4])), bits[3] == "E" ? RegistryValueKind.ExpandString : RegistryValueKind.String);
                        else k.SetValue(bits[2], bits[4], RegistryValueKind.String);
                    }
                    done++;
                }
                catch { fail++; }
            }
            // Runs after every replay, whatever the file contained, and any failure here is
            // ignored.
            try { Engine.Sc("config SysMain start= auto"); Engine.Sc("start SysMain"); }
            catch { }
            // Lines that failed are counted in the message too, so a partial restore isn't shown as
            // a full one.
            return "Padroes restaurados (" + done + " chaves" + (fail > 0 ? ", " + fail + " falharam" : "") + "). Reinicie o PC. Se algo ainda estiver estranho, use Restaurar Sistema do Windows.";
        }
        catch (Exception ex) { return "Nao deu para restaurar: " + ex.Message; }
    }

    /// <summary>
    /// A static initialiser runs before first use, so PeekError returns an empty string until a
    /// write fails.
    /// </summary>
    private static string LastError = "";
}
