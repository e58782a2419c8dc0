/*
 * Tests TestCaseRoot.load against temporary folders built from path and content pairs. The tests
 * cover the tree of groups and items read from meta.xml, each item's steps and their line numbers,
 * and an empty tree when meta.xml is absent or has another root element.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using TestGwd;
using Xunit;

public class ModelTests
{
    static string folder(params string[] files)
    {
        // A random name under the temp folder gives each call a fresh folder.
        string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        // Arguments come in pairs, path then content. Each file's subfolder is created before the
        // file is written.
        for (int i = 0; i < files.Length; i += 2)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, files[i])));
            File.WriteAllText(Path.Combine(dir, files[i]), files[i + 1]);
        }
        return dir;
    }

    [Fact]
    public void LoadBuildsTheTreeWithStepsAndLines()
    {
        string dir = folder(
            "meta.xml", "<meta><group name=\"G\"><item name=\"a.xml\"/><group name=\"New\"/></group>"
                + "<item name=\"c.xml\"/><item name=\"missing.xml\"/></meta>",
            "G/a.xml", "<steps>\n<click n=\"a1\"/>\n\n<click n=\"a2\"/>\n</steps>",
            "c.xml", "<steps><key n=\"c1\"/></steps>");
        TestCaseRoot root = new TestCaseRoot();
        root.load(dir);

        // missing.xml has no file but still appears as an item; later it shows zero steps.
        Assert.Equal(new[] { "G", "c.xml", "missing.xml" }, root.getItems().Select(i => i.getName()));
        TestCaseGroup g = (TestCaseGroup)root.getItems()[0];
        Assert.Equal(new[] { "a.xml", "New" }, g.getItems().Select(i => i.getName()));
        TestCaseItem a = g.getItems()[0];
        Assert.Same(g, a.getParent());
        Assert.Same(root, root.getItems()[1].getParent());
        Assert.Equal(new[] { "<click n=\"a1\" />", "<click n=\"a2\" />" }, a.getList().Select(s => s.ToString()));
        Assert.Equal(new[] { 2, 4 }, a.getList().Select(s => ((IXmlLineInfo)s).LineNumber));
        Assert.Equal(0, root.getItems()[2].getStepCount());
        // Three is the two steps in a.xml plus one in c.xml. The empty group New and missing.xml
        // add none.
        Assert.Equal(3, root.getSteps());
        // The empty group New also gets its own folder under G.
        Assert.True(Directory.Exists(Path.Combine(dir, "G", "New")));
    }

    [Fact]
    public void MissingOrInvalidMetaLeavesTheTreeEmpty()
    {
        TestCaseRoot root = new TestCaseRoot();
        root.load(folder("c.xml", "<steps/>"));
        Assert.Empty(root.getItems());

        root.load(folder("meta.xml", "<tests><item name=\"c.xml\"/></tests>", "c.xml", "<steps/>"));
        // A root other than meta yields no items, even with a valid case file beside it.
        Assert.Empty(root.getItems());
    }
}
