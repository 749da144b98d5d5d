/*
 * Item writes itself through BWXmlOutput and rebuilds itself from BWXmlInput. The test writes a
 * nested Item with BWXmlWriter and maps the "item" element to Item on a BWXmlReader. It then
 * parses the bytes back into an object tree.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using BWXmlEx;
using Xunit;

public class Item : BWXmlObject
{
    public string Name; public int Count; public List<BWXmlObject> Parts;
    /// <summary>
    /// Parts comes from the element's nested objects; for an inner item written with no children it
    /// reads back as null.
    /// </summary>
    public void FromXml(BWXmlInput inp) { Name = inp.GetString("name"); Count = inp.GetInt("count"); Parts = inp.GetObjects(); }
    public void ToXml(BWXmlOutput outp)
    {
        outp.BeginElement("item"); outp.SetAttr("name", Name); outp.SetAttr("count", Count);
        // A null Parts writes no child objects, which is why the inner item reads back with null
        // Parts rather than an empty list.
        if (Parts != null) outp.SetObjects(Parts);
        outp.EndElement();
    }
}

public class BWXmlExTests
{
    [Fact]
    public void WritesObjectsAndReadsThemBack()
    {
        var root = new Item { Name = "box", Count = 2, Parts = new List<BWXmlObject> { new Item { Name = "a", Count = 5 } } };
        var w = new BWXmlWriter();
        root.ToXml(w);
        var ms = new MemoryStream();
        w.ToXml(ms, false);

        var r = new BWXmlReader();
        r.Map("item", typeof(Item));
        Assert.NotNull(r.ParseXML(new MemoryStream(ms.ToArray()), true).DocumentElement);   // validation asked, no schema given
        // SetXML gives the parsed document to the reader, and GetFirstObject builds an Item from
        // the root element through the "item" mapping, children included.
        r.SetXML(r.ParseXML(new MemoryStream(ms.ToArray()), false));
        var back = (Item)r.GetFirstObject();
        Assert.Equal("box", back.Name);
        Assert.Equal(2, back.Count);
        Assert.Equal(5, ((Item)back.Parts[0]).Count);
        Assert.Null(((Item)back.Parts[0]).Parts);
        // Map rejects typeof(string) with an XmlException.
        Assert.Throws<System.Xml.XmlException>(() => r.Map("x", typeof(string)));
    }
}
