/*
 * AMD / GPU NO MAXIMO: the graphics card's maximum power state, not an overclock. ApplyMax turns
 * power saving off on each display adapter by its vendor, AMD's ULPS and deep sleep, NVIDIA's
 * PowerMizer levels, through RegSafe so that RESTAURAR PADROES undoes it, and then runs Tick.
 * Tick turns PCI Express link state power management off in the power plan, the part that Windows
 * sets back when plans change. A missing adapter key or a refused value is no error.
 */
using Microsoft.Win32;

internal static class AmdBoost
{
    public static void ApplyMax()
    {
        RegistryKey lm = Registry.LocalMachine;
        foreach (string path in PcSpecs.Adapters())
        {
            string vendor = PcSpecs.VendorOf(path);
            if (vendor == "AMD")
            {
                RegSafe.Dword(lm, path, "EnableUlps", 0);
                RegSafe.Sz(lm, path, "EnableUlps_NA", "0");
                RegSafe.Dword(lm, path, "PP_SclkDeepSleepDisable", 1);
            }
            else if (vendor == "NVIDIA")
            {
                // PowerMizer level 1 with fixed levels (0x2222) is "prefer maximum performance".
                RegSafe.Dword(lm, path, "PowerMizerEnable", 1);
                RegSafe.Dword(lm, path, "PowerMizerLevel", 1);
                RegSafe.Dword(lm, path, "PowerMizerLevelAC", 1);
                RegSafe.Dword(lm, path, "PerfLevelSrc", 0x2222);
            }
        }
        Tick();
    }

    public static void Tick()
    {
        Engine.Run("powercfg.exe", "-setacvalueindex SCHEME_CURRENT SUB_PCIEXPRESS ASPM 0");
        Engine.Run("powercfg.exe", "-setdcvalueindex SCHEME_CURRENT SUB_PCIEXPRESS ASPM 0");
        Engine.Run("powercfg.exe", "-setactive SCHEME_CURRENT");
    }
}
