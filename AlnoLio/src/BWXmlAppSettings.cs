/*
 * Keeps one shared settings document with a dialog's bounds, window state and version under the
 * "dialog" element. Each value is read through the base class's typed getValue with a default from
 * the caller and written through setValue. storeView records a form's bounds and state together
 * and then saves. The single setters only change the document in memory until something calls
 * save.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace AlnoLio
{
    /// <summary>
    /// Per-user window placement settings, stored through the user config under the name
    /// "QuadaTecApp_Settings".
    /// </summary>
    public class BWXmlAppSettings : BWXmlUserConfig
    {
        private static BWXmlAppSettings _instance;

        /// <summary>
        /// Created on first read and returned unchanged on every later read.
        /// </summary>
        public static BWXmlAppSettings Default
        {
            get
            {
                if (_instance == null)
                    _instance = new BWXmlAppSettings();
                return _instance;
            }
        }

        #region Con- and Destructors
        /// <summary>
        /// The base class gets the document name. Assigning through the indexer replaces any config
        /// already registered under that key instead of throwing on a duplicate.
        /// </summary>
        public BWXmlAppSettings()
            : base("QuadaTecApp_Settings")
        {
            // Menu items bound to "QuadaTecApp.Settings@path" (BWCheckMenuItem) read and write this
            // document, so their values are saved with the rest.
            BWXmlConfig.AllConfigs["QuadaTecApp_Settings"] = new BWXmlConfig(DocElement);
        }
        #endregion

        #region Daily Use

        /// <summary>
        /// Bounds and state are written together so a later restore can apply both. save runs last
        /// so both values reach storage in one write.
        /// </summary>
        public void storeView(Form f)
        {
            setValue(f.Bounds, "dialog", "bounds");
            setViewState(f.WindowState);
            save();
        }

        public void setViewBounds(Rectangle r)
        {
            setValue(r, "dialog", "bounds");
        }

        public Rectangle getViewBounds(Rectangle def)
        {
            return getValue<Rectangle>(def, "dialog", "bounds");
        }

        public FormWindowState getViewState(FormWindowState def)
        {
            return getValue<FormWindowState>(def, "dialog", "state");
        }

        public void setViewState(FormWindowState state)
        {
            setValue(state, "dialog", "state");
        }

        /// <summary>
        /// A missing version entry yields the text "0.0", which becomes Version 0.0. Stored text
        /// that is not a valid version string makes the Version constructor throw.
        /// </summary>
        public Version getViewVersion()
        {
            return new Version(getValue("0.0", "dialog", "version"));
        }

        public void setViewVersion(Version v)
        {
            setValue(v, "dialog", "version");
        }
        #endregion
    }// eoc
}
