// Stand-in for Windows Installer (DTF): installs a package, a text file of Property=Value lines
// (ProductCode, UpgradeCode, ProductName, ProductVersion, Manufacturer). Command-line properties
// override them; REMOVE=ALL uninstalls. Progress goes to the external UI handler, products to
// ProductInstallation's file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Deployment.WindowsInstaller
{
    public static class Installer
    {
        private static readonly string[][] InstallActions = {
            new[] { "InstallValidate", "Validating install" }, new[] { "InstallFiles", "Copying new files" },
            new[] { "RegisterProduct", "Registering product" }, new[] { "PublishProduct", "Publishing product information" } };
        private static readonly string[][] RemoveActions = {
            new[] { "InstallValidate", "Validating install" }, new[] { "RemoveFiles", "Removing files" },
            new[] { "UnpublishProduct", "Unpublishing product information" } };

        private static ExternalUIHandler _handler;
        private static InstallLogModes _modes;

        /// <summary>The stand-in has no UI of its own, so every level is silent.</summary>
        public static void SetInternalUI(InstallUIOptions uiOptions)
        {
        }

        /// <summary>
        /// Returns nothing here, while the DTF SetExternalUI returns the handler that was set
        /// before.
        /// </summary>
        public static void SetExternalUI(ExternalUIHandler uiHandler, InstallLogModes messageFilter)
        {
            _handler = uiHandler;
            _modes = messageFilter;
        }

        /// <summary>
        /// Nothing is copied or registered with Windows Installer: the only effects are the
        /// rewritten product list and the messages sent to the handler.
        /// </summary>
        public static void InstallProduct(string packagePath, string commandLine)
        {
            var props = new Dictionary<string, string>();
            if (File.Exists(packagePath))
            {
                foreach (string line in File.ReadAllLines(packagePath).Where(l => l.IndexOf('=') > 0))
                {
                    props[line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
                }
            }
            foreach (Match m in Regex.Matches(commandLine ?? "", "(\\w+)=(\"[^\"]*\"|\\S*)"))
            {
                props[m.Groups[1].Value] = m.Groups[2].Value.Trim('"');
            }
            string code, upgrade, remove;
            if (!props.TryGetValue("ProductCode", out code))
            {
                Fail(1620, "This installation package could not be opened: " + packagePath);
            }
            props.TryGetValue("UpgradeCode", out upgrade);
            bool removing = props.TryGetValue("REMOVE", out remove) && remove == "ALL";
            List<ProductInstallation> products = ProductInstallation.All();
            if (removing && !products.Any(p => p.ProductCode == code))
            {
                Fail(1605, "This action is only valid for products that are currently installed: " + code);
            }
            string[][] actions = removing ? RemoveActions : InstallActions;
            for (int i = 0; i < actions.Length; i++)
            {
                Send(InstallMessage.ActionStart, "Action " + DateTime.Now.ToString("HH:mm:ss") + ": " + actions[i][0] + ". " + actions[i][1]);
                Send(InstallMessage.Progress, "1: 2 2: " + (i + 1) * 100 / actions.Length);
            }
            // a new install replaces the products of its upgrade code (major upgrade)
            products.RemoveAll(p => p.ProductCode == code || (!removing && upgrade != null && p.UpgradeCode == upgrade));
            if (!removing)
            {
                products.Add(new ProductInstallation(code, upgrade ?? "", Prop(props, "ProductName"), Prop(props, "ProductVersion"),
                    Prop(props, "Manufacturer"), DateTime.Today.ToString("yyyyMMdd")));
            }
            ProductInstallation.Save(products);
            Send(InstallMessage.Info, "Product: " + Prop(props, "ProductName") + " -- " + (removing ? "Removal" : "Installation") + " completed successfully.");
        }

        private static string Prop(Dictionary<string, string> props, string name)
        {
            string value;
            return props.TryGetValue(name, out value) ? value : "";
        }

        private static void Fail(int error, string text)
        {
            Send(InstallMessage.Error, text);
            throw new InstallerException(error, text);
        }

        private static void Send(InstallMessage type, string message)
        {
            if (_handler != null && ((int)_modes & (1 << ((int)type >> 24))) != 0)
            {
                // The handler's result is ignored here, whereas Windows Installer stops the
                // installation when the handler answers Cancel.
                _handler(type, message, MessageButtons.OK, MessageIcon.None, MessageDefaultButton.Button1);
            }
        }
    }
}
