/*
 * Checks both ends of the processing path. Form1.Process turns page rows into per-page entity
 * lists using the shipped recogniser database. ResultXml.WriteXml turns such lists into one XML
 * file. Page rows are four strings; entity rows are type, content, position and alias, read back
 * as strings through RecogniserTests.Found.
 */
using System.Collections;
using System.IO;
using System.Xml;
using TableEditor;
using Xunit;

public class ProcessTests
{
    [Fact]
    public void ProcessRecognisesEachPageThroughTheShippedDatabase()
    {
        // Only the third string, the page text, feeds recognition, and positions are character
        // offsets into it, so the person starts at 3, just after "<p>", and the research term at
        // 23.
        string[][] pages = {
            new string[] { "a.html", "a.html", "<p>Sam Porter works on data mining.</p>", "7" },
            new string[] { "b.txt", "b.txt", "Example Lab, 12 March 2005", "5" } };

        string[][][][] result;
        using (Form1 form = new Form1())
            result = form.Process(pages);

        Assert.Equal(new[] { "Person|Sam Porter|3|", "Research|data mining|23|" }, RecogniserTests.Found(result[0]));
        Assert.Equal(new[] { "Organization|Example Lab|0|", "Date|12 March 2005|13|" }, RecogniserTests.Found(result[1]));
    }

    [Fact]
    public void WriteXmlFollowsTheDocumentMapAndNamesOtherTypesByThemselves()
    {
        string[][] pages = {
            new string[] { "a.html", "dir/a.html", "", "7" },
            new string[] { "b.txt", "dir/b.txt", "", "3" } };
        // The first row has a null entity list and the second has two type groups; with the
        // indices swapped in docs, the second row's entities land under Document 0.
        string[][][][] entities = {
            null,
            new string[][][] {
                new string[][] { new string[] { "PN", "Alvoria Hall", "2", " " } },
                new string[][] { new string[] { "Name", "Sam Porter", "0", "sam" } } } };
        Hashtable docs = new Hashtable();
        docs.Add(0, 1);
        docs.Add(1, 0);
        string file = Path.GetTempFileName();

        new ResultXml().WriteXml(file, pages, entities, "10", docs);

        XmlDocument xml = new XmlDocument();
        xml.Load(file);
        XmlElement root = xml.DocumentElement;
        Assert.Equal("10", root.GetAttribute("corpusSize"));
        // A type with no mapped element name is written under its own name in lower case, PN as
        // pn, and a single-space alias writes no alias attribute, while Name becomes
        // mentions-person and keeps its alias.
        XmlElement pn = (XmlElement)root.SelectSingleNode("Document[@id='0']/pn/instance");
        Assert.Equal("Alvoria Hall", pn.GetAttribute("content"));
        Assert.False(pn.HasAttribute("alias"));
        Assert.Equal("sam", root.SelectSingleNode("Document[@id='0']/mentions-person/instance/@alias").Value);
        XmlNode second = root.SelectSingleNode("Document[@id='1']");
        Assert.Equal("dir/b.txt", second["has-directory"].InnerText);
        // With no entity list behind it, this Document holds only its three fixed children.
        Assert.Equal(3, second.ChildNodes.Count);
    }
}
