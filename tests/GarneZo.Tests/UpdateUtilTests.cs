/*
 * Tests UpdateUtil, which keeps update projects in a per-user registry under the config dir,
 * writes packages there in chunks, checks their CRC, installs them and reports progress. A static
 * constructor points the environment at a fresh temp folder before any instance reads the config
 * dir. Each test uses its own upgrade codes so the tests can share that registry. Projects and
 * states pass between test and util as XML text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarneZo;
using Microsoft.Deployment.WindowsInstaller;
using Xunit;

// One class: the update registry is one instance per process, so the tests run in turn and use their own upgrade codes.
public class UpdateUtilTests
{
    /// <summary>
    /// Root is new for each run, so registries and packages from earlier runs are never read.
    /// </summary>
    static readonly string Root = Path.Combine(Path.GetTempPath(), "GarneZoTests-" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// The static constructor runs before the instance field initializers call GetConfigDir, so
    /// both variables already point under Root.
    /// </summary>
    static UpdateUtilTests()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Root); // Mono's ApplicationData: the user-context registry
        Environment.SetEnvironmentVariable("WINDOWS_INSTALLER_DB", Path.Combine(Root, "msi.tsv"));
    }

    /// <summary>
    /// GetConfigDir(true) is the user-context dir; WriteMsiFile stores packages under it as
    /// &lt;upgrade code&gt;/&lt;product code&gt;.msi.
    /// </summary>
    readonly string _configDir = UpdateRegistry.GetConfigDir(true);
    readonly UpdateUtil _util = new UpdateUtil(new UpdateLogger(UpdateRegistry.GetConfigDir(true), "test"), true);

    /// <summary>
    /// Package writes a key=value file used as the package for Installer.InstallProduct and
    /// InstallMsiFile; the ü in the name checks that non-ASCII text comes through.
    /// </summary>
    static string Package(string upgrade, string product)
    {
        string path = Path.Combine(Root, product + ".pkg");
        File.WriteAllText(path, "ProductCode={" + product + "}\nUpgradeCode={" + upgrade + "}\nProductName=Büro " + product + "\nProductVersion=2.1.0\n");
        return path;
    }

    /// <summary>
    /// Project builds the XML text of an UpdateProject with the command line /opt/app, which is the
    /// form every UpdateUtil call takes.
    /// </summary>
    static string Project(string upgrade, string product = null, string crc = null)
    {
        return new UpdateProject(upgrade, "/opt/app") { ProductCode = product, Crc = crc }.GetXmlText();
    }

    [Fact]
    public void CheckProduct_TakesInstalledDataAndSavesRegistry()
    {
        Installer.InstallProduct(Package("U1", "P1"), "");
        // CheckProduct fills the U1 project from the installed product and returns the registry as
        // XML; the loop checks that the saved registry and the returned text agree.
        string text = _util.CheckProduct(Project("U1"));
        foreach (UpdateRegistry reg in new[] { UpdateRegistry.Load(true), UpdateRegistry.FromXmlText(text) })
        {
            UpdateProject up = reg.UpdateProjectSet.UpdateProjects.Single(p => p.ProductUpgradeCode == "U1");
            Assert.Equal(new[] { "P1", "Büro P1", "2.1.0", "/opt/app" }, new[] { up.ProductCode, up.Name, up.Version, up.CmdLine });
            Assert.Equal(DateTime.Today, up.InstallDate);
        }
    }

    [Fact]
    public void WriteMsiFile_InChunks_ThenCheckMsiFileCrc()
    {
        byte[] bytes = System.Text.Encoding.ASCII.GetBytes("123456789"); // CRC-32 check value 0xCBF43926
        // The chunks "1234", "5678" and "9" are written with indexes 0, 1 and 2, and the file ends
        // up as the nine bytes in order.
        for (int i = 0; i < 3; i++)
        {
            Assert.True(_util.WriteMsiFile(Project("U2", "P2"), bytes.Skip(i * 4).Take(4).ToArray(), i));
        }
        string msi = Path.Combine(_configDir, "U2", "P2.msi");
        Assert.Equal(bytes, File.ReadAllBytes(msi));
        // 3421780262 is 0xCBF43926 in decimal, so the matching CRC passes. One higher fails, and
        // that failed check deletes the file.
        Assert.True(_util.CheckMsiFile(Project("U2", "P2", "3421780262")));
        Assert.False(_util.CheckMsiFile(Project("U2", "P2", "3421780263")));
        Assert.False(File.Exists(msi));
    }

    [Fact]
    public void InstallMsiFile_ReportsStates()
    {
        _util.WriteMsiFile(Project("U3", "P3"), File.ReadAllBytes(Package("U3", "P3")), 0);
        Assert.True(_util.InstallMsiFile(Project("U3", "P3")));
        var states = new List<UpdateState>();
        // GetUpdateProgressState is drained until it returns the empty string; each other result
        // is one UpdateState as XML.
        for (string s; (s = _util.GetUpdateProgressState()) != "";)
        {
            states.Add(UpdateState.FromXmlText(s));
        }
        // The install reports exactly these four ActionStart states, in this order; State is
        // trimmed before comparing.
        Assert.Equal(new[] { "Validating install", "Copying new files", "Registering product", "Publishing product information" },
            states.Select(s => s.State.Trim()));
        Assert.All(states, s => Assert.Equal(UpdateState.StateType.ActionStart, s.Stype));
        Assert.Equal("Büro P3", ProductInstallation.GetRelatedProducts("{U3}").Single().ProductName);

        // Two bytes that are not package text overwrite the file at index 0, and InstallMsiFile
        // then returns false.
        _util.WriteMsiFile(Project("U3", "P3"), new byte[] { 0xD0, 0xCF }, 0); // not a package: refused
        Assert.False(_util.InstallMsiFile(Project("U3", "P3")));
    }

    [Fact]
    public void CleanUpRegistry_DropsProductNoLongerInstalled()
    {
        string package = Package("U4", "P4");
        Installer.InstallProduct(package, "");
        _util.CheckProduct(Project("U4"));
        _util.WriteMsiFile(Project("U4", "P4"), File.ReadAllBytes(package), 0);
        // While the product is installed, CleanUpRegistry returns false and keeps its entry.
        Assert.False(_util.CleanUpRegistry());

        // REMOVE=ALL uninstalls the product. CleanUpRegistry then returns true, drops the U4
        // project and deletes the U4 folder with its package.
        Installer.InstallProduct(package, "REMOVE=ALL");
        Assert.True(_util.CleanUpRegistry());
        Assert.DoesNotContain(UpdateRegistry.Load(true).UpdateProjectSet.UpdateProjects, p => p.ProductUpgradeCode == "U4");
        Assert.False(Directory.Exists(Path.Combine(_configDir, "U4")));
    }

    [Fact]
    public void XmlText_RoundTrip()
    {
        UpdateState st = UpdateState.FromXmlText(new UpdateState(UpdateState.StateType.FilesInUse, "Datei in Gebrauch: Büro.exe", 42).GetXmlText());
        Assert.Equal(new object[] { UpdateState.StateType.FilesInUse, "Datei in Gebrauch: Büro.exe", 42 }, new object[] { st.Stype, st.State, st.Progress });

        var date = new DateTime(2024, 3, 5);
        // FileSize 1L << 33 is 8589934592, beyond int range, so it must survive as a long; the
        // backslash path, ü and IsPatch pass through as well.
        UpdateProject up = UpdateProject.FromXmlText(new UpdateProject("U6", "C:\\Prüfung\\app.exe") { IsPatch = true, FileSize = 1L << 33, InstallDate = date }.GetXmlText());
        Assert.Equal(new object[] { "U6", "C:\\Prüfung\\app.exe", true, 1L << 33, date }, new object[] { up.ProductUpgradeCode, up.CmdLine, up.IsPatch, up.FileSize, up.InstallDate });
    }
}
