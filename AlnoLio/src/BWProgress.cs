/*
 * Exposes a WinForms ProgressBar as an XML-configurable control. Each property stores its value
 * and, once the control exists, forwards it to the bar; initElement copies all stored values onto
 * a newly created bar. The cmd_ methods handle commands by reading child nodes of the command
 * element, each falling back to the current value. They assign through the properties, so the bar
 * follows.
 */
using System;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace AlnoLio
{
    public class BWProgress : BWCtrl
    {
        private int _min = 0;
        private int _max = 100;
        private int _val = 0;
        private int _step = 1;
        private ProgressBarStyle _barStyle = ProgressBarStyle.Blocks;

        /// <summary>
        /// The DefaultValue attributes match the field initializers, so XmlSerializer leaves
        /// unchanged values out of serialized XML.
        /// </summary>
        [Category("Misc"), XmlAttribute("min", DataType = "int"),
        DefaultValue(0),
        Description("Minimum value")]
        public int Min
        {
            set
            {
                _min = value;
                // Before the control is created only the field changes; initElement applies it
                // later.
                if (_ctrl != null)
                    getCtrl().Minimum = _min;
            }
            get { return _min; }
        }

        [Category("Misc"), XmlAttribute("max", DataType = "int"),
        DefaultValue(100),
        Description("Maximum value")]
        public int Max
        {
            set
            {
                _max = value;
                if (_ctrl != null)
                    getCtrl().Maximum = _max;
            }
            get { return _max; }
        }

        [Category("Misc"), XmlAttribute("val", DataType = "int"),
        DefaultValue(0),
        Description("Current value")]
        public int Val
        {
            set
            {
                _val = value;
                if (_ctrl != null)
                    getCtrl().Value = _val;
            }
            get { return _val; }
        }


        [Category("Misc"), XmlAttribute("step", DataType = "int"),
        DefaultValue(1),
        Description("Step value")]
        public int Step
        {
            set
            {
                _step = value;
                if (_ctrl != null)
                    getCtrl().Step = _step;
            }
            get { return _step; }
        }

        [Category("Misc"), XmlAttribute("barstyle"),
        DefaultValue(ProgressBarStyle.Blocks),
        Description("Bar style")]
        public ProgressBarStyle BarStyle
        {
            set
            {
                _barStyle = value;
                if (_ctrl != null)
                    getCtrl().Style = _barStyle;
            }
            get { return _barStyle; }
        }

        public BWProgress()
        {

        }

        /// <summary>
        /// Every client mode uses the standard ProgressBar.
        /// </summary>
        public override Type getCtrlType(ClientMode mode)
        {
            return typeof(ProgressBar);
        }

        private ProgressBar getCtrl()
        {
            return (ProgressBar)_ctrl;
        }

        /// <summary>
        /// Minimum and Maximum are set before Value because ProgressBar throws when Value lies
        /// outside that range.
        /// </summary>
        public override void initElement(Control c)
        {
            ProgressBar bar = c as ProgressBar;
            base.initElement(c);
            bar.Minimum = _min;
            bar.Maximum = _max;
            bar.Value = _val;
            bar.Step = _step;
            bar.Style = _barStyle;
        }

        public override void setRawContent(System.Xml.XmlNode nCont)
        {
            // Values below zero, including the -1 fallback, leave the bar unchanged; an accepted
            // value goes to the control only, not to Val.
            int value = XMLUtils.getNumValue(nCont, -1);
            if (value > -1)
                getCtrl().Value = value;
        }

        public void cmd_setValue(System.Xml.XmlNode cmd, System.Xml.XmlNodeList cmdArgs)
        {
            // A missing value node keeps the current value.
            Val = XMLUtils.getNumValue(XMLUtils.selectNode(cmd, "value"), _val);
        }

        public void cmd_setValues(System.Xml.XmlNode cmd, System.Xml.XmlNodeList cmdArgs)
        {
            // The range is set before the value, so a new value that fits only the new range is
            // accepted.
            Min = XMLUtils.getNumValue(XMLUtils.selectNode(cmd, "min"), _min);
            Max = XMLUtils.getNumValue(XMLUtils.selectNode(cmd, "max"), _max);
            Val = XMLUtils.getNumValue(XMLUtils.selectNode(cmd, "value"), _val);
            Step = XMLUtils.getNumValue(XMLUtils.selectNode(cmd, "step"), _step);
            BarStyle = XMLUtils.parseEnumVal<ProgressBarStyle>(XMLUtils.selectNode(cmd, "barstyle"), _barStyle);
        }


        public void cmd_setMinMax(System.Xml.XmlNode cmd, System.Xml.XmlNodeList cmdArgs)
        {
            Min = XMLUtils.getNumValue(XMLUtils.selectNode(cmd, "min"), _min);
            Max = XMLUtils.getNumValue(XMLUtils.selectNode(cmd, "max"), _max);
        }

        public void cmd_setStep(System.Xml.XmlNode cmd, System.Xml.XmlNodeList cmdArgs)
        {
            Step = XMLUtils.getNumValue(XMLUtils.selectNode(cmd, "step"), _step);
        }

        public void cmd_setBarStyle(System.Xml.XmlNode cmd, System.Xml.XmlNodeList cmdArgs)
        {
            BarStyle = XMLUtils.parseEnumVal<ProgressBarStyle>(XMLUtils.selectNode(cmd, "barstyle"), _barStyle);
        }

    }
}
