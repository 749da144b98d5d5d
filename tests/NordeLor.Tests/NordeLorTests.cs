/*
 * Tests NordeLor's XML objects and office file output. Document and template info are parsed from
 * XML and parsed again from their own GetXmlString. An XMLTable is written as a CSV data source
 * and as a selection-result file. All files go to a temp dir set through Office's static settings.
 */
using System.IO;
using System.Text;
using NordeLor;
using Xunit;

public class NordeLorTests
{
    static Stream Xml(string s) => new MemoryStream(Encoding.UTF8.GetBytes(s));

    /// <summary>
    /// Office.TempDir and LogDir are static, so each test sets them to a fresh random folder before
    /// it writes any file.
    /// </summary>
    static string TempDir()
    {
        string dir = Path.Combine(Path.GetTempPath(), "nordelor-" + Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        Office.TempDir = dir;
        Office.LogDir = dir;
        return dir;
    }

    /// <summary>
    /// Table has search id 42, two columns, two rows and one user variable; the quoted values
    /// exercise escaping in both XML and CSV.
    /// </summary>
    const string Table =
        "<table searchid='42'><meta name='m'><column name='Name' coltype='1'/><column name='City' coltype='1'/></meta>" +
        "<content><row><value val='Ann &quot;A&quot;'/><value val='Oslo'/></row><row><value val='Bob'/><value val='Rome'/></row></content>" +
        "<user-variable name='Sender' value='Eve &quot;E&quot;'/></table>";

    [Fact]
    public void DocumentAndTemplateInfoRoundTrip()
    {
        TempDir();
        DocumentInfo doc = DocumentInfo.GetDocumentInfo(Xml(
            "<document-info title='Offer' docid='D7' document-type='2'><user-variable name='Customer' value='ACME'/></document-info>"));
        Assert.Equal("Offer", doc.Title);
        // Parsing GetXmlString's output must restore DocID, the document type and the user
        // variable.
        DocumentInfo again = DocumentInfo.GetDocumentInfo(Xml(doc.GetXmlString()));
        Assert.Equal("D7", again.DocID);
        Assert.Equal(2, again.DocumentType);
        Assert.Equal("ACME", again.UserVariables[0].GetValue());
        BOXmlReader checking = new BOXmlReader();                       // validation asked, no schema given
        Assert.Equal("document-info", checking.ParseXML(Xml(doc.GetXmlString()), true).DocumentElement.Name);
        Assert.False(checking.WasValidationError());

        TemplateInfo tpl = TemplateInfo.GetTemplateInfo(Xml("<template-info title='Letter' docid='T1'/>"));
        TemplateInfo tpl2 = TemplateInfo.GetTemplateInfo(Xml(tpl.GetXmlString()));
        Assert.Equal("Letter", tpl2.Title);
        Assert.Equal("T1", tpl2.DocID);
    }

    [Fact]
    public void TableWritesDataSourceCsvAndSelectionResult()
    {
        TempDir();
        XMLTable table = XMLTable.GetXMLTable(Xml(Table));
        Assert.Equal(42, table.GetSearchID());
        Assert.Equal("City", table.GetMeta().GetColumns()[1].GetName());

        var office = new OfficeInfo();
        Assert.True(office.PrepareDataSource(table));
        string csv = File.ReadAllText(OfficeInfo.CreateTextDSFilename(42));
        // Each user variable becomes an extra column, with its value repeated in every row. Every
        // field is quoted with inner quotes doubled, so a value holding "A" is written as ""A"".
        // Fields are separated by ';' and lines end in CRLF.
        Assert.Equal("\"Name\";\"City\";\"Sender\"\r\n\"Ann \"\"A\"\"\";\"Oslo\";\"Eve \"\"E\"\"\"\r\n\"Bob\";\"Rome\";\"Eve \"\"E\"\"\"\r\n", csv);
        // RemoveDataSource(42) deletes the file named by CreateTextDSFilename(42).
        Assert.True(office.RemoveDataSource(42));
        Assert.False(File.Exists(OfficeInfo.CreateTextDSFilename(42)));

        // After two calls, the file named by CreateSelFilename(42, 1) holds the table as XML that
        // GetXMLTable reads back row by row.
        Assert.True(office.PrepareSelResult(table));
        Assert.True(office.PrepareSelResult(table));
        XMLTable back = XMLTable.GetXMLTable(File.OpenRead(OfficeInfo.CreateSelFilename(42, 1)));
        Assert.Equal("Bob", back.GetContent().GetRows()[1].GetValues()[0].GetVal());
    }
}
