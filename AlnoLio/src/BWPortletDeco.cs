/*
 * Holds the drawing settings for portlet frames and title bars, read from the "Portal" XML
 * configuration and optionally overridden per portlet by a style. setConfig turns configuration
 * values into the DEF_* defaults and raises OnConfigChanged. init then resolves one portlet's
 * brushes, font and sizes from a BWStyle, with those defaults as fallbacks, and derives its
 * minimum height. A shared Default instance is configured through the callback passed with
 * DEF_CFG. The session constructor loads button and title bar images before calling setConfig,
 * because the title bar height depends on them.
 */
using AlnoLio;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;

namespace AlnoLio
{
    /// <summary>
    /// Dekoration für Portlets
    /// </summary>
    public class BWPortletDeco
    {
        /// <summary>
        /// The DEF_* values stay null or zero until setConfig runs; init falls back to them
        /// wherever the style gives no value.
        /// </summary>
        private Brush DEF_TB_BRUSH   = null; // default titlebar brush
        private Brush DEF_FR_BRUSH   = null; // default frame brush
        private Brush DEF_TITLE_BRUSH   = null;  // default title foreground brush
        public Brush DEF_BACKGROUND = null;  // default background for general controls
        public Brush DEF_FOREGROUND = null;  // default foreground for general controls
        public Brush DEF_PORTAL_BACKGROUND = null;  // default background for general controls
        private int DEF_FRAME_WIDTH; // default frame width
        private Font DEF_TITLE_FONT = null;  // default title font
        public int TB_HEIGHT; // titelbar height
        public int DEF_SPLITTER_WIDTH;   // splitter width
        public Brush DEF_SPLITTER_BRUSH;     // splitter color
        public int DEF_PORTLET_SPACE;            // global spacing
        public float DEF_SYS_TRANS_ALPHA;     // overall transparecy for toolstrips

        /// <summary>
        /// das verwendete XML Config Element
        /// </summary>
        internal BWXmlConfig _config = null;

        /// <summary>
        /// brush for titel bar of this portlet 
        /// </summary>
        public Brush bTitleBar = null;
        /// <summary>
        /// brush for frame of this portlet 
        /// </summary>
        public Brush bFrame = null;
        public Brush bTitle = null;
        public Brush bBackground = null;
        public Brush bForeground = null;
        public Font  fTitle = null;

        /// <summary>
        /// Per-portlet values filled by init; minHeight is derived from tbHeight, frameWidth and
        /// DEF_PORTLET_SPACE.
        /// </summary>
        public Pen pFrame;
        public int frameWidth;
        public int tbHeight;
        public int minHeight;

        /// <summary>
        /// Static fields initialize in declaration order, so _fallbackImg is set before the icon
        /// arrays that pass it in.
        /// </summary>
        static Image _fallbackImg = BWImageMap.UnknownImage;
        /// <summary>
        /// The order of names matches the SysIcon enum, so an enum value cast to int indexes this
        /// array and its hover counterpart.
        /// </summary>
        static Image[] SysIcons = BWResourceManager.getResources<Image>(_fallbackImg, "PltClose", "PltMax", "PltMin", "PltRefresh", "PltPerspective");
        static Image[] OverSysIcons = BWResourceManager.getResources<Image>(_fallbackImg, "PltClose_o", "PltMax_o", "PltMin_o", "PltRefresh_o", "PltPerspective_o");
        static Image TBBackImage = BWResourceManager.getResource<Image>("PltTitlebar", null);

        /// <summary>
        /// Declared before DEF_CFG so that _default already exists when the configuration callback
        /// calls setConfig on it.
        /// </summary>
        private static BWPortletDeco _default = new BWPortletDeco();
        public static BWXmlConfig DEF_CFG = BWXmlConfig.getConfig("Portal", false, delegate (BWXmlConfig cfg)
        {
            _default.setConfig(cfg);
        });

        public static BWPortletDeco Default
        {
            get { return _default; }
        }

        public event XmlConfigInitDelegate OnConfigChanged;

