/*
 * Collects the objects read from the children of one XML element and writes them back in sequence;
 * BOXmlReader creates it when a tag is mapped to an array type.
 */
using System;
using System.Collections.Generic;

namespace NordeLor
{
    //==============================================================
    public class BOXmlList : BOXmlObject
    {
        //--------------------------------------------------
        // fields...
        //--------------------------------------------------
        protected System.Type ElemType;
        protected List<BOXmlObject> Objs;

        //--------------------------------------------------
        // methods...
        //--------------------------------------------------

        // CTor...
        public BOXmlList(System.Type elemType)
        {
            this.ElemType = elemType;
        } // c'tor


        // RED...
        public void FromXml(BOXmlInput input)
        {
            // The reader has already made this list's element current, so this yields that
            // element's child objects, or null when it has no element children.
            this.Objs = input.GetObjects();
        } // FromXml()

        // get objects...
        public List<BOXmlObject> GetObjs()
        {
            return this.Objs;
        } // getObjs()


        // WRITE...
        public void ToXml(BOXmlOutput output)
        {
            // Each object writes its own element at the writer's current position, and no element
            // is written for the list itself.
            output.SetObjects(this.Objs);
        } // ToXml()
    } // class BOXmlList
} // namespace NordeLor
