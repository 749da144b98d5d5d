/*
 * Holds process-wide UI settings read from the Subsys section of an XML configuration. Settings
 * used often are copied into static fields by the callback given to getConfig, which also writes
 * the browser emulation registry entry. The remaining settings are properties that query the
 * configuration on every read, each with its own default. Layout and font scaling combine a user
 * factor, the device DPI factor measured by initDeviceScale, and a configured font adjustment.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;

namespace AlnoLio
{
    #region Subsys

    public class BWSubsys
    {
        /// <summary>
        /// Control Double Buffering
        /// </summary>
        public static Boolean DOUBLE_BUFFERED;
        public static Boolean NATIVE_SIZE_PATCH;

        /// <summary>
        /// GUI Updating
        /// </summary>
        public static Boolean USE_DEFER_UPDATE;
        public static Boolean USE_GUI_STATE;

        #region Config
        /// <summary>
        /// The callback fills the static flags and factors from the configuration, using the first
        /// argument of each getValue as the default, and then writes the browser emulation entry.
        /// If it runs while this initializer executes, any field it sets must not get an
        /// initializer of its own, because that initializer would run later in textual order and
        /// overwrite the value.
        /// </summary>
        public static BWXmlConfig
            Default = BWXmlConfig.getConfig("Subsys", false, c =>
            {
                DOUBLE_BUFFERED = c.getValue<bool>(false, "system", "buffered");
                NATIVE_SIZE_PATCH = c.getValue<bool>(false, "system", "sizepatch");

                USE_DEFER_UPDATE = c.getValue<bool>(true, "system", "usedeferupdate");
                USE_GUI_STATE = c.getValue<bool>(true, "system", "useguistate");

                LAYOUT_UNIT = c.getValue<string>("pixel", "system", "layout", "unit");
                FONT_ADJUST_FACTOR = c.getValue<float>(1.0f, "system", "layout", "fontadjust");

                USE_LABEL_FOCUS = c.getValue<bool>(true, "wdginit", "label", "focusrect");

                BROWSER_EMULATION = c.getValue<int>(0, "wdginit", "browser", "version");

                EXCLUDE_RO_TAB = c.getValue<bool>(false, "system", "tabbing", "excludereadonly");

                applyBrowserEmulation();
            });
        #endregion

        #region Layouting

        /// <summary>
        /// Both start at 1; the device factor is replaced by initDeviceScale.
        /// </summary>
        public static float
            USER_SCALE_FACTOR = 1f,                 // wish of the user (from Settings, etc.)
            DEVICE_SCALE_FACTOR = 1f;               // native device DPI factor
        public static float
            FONT_ADJUST_FACTOR;                     // font factor (user or?), set from the config above (1 by default)

        /// <summary>
        /// The device DPI is not part of font scaling: a user factor of 1.25 and a font adjustment
        /// of 0.8 give 1.0.
        /// </summary>
        public static float
            FontScale { get { return USER_SCALE_FACTOR * FONT_ADJUST_FACTOR; } }

        /// <summary>
        /// 144 DPI gives a device factor of 1.5, so with a user factor of 1 layouts scale by 1.5.
        /// </summary>
        public static float
            LayoutScale { get { return USER_SCALE_FACTOR * DEVICE_SCALE_FACTOR; } }

        public static String
            LAYOUT_UNIT;

        #endregion

        #region Specials

        public static bool
            UsePopupBlending {
            // Only the presence of the element counts; its content, even "false", does not turn
            // this off.
            get { return Default.hasElement("system", "popupblending"); }
        }
        public static bool
            UseBusyClick
        {
            get { return Default.getValue<bool>(false, "system", "usebusyclick"); }
        }
        public static bool
            VerifyPopupOwner
        {
            get { return Default.getValue<bool>(false, "system", "verifypopupowner"); }
        }
        public static bool
            UseZorderModality
        {
            get { return Default.getValue<bool>(false, "system", "usezordermodality"); }
        }
        #endregion

        #region Method

        #region Deviceskalierung ermitteln
        public static void initDeviceScale(Control c)
        {
            using (Graphics g = c.CreateGraphics())
            {
                // Compares horizontal DPI with the 96 DPI baseline, so 120 DPI gives 1.25;
                // vertical DPI is not considered.
                DEVICE_SCALE_FACTOR = g.DpiX / 96;
                g.Dispose();
            }
        }
        #endregion

        public static Boolean
            CatchScriptWindows {
            get { return Default.getValue<bool>(false, "wdginit", "browser", "catchscriptwindows"); }
        }
        public static Boolean
            SuppressScriptErrors {
            get { return Default.getValue<bool>(false, "wdginit", "browser", "suppressscripterrors"); }
        }

        #region BWToolTip
        /// <summary>
        /// Tooltip settings are read from the browser section on each access. Expose delay, dispose
        /// delay, width and distance default to 1000, 5000, 200 and 10; the font defaults to the
        /// system icon title font, and the colors to black on white.
        /// </summary>
        public static Boolean
            UseBToolTips {
            get { return Default.getValue<bool>(false, "wdginit", "browser", "bttusetooltips"); }
        }
        public static Int32
            BToolTipsExposeDelay {
            get { return Default.getValue<int>(1000, "wdginit", "browser", "bttexposedelay"); }
        }
        public static Int32
            BToolTipsDisposeDelay {
            get { return Default.getValue<int>(5000, "wdginit", "browser", "bttdisposedelay"); }
        }
        public static Int32
            BToolTipsPreferredWidth {
            get { return Default.getValue<int>(200, "wdginit", "browser", "bttpreferredwidth"); }
        }
        public static Int32
            BToolTipsDisposeDistance {
            get { return Default.getValue<int>(10, "wdginit", "browser", "bttdisposedistance"); }
        }
        public static Font
            BToolTipsFont {
            get { return Default.getValue<Font>(SystemFonts.IconTitleFont, "wdginit", "browser", "bttfont"); }
        }
        public static Color
            BToolTipsForeground {
            get { return Default.getColor(Color.Black, "wdginit", "browser", "bttforeground"); }
        }
        public static Color
            BToolTipsBackground {
            get { return Default.getColor(Color.White, "wdginit", "browser", "bttbackground"); }
        }
        #endregion
        public static Boolean
            UseNavigateBusy {
            get { return Default.getValue<bool>(false, "wdginit", "browser", "usenavbusy"); }
        }
       
        #region IE well-being
        /// <summary>
        /// IE Zoom factor, default -1
        /// </summary>
        public static Int32
            IeZoomFactor {
            // -1 when no zoom is configured; the setter writes back to the same configuration
            // entry read here.
            get { return Default.getValue<int>(-1, "wdginit", "browser", "zoomfactor"); }
            set { Default.setValue(value, "wdginit", "browser", "zoomfactor"); }
        }
        #endregion

        #region Compund
        public static Color
            CompoundBackgroundColor { get { return Default.getColor(Color.Transparent, "wdginit", "compound", "backgroundcolor"); } }
        #endregion
        #endregion

        /// <summary>
        /// These three are filled by the config callback: label focus rectangles default to on,
        /// excluding read-only controls from tabbing defaults to off, and an emulation value of 0
        /// means off.
        /// </summary>
        public static bool USE_LABEL_FOCUS;

        public static bool EXCLUDE_RO_TAB;

        public static int BROWSER_EMULATION;
        #region Emulation
        /// <summary>
        /// Walks a backslash-separated path below store, opening each level for writing and
        /// creating it when missing, and returns the deepest key.
        /// </summary>
        private static RegistryKey recursiveCreateFolders(RegistryKey store, string path)
        {
            RegistryKey root = store;
            string[] dirs = path.Split(new char[] { '\\' });
            for (int i = 0; i < dirs.Length; i++)
            {
                RegistryKey subKey = root.OpenSubKey(dirs[i], true);
                if (subKey == null)
                {
                    subKey = root.CreateSubKey(dirs[i]);
                }
                root = subKey;
            }
            return root;
        }

        public static Boolean applyBrowserEmulation()
        {
            // 0, the default, means no emulation entry is written and false is returned.
            if (BROWSER_EMULATION == 0)
                return false;
            // The entry is named after the executable's file name without its directory, taken
            // from the first command-line argument, so a path ending in app.exe gives "app.exe".
            String exeName = Environment.GetCommandLineArgs()[0];
            String myExe = Path.GetFileName(exeName);


            RegistryKey key = recursiveCreateFolders(Registry.CurrentUser, @"SOFTWARE\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION");
            if (key != null)
            {
                // Writes the configured number as a DWORD under the current user's
                // FEATURE_BROWSER_EMULATION key, which the Internet Explorer WebBrowser control
                // reads per executable name.
                key.SetValue(myExe, BROWSER_EMULATION, RegistryValueKind.DWord);
                key.Close();
                return true;
            }
            return false;
        }
        #endregion

        #region PopupBlending exclusion
        public static Boolean isInvalidPopupOwner(String id)
        {
            // Semicolon-separated list of owner ids; an empty or missing list means no owner is
            // excluded.
            String nlist = Default.getValue<String>(String.Empty, "system", "excludepopupowner");
            if (!String.IsNullOrEmpty(nlist))
            {
                // Entries are compared ignoring case but are not trimmed, so in "main; popup" the
                // second entry is " popup" and does not match "popup".
                return Array.Exists(nlist.Split(new char[] {';'}), nn => nn.Equals(id, StringComparison.CurrentCultureIgnoreCase));
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Super tight version
        /// </summary>
        public static String CustomID
        {
            // Falls back to a fixed name when no customid is configured.
            get { return Default.getValue<string>("SmartClient", "system", "customid"); }
        }

        /// <summary>
        /// For priority states during server transaction
        /// </summary>
        public static Boolean StatefulUI
        {
            get { return Default.getValue<bool>(false, "system", "statefului"); }
        }
    }

    #endregion
}
