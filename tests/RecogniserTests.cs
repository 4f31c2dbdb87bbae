/*
 * Runs the recogniser on short pages and compares its findings, flattened to strings, with the
 * expected type, text, offset and alias. Most tests share one recogniser on the shipped database,
 * so one page's results must not carry into the next. Others copy the database to a temp file, add
 * Lexicon or Pattern rows through SQLite, and build a recogniser on the copy. Annotator must run
 * before getEntityListwithPosition, which reads what the last call found.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using ESpotterNER;
using Mono.Data.Sqlite;
using Xunit;

// The recognition rules, through the shipped resource database.
public class RecogniserTests
{
    static ESpotter spotter = new ESpotter(Application.StartupPath + "\\ESpotterResources.mdb");

    // each finding as "type|content|position|alias"
    internal static List<string> Found(string[][][] entities)
    {
        // Groups are read in their returned order, so expected lists depend on type order as well
        // as order within a type; an empty alias still leaves the trailing '|'.
        List<string> found = new List<string>();
        foreach (string[][] type in entities)
            foreach (string[] entity in type)
                found.Add(string.Join("|", entity));
        return found;
    }

    static List<string> Annotate(string page)
    {
        return Annotate(spotter, page);
    }

    static List<string> Annotate(ESpotter spotter, string page)
    {
        spotter.Annotator(page, false);
        return Found(spotter.getEntityListwithPosition());
    }

    // a recogniser reading a copy of the shipped database with more rows
    static ESpotter SpotterWith(string sql)
    {
        string file = Path.GetTempFileName();
        // Overwrite is needed because GetTempFileName has already created an empty file at that
        // path.
        File.Copy(Application.StartupPath + "/ESpotterResources.mdb", file, true);
        using (SqliteConnection db = new SqliteConnection("Data Source=" + file))
        {
            db.Open();
            new SqliteCommand(sql, db).ExecuteNonQuery();
        }
        return new ESpotter(file);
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
    public void AProperNounThatStaysAProperNounIsLookedAtOnce()
    {
        // Both the lexicon row and the pattern match each hall and the type stays PN; the
        // ten-second wait turns a loop that keeps revisiting it into a failure rather than a hang,
        // and the later hall is expected first.
        ESpotter halls = SpotterWith("INSERT INTO Lexicon (TermVa, TypeVa, CapPN) VALUES ('baker hall', 'PN', 1);" +
            "INSERT INTO Pattern (PatternVa, TypeVa, CapPN) VALUES ('\\w+ hall', 'PN', 1);");
        Task<List<string>> run = Task.Run(() => Annotate(halls, "Baker Hall, Carter Hall"));
        Assert.True(run.Wait(10000), "Annotator did not return");
        Assert.Equal(new[] { "PN|Carter Hall|12|carter hall", "PN|Baker Hall|0|baker hall" }, run.Result);
    }

    [Fact]
    public void OtherProperNounPatternsJoinTheProperNounGroup()
    {
        ESpotter acronyms = SpotterWith("INSERT INTO Pattern (PatternVa, TypeVa, CapPN) VALUES ('[A-Z]{2,}', 'PN', 0);");
        Assert.Equal(new[] { "PN|Harold Finch|0|", "PN|IBM|16|" }, Annotate(acronyms, "Harold Finch of IBM"));
    }

    [Fact]
    public void PatternTextJustOverTheSplitLengthMakesNoEmptyPattern()
    {
        // 1410 Project terms of 11 characters and their '|' make 16919 characters: two slots, one used
        ESpotter projects = SpotterWith("WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i+1 FROM n WHERE i<1410) " +
            "INSERT INTO Pattern (PatternVa, TypeVa, CapPN) SELECT printf('term%07d', i), 'Project', 1 FROM n;");
        // The many Project rows match nothing in this page, so only the proper noun is found.
        Assert.Equal(new[] { "PN|Harold Finch|0|" }, Annotate(projects, "Harold Finch"));
    }

    [Fact]
    public void ASecondPageDoesNotCarryTheFirstPagesEntities()
    {
        // These findings are thrown away; only the next call coming back empty matters.
        Annotate("Sam Porter, PhD, 12 March 2005");
        Assert.Empty(Annotate("nothing to find here"));
    }
}
