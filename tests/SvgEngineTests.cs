/*
 * Loads one small SVG document from a string and checks the engine's lookups, hit tests,
 * visibility and phrase lookups against it. Each test calls LoadDocument for a fresh resource, so
 * a panel moved or hidden in one test does not affect the others. The document holds two nodes
 * named Icon, a bare group at the top and a rect two groups down, so Find is exercised with a type
 * filter. The panel's translate and scale set the numbers the hit tests expect.
 */
using SyraDex;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules the SVG menus rest on: finding nodes in a loaded document, hit tests through
/// transforms, visibility through parents, and phrases in the chosen language.
/// </summary>
public class SvgEngineTests
{
    /// <summary>
    /// The rect's x range 10..30 becomes 15..35 after its own translate(5,0), then 30..70 under
    /// scale(2), then 130..170 after translate(100,50); y 10..20 goes 20..40 and then 70..90.
    /// </summary>
    const string Document =
        "<svg xmlns='http://www.w3.org/2000/svg' width='2048' height='1536'>" +
        "  <g id='Icon'/>" +
        "  <g id='Panel' transform='translate(100,50) scale(2)'>" +
        "    <g id='Row'>" +
        "      <rect id='Icon' x='10' y='10' width='20' height='10' transform='translate(5,0)'/>" +
        "      <text id='Label' x='0' y='0'>Hello</text>" +
        "    </g>" +
        "  </g>" +
        "</svg>";

    /// <summary>
    /// Counts how often Render reaches it, so a test can tell whether drawing a hidden parent
    /// skipped this child.
    /// </summary>
    class CountingEntity : SVGEntity
    {
        public int m_Renders;

        public override void Render()
        {
            // The base rendering still runs; the counter goes up only when Render is actually
            // called on this node.
            base.Render();
            m_Renders++;
        }
    }

    /// <summary>
    /// Asserting the load here makes a parse failure fail at the load, not later in a lookup.
    /// </summary>
    static SVGResource LoadDocument()
    {
        SVGResource resource = new SVGResource();
        Assert.True(resource.LoadFromData(Document));
        return resource;
    }

    [Fact]
    public void FindMatchesNameAndTypeThroughNestedGroups()
    {
        SVGResource resource = LoadDocument();
        SVGEntity root = resource.GetHierarchy().GetRoot();

        // The first node named Icon is a group; asking for a panel skips it and goes down two groups.
        Assert.IsNotType<SVGPanel>(root.Find(root, "Icon", typeof(SVGEntity)));
        // With the SVGPanel filter, the group named Icon is passed over and the rect under Panel
        // and Row is returned.
        Assert.IsType<SVGPanel>(root.Find(root, "Icon", typeof(SVGPanel)));
        Assert.Equal("Hello", resource.FindText("Label").GetText());
        // A name that exists under another type gives null from the typed finders rather than the
        // other node.
        Assert.Null(resource.FindText("Icon"));
        Assert.Null(resource.FindImage("Label"));
        Assert.Null(resource.Find("Missing"));

        // A search rooted below the document finds only what is under that root.
        SVGEntity row = resource.Find("Row");
        // A search rooted at Row and the resource-wide FindText return the very same node.
        Assert.Same(resource.FindText("Label"), row.Find(row, "Label", typeof(SVGText)));
        // Panel is Row's parent, and a rooted search does not look upward.
        Assert.Null(row.Find(row, "Panel", typeof(SVGEntity)));

        // Copies of a template's children are found under the copy, not the template.
        SVGEntity copy = new SVGEntity();
        // The copy receives Panel's children, Row and everything under it; NotSame below shows
        // these are new nodes that keep the text.
        copy.CopyChildren(resource.Find("Panel"));
        root.AddChild(copy);
        SVGText copiedLabel = copy.Find(copy, "Label", typeof(SVGText)) as SVGText;
        Assert.NotSame(resource.FindText("Label"), copiedLabel);
        Assert.Equal("Hello", copiedLabel.GetText());
    }

    [Fact]
    public void HitTestFollowsPositionScaleAndParentTransforms()
    {
        SVGResource resource = LoadDocument();
        SVGEntity panel = resource.Find("Panel");
        SVGEntity icon = panel.Find(panel, "Icon", typeof(SVGPanel));

        // The rect spans x 130..170, y 70..90: translate(100,50), scale 2, then its own offset of 5.
        Assert.True(icon.HitTest(new Vector2(150, 80)));
        // x 125 lies left of 130 and y 65 lies above 70, so both points miss.
        Assert.False(icon.HitTest(new Vector2(125, 80)));
        Assert.False(icon.HitTest(new Vector2(150, 65)));
        // Panel's own hit test succeeds at 165,85, a point inside the rect.
        Assert.True(panel.HitTest(new Vector2(165, 85)));

        // With Panel at the origin only scale(2) remains, so the rect spans 30..70 by 20..40:
        // 150,80 misses and 50,30 hits.
        panel.SetPosition(Vector2.zero);
        Assert.False(icon.HitTest(new Vector2(150, 80)));
        Assert.True(icon.HitTest(new Vector2(50, 30)));

        // After scaling the icon by 0.5, GetBounds reports 20..40 by 10..20, which holds 30,15 but
        // not 50,30.
        icon.SetScale(0.5f);
        Assert.False(icon.HitTest(new Vector2(50, 30)));
        Assert.True(icon.HitTest(new Vector2(30, 15)));

        Vector2 min;
        Vector2 max;
        icon.GetBounds(out min, out max);
        Assert.Equal(new Vector2(20, 10), min);
        Assert.Equal(new Vector2(40, 20), max);
    }

    [Fact]
    public void HiddenParentHidesItsChildren()
    {
        SVGResource resource = LoadDocument();
        SVGEntity panel = resource.Find("Panel");
        SVGEntity icon = panel.Find(panel, "Icon", typeof(SVGPanel));
        CountingEntity counter = new CountingEntity();
        resource.Find("Row").AddChild(counter);

        // Hiding Panel stops Render before it reaches the counter under Row, and the icon reports
        // itself invisible and unhittable although its own flag was never changed.
        panel.SetVisible(false);
        resource.GetHierarchy().Render();
        Assert.False(icon.IsVisible());
        Assert.False(icon.HitTest(new Vector2(150, 80)));
        Assert.Equal(0, counter.m_Renders);

        panel.SetVisible(true);
        // After Panel is shown again, one render reaches the counter once, and the icon hits again
        // at 150,80.
        resource.GetHierarchy().Render();
        Assert.True(icon.IsVisible());
        Assert.True(icon.HitTest(new Vector2(150, 80)));
        Assert.Equal(1, counter.m_Renders);
    }

    [Fact]
    public void PhraseMissingFromChosenLanguageFallsBackToEnglish()
    {
        DictionaryResource dictionary = new DictionaryResource();
        Assert.True(dictionary.Load("Database/Dictionary"));

        dictionary.SetLanguage("french");
        Assert.Equal("Oui", dictionary.GetPhrase("Yes"));
        // The French table has no HUDDAY entry, so the English text comes back with its format
        // placeholders untouched.
        Assert.Equal("DAY {0}/{1}", dictionary.GetPhrase("HUDDAY"));
        // A key found in neither language gives null.
        Assert.Null(dictionary.GetPhrase("NoSuchPhrase"));

        dictionary.SetLanguage("english");
        Assert.Equal("Yes", dictionary.GetPhrase("Yes"));
    }
}
