/*
 * The PC's specs for the sidebar and the assistant, read where Windows keeps them: the processor
 * description and the display adapter class keys in the registry, and the memory status. Where one
 * is absent a plain fallback text stays. Refresh picks the first AMD or NVIDIA adapter, else the
 * first adapter there is, so a laptop's discrete card wins over its integrated one.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualBasic.Devices;
using Microsoft.Win32;

internal static class PcSpecs
{
    /// <summary>
    /// The display adapter class key; each adapter is a numbered subkey such as 0000.
    /// </summary>
    public const string GpuClass = @"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}";

    private const string NoGpu = "GPU nao detectada";

    public static int RamGb;
    public static string Cpu = "Processador", Gpu = NoGpu, Vendor = "GPU";
    public static bool WeakGpu = true;

    public static void Refresh()
    {
        RamGb = (int)Math.Round(new ComputerInfo().TotalPhysicalMemory / 1073741824.0);
        Cpu = (Read(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0", "ProcessorNameString") ?? "Processador").Trim();
        Gpu = NoGpu;
        Vendor = "GPU";
        foreach (string path in Adapters())
        {
            string name = Read(path, "DriverDesc");
            string v = VendorOf(path);
            if (name == null || (Gpu != NoGpu && v != "AMD" && v != "NVIDIA")) continue;
            Gpu = name.Trim();
            Vendor = v;
            if (v == "AMD" || v == "NVIDIA") break;
        }
        // Integrated graphics, entry-level cards and an unknown adapter all count as weak.
        string g = Gpu.ToLowerInvariant();
        WeakGpu = Vendor == "Intel" || Vendor == "GPU";
        foreach (string low in new[] { "vega", "radeon(tm) graphics", "radeon graphics", "r5 ", "r7 ", "gt 710", "gt 730", "gt 1030", "mx1", "mx2", "mx3", "mx4", "mx5" })
            if (g.Contains(low)) WeakGpu = true;
    }

    /// <summary>
    /// The registry paths of the numbered adapter subkeys; none when the class key is missing.
    /// </summary>
    public static List<string> Adapters()
    {
        var list = new List<string>();
        try
        {
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(GpuClass))
                if (k != null)
                    foreach (string n in k.GetSubKeyNames())
                        if (n.Length == 4 && char.IsDigit(n[0])) list.Add(GpuClass + "\\" + n);
        }
        catch { }
        return list;
    }

    /// <summary>
    /// AMD, NVIDIA or Intel, from the adapter's provider, name and PCI vendor id; GPU when none fits.
    /// </summary>
    public static string VendorOf(string path)
    {
        string t = (Read(path, "ProviderName") + " " + Read(path, "DriverDesc") + " " + Read(path, "MatchingDeviceId")).ToLowerInvariant();
        if (t.Contains("nvidia") || t.Contains("ven_10de")) return "NVIDIA";
        if (t.Contains("amd") || t.Contains("radeon") || t.Contains("ati tech") || t.Contains("ven_1002")) return "AMD";
        if (t.Contains("intel") || t.Contains("ven_8086")) return "Intel";
        return "GPU";
    }

    private static string Read(string path, string name)
    {
        try
        {
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(path))
                return k == null ? null : k.GetValue(name) as string;
        }
        catch { return null; }
    }
}
