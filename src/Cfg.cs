/*
 * The panel's settings, kept as key=value lines in mist.ini inside the app's data folder under
 * local application data, the folder that RegSafe's backup uses too. Load puts every default back
 * and then takes each key of the file that parses; Save writes them all. A file that can't be read
 * or written is ignored, as RegSafe ignores its backup failures.
 */
using System;
using System.Collections.Generic;
using System.IO;

internal static class Cfg
{
    public static bool Animations, AmdKeepAlive, ZoomMouse, HotkeyOn, KeepPriority, HideTaskbarZoom, ZoomInteger, KeepGameBar;
    /// <summary>
    /// Seconds between live boosts, within the 30 to 600 range of the CONFIG box.
    /// </summary>
    public static int LiveSeconds;

    public static string Dir
    {
        get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "UltraLeve"); }
    }

    private static string FilePath
    {
        get { return Path.Combine(Dir, "mist.ini"); }
    }

    public static void Load()
    {
        var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        try
        {
            if (File.Exists(FilePath))
                foreach (string line in File.ReadAllLines(FilePath))
                {
                    int i = line.IndexOf('=');
                    if (i > 0) d[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
                }
        }
        catch { }
        Animations = Flag(d, "Animations", true);
        AmdKeepAlive = Flag(d, "AmdKeepAlive", false);
        ZoomMouse = Flag(d, "ZoomMouse", true);
        HotkeyOn = Flag(d, "HotkeyOn", true);
        KeepPriority = Flag(d, "KeepPriority", true);
        HideTaskbarZoom = Flag(d, "HideTaskbarZoom", false);
        ZoomInteger = Flag(d, "ZoomInteger", false);
        KeepGameBar = Flag(d, "KeepGameBar", false);
        // A value outside the CONFIG box's range counts as one that does not parse, since the box
        // can't take it.
        string s;
        int n;
        LiveSeconds = d.TryGetValue("LiveSeconds", out s) && int.TryParse(s, out n) && n >= 30 && n <= 600 ? n : 120;
    }

    private static bool Flag(Dictionary<string, string> d, string key, bool def)
    {
        string s;
        bool b;
        return d.TryGetValue(key, out s) && bool.TryParse(s, out b) ? b : def;
    }

    public static void Save()
    {
        try
        {
            Directory.CreateDirectory(Dir);
            File.WriteAllLines(FilePath, new[]
            {
                "Animations=" + Animations, "LiveSeconds=" + LiveSeconds, "AmdKeepAlive=" + AmdKeepAlive,
                "ZoomMouse=" + ZoomMouse, "HotkeyOn=" + HotkeyOn, "KeepPriority=" + KeepPriority,
                "HideTaskbarZoom=" + HideTaskbarZoom, "ZoomInteger=" + ZoomInteger, "KeepGameBar=" + KeepGameBar
            });
        }
        catch { }
    }
}
