/*
 * Carries five free-form string values and maps them to the attributes custom1 to custom5 of a
 * "custom-info" element. A copy constructor duplicates another instance. How BOXmlReader and
 * BOXmlWriter treat null and empty strings decides which values survive a round trip through
 * FromXml and ToXml.
 */
using System;
using NordeLor;

namespace NordeLor
{
    //==============================================================
    public class CustomInfo : BOXmlObject
    {
        //--------------------------------------------------------------
        // Constructors
        //--------------------------------------------------------------

        public CustomInfo() : this((CustomInfo)null)
        {
        }
    
        /// <summary>
        /// Copies all five values by reference, and because strings are immutable the copy is
        /// independent. A null source, as from the parameterless constructor, leaves every value at
        /// "".
        /// </summary>
        public CustomInfo(CustomInfo customInfo)
        {
            if (customInfo != null)
            {
                this.SetCustom1(customInfo.GetCustom1());
                this.SetCustom2(customInfo.GetCustom2());
                this.SetCustom3(customInfo.GetCustom3());
                this.SetCustom4(customInfo.GetCustom4());
                this.SetCustom5(customInfo.GetCustom5());
            }
        }

        //------------------------------------------------------------
        public string GetCustom1()
        {
            return this._custom1;
        }

        //------------------------------------------------------------
        public void SetCustom1(String custom1)
        {
            // Setting null makes ToXml leave custom1 out.
            this._custom1 = custom1;
        }

        //------------------------------------------------------------
        public string GetCustom2()
        {
            return this._custom2;
        }

        //------------------------------------------------------------
        public void SetCustom2(String custom2)
        {
            this._custom2 = custom2;
        }

        //------------------------------------------------------------
        public string GetCustom3()
        {
            return this._custom3;
        }

        //------------------------------------------------------------
        public void SetCustom3(String custom3)
        {
            this._custom3 = custom3;
        }

        //------------------------------------------------------------
        public string GetCustom4()
        {
            return this._custom4;
        }

        //------------------------------------------------------------
        public void SetCustom4(String custom4)
        {
            this._custom4 = custom4;
        }

        //------------------------------------------------------------
        public string GetCustom5()
        {
            return this._custom5;
        }

        //------------------------------------------------------------
        public void SetCustom5(String custom5)
        {
            this._custom5 = custom5;
        }

        //--------------------------------------------------------------
        // RED
        //--------------------------------------------------------------
        public void FromXml(BOXmlInput inp)
        {
            // An absent attribute reads as null and replaces the "" default, while an attribute
            // that is present with an empty value reads as "".
            this._custom1   = inp.GetString("custom1");
            this._custom2   = inp.GetString("custom2");
            this._custom3   = inp.GetString("custom3");
            this._custom4   = inp.GetString("custom4");
            this._custom5   = inp.GetString("custom5");
        }

        //--------------------------------------------------------------
        // Properties
        //--------------------------------------------------------------
        protected string _custom1 = "";
        protected string _custom2 = "";
        protected string _custom3 = "";
        protected string _custom4 = "";
        protected string _custom5 = "";

        //---------------------------------
        // WRITE
        //---------------------------------
        public void ToXml(BOXmlOutput outp)
        {
            outp.BeginElement("custom-info");
            // BOXmlWriter writes "" as an empty attribute but skips null, so a value that was null
            // after reading stays absent when written again.
            outp.SetAttr("custom1",    this._custom1);
            outp.SetAttr("custom2",    this._custom2);
            outp.SetAttr("custom3",    this._custom3);
            outp.SetAttr("custom4",    this._custom4);
            outp.SetAttr("custom5",    this._custom5);
            outp.EndElement();
        }

    } // class CustomInfo
} // namespace NordeLor
