/*
 * The start. With the boost argument, which the scheduled boost task passes together with a
 * profile, it runs one live tick with no window and exits; otherwise it opens the panel.
 */
using System;
using System.Windows.Forms;

internal static class Program
{
    [STAThread]
    private static void Main(string[] args)
    {
        if (args.Length > 0 && args[0] == Engine.BoostArg)
        {
            Cfg.Load();
            if (args.Length > 1) Enum.TryParse(args[1], out Engine.LastMode);
            Engine.RealtimeTick();
            return;
        }
        Application.EnableVisualStyles();
        Application.Run(new AppForm());
    }
}
