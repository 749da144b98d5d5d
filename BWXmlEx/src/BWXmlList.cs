/*
 * Holds the child objects for an array-typed tag as one BWXmlObject. Reading takes whatever list
 * the input's GetObjects returns, which may be null, and writing hands that same list to the
 * output's SetObjects.
 */
using System;
using System.Collections.Generic;

namespace BWXmlEx
{
    public class BWXmlList : BWXmlObject
    {
        protected Type ElemType;
        
        protected List<BWXmlObject> Objs;

        public BWXmlList(Type elemType)
        {
            ElemType = elemType;
        }

        public void FromXml(BWXmlInput input)
        {
            Objs = input.GetObjects();
        }

        public List<BWXmlObject> GetObjs()
        {
            return Objs;
        }

        public void ToXml(BWXmlOutput output)
        {
            output.SetObjects(Objs);
        }
    }// class BWXmlList
}// namespace BWXmlEx
