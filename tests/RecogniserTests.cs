using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ESpotterNER;
using Xunit;

// The recognition rules, through the shipped resource database.
public class RecogniserTests
{
    static ESpotter spotter = new ESpotter(Application.StartupPath + "\\ESpotterResources.mdb");

    // each finding as "type|content|position|alias"
    internal static List<string> Found(string[][][] entities)
    {
        List<string> found = new List<string>();
        foreach (string[][] type in entities)
            foreach (string[] entity in type)
                found.Add(string.Join("|", entity));
        return found;
    }

    static List<string> Annotate(string page)
    {
        spotter.Annotator(page, false);
        return Found(spotter.getEntityListwithPosition());
    }

    [Fact]
    public void LexiconTermMovesAProperNounToItsType()
    {
        Assert.Equal(new[] { "Person|Bruno Keller|0|" }, Annotate("Bruno Keller"));
    }

    [Fact]
    public void CapPNPatternMovesAProperNounAndKeepsTheMatchAsAlias()
    {
        Assert.Equal(new[] { "Organization|Northbridge University|3|northbridge university" }, Annotate("at Northbridge University"));
    }

    [Fact]
    public void CapitalisedResearchTermIsSavedAsTheLowerCaseTerm()
    {
        Assert.Equal(new[] { "Research|semantic web|7|Semantic Web" }, Annotate("on the Semantic Web"));
    }

    [Fact]
    public void TagTextIsSkippedAndOffsetsCountFromThePageStart()
    {
        Assert.Equal(new[] { "Person|Sam Porter|22|" }, Annotate("<p title=\"Sam Porter\">Sam Porter</p>"));
    }

    [Fact]
    public void ASecondPageDoesNotCarryTheFirstPagesEntities()
    {
        Annotate("Sam Porter, PhD, 12 March 2005");
        Assert.Empty(Annotate("nothing to find here"));
    }
}