        /// <summary>
        /// Instances start with the shared static images; the session constructor replaces them
        /// with images from the data loader.
        /// </summary>
        public Image[] ISysIcons = SysIcons;
        public Image[] IOverSysIcons = OverSysIcons;
        public Image ITBBackImage = TBBackImage;

        /// <summary>
        /// Looks up bw:portlet/bw:toolstrip/bw:button with the given name and returns the requested
        /// attribute; a missing node or attribute, or any exception during the lookup, yields def.
        /// </summary>
        private static string getBtnImgUri(BWXmlConfig cfg, string name, string attr, string def)
        {
            try
            {
                XmlNode n = cfg.DocElement.SelectSingleNode(String.Format("bw:portlet/bw:toolstrip/bw:button[@name='{0}']", name), XMLUtils.BWNSManager);
                if (n != null)
                {
                    XmlAttribute a = n.Attributes[attr];
                    if (a != null)
                        return a.Value;
                }
            }
            catch (Exception)
            {
            }
            return def;
        }
        public BWPortletDeco() { }
        /// <summary>
        /// Images are loaded before setConfig because setConfig sizes the title bar from
        /// ITBBackImage and ISysIcons. Without a data loader the static resource images stay in
        /// place.
        /// </summary>
        public BWPortletDeco(BWSession s, BWXmlConfig cfg)
        {
            BWData loader = s.DataLoader;
            if (loader != null)
            {
                // Each button's src attribute can override the listed path; the static SysIcons
                // array is passed to getImages as the fallback.
                ISysIcons = loader.getImages(
                        new string[] {
                    getBtnImgUri(cfg , "close" , "src" , "portlet/images/PltClose.gif"),
                    getBtnImgUri(cfg , "max"   , "src" , "portlet/images/PltMax.gif"),
                    getBtnImgUri(cfg , "min"   , "src" , "portlet/images/PltMin.gif"),
                    getBtnImgUri(cfg , "fresh" , "src" , "portlet/images/PltRefresh.gif"),
                    getBtnImgUri(cfg , "view"  , "src" , "portlet/images/PltPerspective.gif"),
                        }, SysIcons);

                // Same as above with the hsrc attribute, for the images shown while the pointer is
                // over a button.
                IOverSysIcons = loader.getImages(
                    new string[] {
                    getBtnImgUri(cfg , "close" , "hsrc" , "portlet/images/PltClose_o.gif"),
                    getBtnImgUri(cfg , "max" ,  "hsrc" , "portlet/images/PltMax_o.gif"),
                    getBtnImgUri(cfg , "min"  , "hsrc" , "portlet/images/PltMin_o.gif"),
                    getBtnImgUri(cfg , "fresh", "hsrc" , "portlet/images/PltRefresh_o.gif"),
                    getBtnImgUri(cfg , "view" , "hsrc" , "portlet/images/PltPerspective_o.gif"),
                }, OverSysIcons);

                // The tile image path comes from portlet/titlebar/background/tileimage, with the
                // shared resource image as fallback.
                ITBBackImage = loader.getImage(cfg.getValue("portlet/images/PltTitlebar.gif", new string[] { "portlet", "titlebar", "background", "tileimage" }), TBBackImage);
            }
            setConfig(cfg);
        }

