// Stand-in for Windows Installer (DTF): installed products, kept one a line in a local file
// (path from WINDOWS_INSTALLER_DB, default <temp>/WindowsInstaller/products.tsv).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Microsoft.Deployment.WindowsInstaller
{
    public class ProductInstallation
    {
        // ProductCode, UpgradeCode, ProductName, ProductVersion, Manufacturer, InstallDate (yyyyMMdd)
        internal readonly string[] Fields;

        internal ProductInstallation(params string[] fields)
        {
            Fields = fields;
        }

        public string ProductCode { get { return Fields[0]; } }
        internal string UpgradeCode { get { return Fields[1]; } }
        public string ProductName { get { return Fields[2]; } }
        public Version ProductVersion { get { Version v; return Version.TryParse(Fields[3], out v) ? v : null; } }
        public string Publisher { get { return Fields[4]; } }
        public DateTime InstallDate { get { return DateTime.ParseExact(Fields[5], "yyyyMMdd", CultureInfo.InvariantCulture); } }

        /// <summary>
        /// Finds only products that Installer.InstallProduct wrote to this stub's file, not
        /// products registered with Windows Installer on the machine.
        /// </summary>
        public static IEnumerable<ProductInstallation> GetRelatedProducts(string upgradeCode)
        {
            return All().Where(p => string.Equals(p.UpgradeCode, upgradeCode, StringComparison.OrdinalIgnoreCase));
        }

        private static string DbPath
        {
            get { return Environment.GetEnvironmentVariable("WINDOWS_INSTALLER_DB") ?? Path.Combine(Path.GetTempPath(), "WindowsInstaller", "products.tsv"); }
        }

        internal static List<ProductInstallation> All()
        {
            if (!File.Exists(DbPath))
            {
                return new List<ProductInstallation>();
            }
            return File.ReadAllLines(DbPath).Where(l => l.Length > 0).Select(l => new ProductInstallation(l.Split('\t'))).ToList();
        }

        internal static void Save(IEnumerable<ProductInstallation> products)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(DbPath)));
            File.WriteAllLines(DbPath, products.Select(p => string.Join("\t", p.Fields)));
        }
    }
}
