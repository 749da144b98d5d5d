/*
 * Maps key combinations declared in XML to methods run on a control, through two paths. applyTo
 * subscribes to one control's KeyDown with global set to false, so any declared key can match. The
 * form-wide path, BWKeyHook, calls process with global set to true, so only keys marked global
 * match. In both paths the first key whose code equals the key data wins. Its method is parsed and
 * handed to the control, and the key press is marked handled and suppressed.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;


namespace AlnoLio
{
    #region BWKeyCollection
    [XmlType(Namespace = BWXmlNamespace.EXTENDED_HTML)]
    public class BWKeyCollection
    {

        [XmlElement("key", Namespace = BWXmlNamespace.EXTENDED_HTML)]
        public BWKey[] keys;

        /// <summary>
        /// Handles key-down on this control only; the form-wide key-down path (BWKeyHook) runs first
        /// and a key it handles does not reach the control.
        /// </summary>
        public void applyTo(Control cc)
        {
            cc.KeyDown += new KeyEventHandler(cc_Key);
        }

        private void cc_Key(object sender, KeyEventArgs e)
        {
            // The BWCtrl comes from the sender's Tag; without one, process finds nothing and the
            // key passes through.
            BWCtrl c = sender is Control ? ((Control)sender).Tag as BWCtrl : null;
            if (process(this, c, e.KeyData, false))
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        }

        public static bool process(BWCtrl bc, KeyEventArgs e)
        {
            return process(bc._keys, bc, e.KeyData, true);
        }

        public static bool process(BWKeyCollection col, BWCtrl bc, Keys keyData, bool global)
        {
            if (col != null && bc != null)
            {
                foreach (BWKey k in col.keys)
                {
                    if (k.matches(keyData, global))
                    {
                        return k.process(bc);
                    }
                }
            }
            return false;
        }
    }
    #endregion
    #region BWKey
    [XmlType(Namespace = BWXmlNamespace.EXTENDED_HTML)]
    public class BWKey
    {
        private Keys _code = Keys.None;


        [XmlAttribute("name")]
        public string Name {
            // Combined key flags are shown with "+" in place of the ", " separator of the enum
            // text; the setter parses accelerator text into the stored code.
            get { return _code.ToString().Replace(", ", "+"); }
            set { _code = BWAccel.parseAccel(value); } }

        [XmlAttribute]
        public string method;
        [XmlAttribute("type")]
        public string type;
        [XmlAttribute("global", DataType = "boolean")]
        public bool _global;


        /// <summary>
        /// Global lookups ignore keys not marked global; otherwise the full key data, modifiers
        /// included, must equal the stored code.
        /// </summary>
        public bool matches(Keys code, bool global)
        {
            if (global && !_global)
                return false;
            return _code.Equals(code);
        }

        /// <summary>
        /// An explicit type attribute overrides the type set by parsing. The result is always true,
        /// so a matching key is always consumed.
        /// </summary>
        public bool process(BWCtrl bc)
        {
            BWMethod md = BWMethod.parse(method, this, bc);
            if (type != null) { md.SType = type; }
            bc.processMethod(md);
            return true;
        }
    }
    #endregion
}