        public void setConfig(BWXmlConfig cfg)
        {
            _config = cfg;
            // Starting height is the title bar image height, or 16 without an image; the icon loop
            // below can only raise it.
            TB_HEIGHT = ITBBackImage != null ? ITBBackImage.Height : 16;
            DEF_FR_BRUSH = new SolidBrush(ColorTranslator.FromHtml(cfg.getValue("#555555", "portlet", "frame", "color")));
            DEF_TITLE_BRUSH = new SolidBrush(ColorTranslator.FromHtml(cfg.getValue("#ffffff", "portlet", "titlebar", "foreground", "color")));
            DEF_FRAME_WIDTH = cfg.getValue(1, "portlet", "frame", "width");
            DEF_TITLE_FONT = BWFontElement.Parse(cfg.getValue("Microsoft Sans Serif,8,Bold", "portlet", "titlebar", "font"), SystemFonts.DefaultFont);
            DEF_SPLITTER_WIDTH = cfg.getValue(3, "portal", "splitbar", "width");
            DEF_PORTLET_SPACE = cfg.getValue(1, "portal", "margin");
            DEF_SPLITTER_BRUSH = BWXmlConfigUtils.getBrush(cfg, Brushes.Transparent, 0, 0, "portal", "splitbar");
            // A configured transparency of 25 gives (100 - 25) / 100 = 0.75; the default 0 gives
            // 1.0. The result is not clamped.
            DEF_SYS_TRANS_ALPHA = (100.0F - cfg.getValue(0, "portlet", "toolstrip", "system", "transparency")) / 100.0F;
            DEF_BACKGROUND = BWXmlConfigUtils.getBrush(cfg, null, 0, 0, "portlet", "background");
            DEF_FOREGROUND = BWXmlConfigUtils.getBrush(cfg, null, 0, 0, "portlet", "foreground");
            DEF_PORTAL_BACKGROUND = BWXmlConfigUtils.getBrush(cfg, null, 0, 0, "portal", "background");

            // Each icon needs 4 pixels of room: an 18-pixel title image with 16-pixel icons gives
            // max(18, 20) = 20.
            foreach (Image img in ISysIcons)
                if (img != null)
                    TB_HEIGHT = Math.Max(TB_HEIGHT, img.Height + 4);

            // A title bar image takes precedence over any configured background brush and is tiled
            // across the bar.
            if (ITBBackImage != null)
            {
                TextureBrush _bTB = new TextureBrush(ITBBackImage);
                _bTB.WrapMode = WrapMode.Tile;
                DEF_TB_BRUSH = _bTB;
            }
            else
            {
                // Built only after TB_HEIGHT is final, since that height is passed to the brush
                // helper.
                DEF_TB_BRUSH = BWXmlConfigUtils.getBrush(cfg, SystemBrushes.MenuBar, 0, TB_HEIGHT, "portlet", "titlebar", "background");
            }
            // Raised last so handlers see every field already updated. The constructor's own
            // setConfig call happens before anyone can subscribe.
            if (OnConfigChanged != null)
                OnConfigChanged(cfg);
        }

        /// <summary>
        /// Must run before a portlet is drawn, as it creates the pen and sets the sizes. An
        /// instance that never received a configuration applies DEF_CFG first.
        /// </summary>
        public void init(BWStyle s)
        {
            if (_config == null)
                setConfig(DEF_CFG);

            StyleUtils.getBrush(s, "framecolor", out bFrame, DEF_FR_BRUSH);
            StyleUtils.getBrush(s, "titlebarcolor", out bTitleBar, DEF_TB_BRUSH);
            StyleUtils.getBrush(s, "titlecolor", out bTitle, DEF_TITLE_BRUSH);
            StyleUtils.getFont(s, "titlefont", out fTitle, DEF_TITLE_FONT);

            // Style values are read as doubles and truncated toward zero by the int cast.
            frameWidth = (int)StyleUtils.getDoubleValue(s, "framewidth", DEF_FRAME_WIDTH);
            tbHeight = (int)StyleUtils.getDoubleValue(s, "titleheight", TB_HEIGHT);

            pFrame = new Pen(bFrame, frameWidth);
            // Inset keeps the frame line inside the portlet bounds, whatever the pen width.
            pFrame.Alignment = PenAlignment.Inset;
            // The title bar is never lower than the title font height plus 2 pixels.
            tbHeight = Math.Max(tbHeight, (int)fTitle.GetHeight() + 2);
            // Example: tbHeight 20, frameWidth 1 and spacing 1 give 20 + 2 + 1 = 23, the height
            // getMinHeight counts for a minimized portlet.
            minHeight = tbHeight + 2 * frameWidth + DEF_PORTLET_SPACE;
        }

        /// <summary>
        /// Values are indices into ISysIcons and IOverSysIcons.
        /// </summary>
        public enum SysIcon
        {
            CLOSE = 0,
            MAX = 1,
            MIN = 2,
            REFRESH = 3,
            PRESPECTIVE = 4
        };
    }
}
