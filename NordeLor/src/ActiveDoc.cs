/*
 * Holds the title and an application type code for one document and maps them to and from an
 * "active-doc" XML element with "title" and "apptype" attributes. FromXml reads whatever element
 * the input currently points at. ToXml opens and closes its own element, so it can be nested
 * inside another object's output.
 */
using System;
using NordeLor;

namespace NordeLor
{
    //==============================================================
    public class ActiveDoc : BOXmlObject
    {
        //--------------------------------------------------------------
        // Constructors
        //--------------------------------------------------------------
    
        public ActiveDoc() : this((ActiveDoc)null)
        {
        }

        /// <summary>
        /// Copies the title from the given instance, while the type code keeps its default. A null
        /// argument, as passed by the parameterless constructor, leaves both fields at their
        /// defaults.
        /// </summary>
        public ActiveDoc(ActiveDoc activeDoc)
        {
            if (activeDoc != null)
            {
                this.SetTitle(activeDoc.GetTitle());
            }
        }

        //------------------------------------------------------------
        public string GetTitle()
        {
            return this._strTitle;
        }

        //------------------------------------------------------------
        public void SetTitle(String strTitle)
        {
            this._strTitle = strTitle;
        }

        //------------------------------------------------------------
        public int GetAType()
        {
            return this._nAType;
        }

        //------------------------------------------------------------
        public void SetAType(int nAType)
        {
            this._nAType = nAType;
        }

        //--------------------------------------------------------------
        // RED
        //--------------------------------------------------------------
        public void FromXml(BOXmlInput inp)
        {
            // With BOXmlReader a missing title reads as null and a missing apptype reads as 0,
            // which replaces the field's initial AppType.UNKNOWN value.
            this._strTitle = inp.GetString("title");
            this._nAType = inp.GetInt("apptype");
        }

        //--------------------------------------------------------------
        // Properties
        //--------------------------------------------------------------
        protected string _strTitle;

        //---------------------------------
        // WRITE
        //---------------------------------
        public void ToXml(BOXmlOutput outp)
        {
            outp.BeginElement("active-doc");
            // BOXmlWriter writes no attribute for a null title, so reading it back yields null
            // again.
            outp.SetAttr("title", this._strTitle);
            outp.SetAttr("apptype", this._nAType);
            outp.EndElement();
        }

        //-------------------------------------------------------------
        protected int _nAType = (int)AppType.UNKNOWN;
    } // class ActiveDoc
} // namespace NordeLor
