using System;
using System.IO;
using System.Linq;
using GarneZo;
using Microsoft.Deployment.WindowsInstaller;

// Plays the update service's part: registers the product of an update-project XML, writes the MSI in
// chunks, checks its CRC, installs it printing the progress states, then uninstalls it and cleans up.
// Everything goes under <folder>: the user-context registry and downloads live in ApplicationData,
// which Mono takes from XDG_CONFIG_HOME; the installed products in the stand-in's WINDOWS_INSTALLER_DB.
class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 3) { Console.WriteLine("usage: GarneZoExample <folder> <file.msi> <update-project.xml>"); return 1; }
        string folder = Path.GetFullPath(args[0]);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
        Environment.SetEnvironmentVariable("WINDOWS_INSTALLER_DB", Path.Combine(folder, "installed-products.tsv"));
        string configDir = UpdateRegistry.GetConfigDir(true);
        var util = new UpdateUtil(new UpdateLogger(configDir, "GarneZoExample"), true);
        string xml = File.ReadAllText(args[2]);

        Show("registered", util.CheckProduct(xml));
        byte[] msi = File.ReadAllBytes(args[1]);
        int chunk = 0;
        for (; chunk * 64 < msi.Length; chunk++)
        {
            util.WriteMsiFile(xml, msi.Skip(chunk * 64).Take(64).ToArray(), chunk);
        }
        Console.WriteLine("written: " + msi.Length + " bytes in " + chunk + " chunks under " + configDir);
        bool crcOk = util.CheckMsiFile(xml);
        Console.WriteLine("CRC check: " + crcOk);
        if (!crcOk) return 2;
        Console.WriteLine("install: " + util.InstallMsiFile(xml));
        for (string s; (s = util.GetUpdateProgressState()) != "";)
        {
            UpdateState state = UpdateState.FromXmlText(s);
            Console.WriteLine("  state " + state.Stype + ": " + state.State.Trim());
        }
        Show("refreshed", util.CheckProduct(xml));

        Installer.InstallProduct(args[1], "REMOVE=ALL");
        Console.WriteLine("uninstalled; clean-up changed registry: " + util.CleanUpRegistry());
        Show("after clean-up", UpdateRegistry.Load(true).GetXmlText());
        return 0;
    }

    static void Show(string what, string registryXml)
    {
        UpdateProject[] projects = UpdateRegistry.FromXmlText(registryXml).UpdateProjectSet.UpdateProjects ?? new UpdateProject[0];
        Console.WriteLine(what + ": " + projects.Length + " product(s)");
        foreach (UpdateProject p in projects)
        {
            Console.WriteLine("  " + p.ProductUpgradeCode + " product " + p.ProductCode + " '" + p.Name + "' " + p.Version + " installed " + p.InstallDate.ToString("yyyy-MM-dd"));
        }
    }
}
