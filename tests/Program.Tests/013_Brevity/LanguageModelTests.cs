/*
 * Exercises the Brevity language model. One test builds a symbol with a lexeme sense, a label and
 * a category tag, saves the model to classic binary and loads it into a fresh model, then searches
 * by label word, by tag name and by spelling neighbours. Smaller checks cover tag leaf status,
 * which token types accept a TetheredTo relation, and whether an affix's syllable count survives
 * an inflector's binary round trip. Each test builds its own model in a new temporary directory,
 * so no state passes between them.
 */
using Brevity;
using Microsoft.Extensions.Logging.Abstractions;

namespace Program.Tests.Brevity;

public class LanguageModelTests
{
    [Fact]
    public void SavedModelLoadsBackAndIsFoundByTokenTagAndSpelling()
    {
        string dir = Directory.CreateTempSubdirectory().FullName;
        var model = new LanguageModel("test", dir, NullLogger.Instance);
        Language english = model.CultureBoss.ActiveLanguage;
        var lemmas = new LemmaBoss(english, model);
        Lexeme apple = lemmas.AddLexeme("apple", PartOfSpeech.Noun, QualifierEnum.None);
        // The second lexeme, "apply", gives the spelling-neighbour checks at the end a second
        // candidate.
        lemmas.AddLexeme("apply", PartOfSpeech.Verb, QualifierEnum.None);
        var symbol = new Symbol(1, model);
        model.SymbolBoss.AddSymbol(symbol);
        // Links the symbol to the apple lexeme; the SymbolsViaLemmas search follows this link from
        // the term "apple" to symbol 1.
        model.SenseBoss.AddSense([symbol], [apple], english);
        model.TagBoss.CreateTagCore(@"Legacy:Label\en-US");
        symbol.SetLabels("red apple", english);
        symbol.AddTag(model.TagBoss.CreateTagCore("Cat:Fruit"));
        model.TagBoss.ResetTagIndices();
        string path = Path.Combine(dir, "model.bin");
        model.SaveToBinary(path, new SerializationContext(StorageMethodEnum.ClassicBinary));

        var loaded = new LanguageModel("loaded", dir, NullLogger.Instance);
        // LoadTagDefinitions is set so the Cat:Fruit tag is loaded back and the "fruit" search
        // below can reach it.
        loaded.LoadFromBinary(path, new SerializationContext(StorageMethodEnum.ClassicBinary) { LoadTagDefinitions = true }, new Progress<double>());
        // After loading, the model is initialised, the symbol language is set and the search
        // labels are rebuilt in Label style, all before the SearchBoss is prepared; the searches
        // below read these labels.
        loaded.InitializeAfterLoad();
        Language search = loaded.CultureBoss.ActiveLanguage;
        loaded.CultureBoss.SetSymbolLanguage(search);
        loaded.SymbolBoss.SetAllSearchLabels(true, DictionaryStyleEnum.Label, null);
        var searchBoss = new SearchBoss(loaded, TokenTypeEnum.Symbol, search, false);
        searchBoss.SetSearchLanguage(search);
        searchBoss.Prepare();
        // LabelAnywhere lets the term match a word inside a label, as "apple" inside "red apple".
        searchBoss.LiteralSearchType = SearchTypeEnum.LabelAnywhere;

        searchBoss.LiteralSearchTerm = "apple";
        searchBoss.DoTokenSearch(SearchMethodEnum.SymbolsViaLemmas, true, SearchSequenceEnum.TermOnly);
        // Exactly one result comes back: symbol 1, whose search label is still "red apple" after
        // the round trip.
        SearchResult found = Assert.Single(searchBoss.ResultList);
        Assert.Equal(1, found.Symbol!.ID);
        Assert.Equal("red apple", found.Symbol.GetSearchLabels(search).Single());

        searchBoss.LiteralSearchTerm = "fruit";
        searchBoss.DoTokenSearch(SearchMethodEnum.SymbolsViaLemmas, true, SearchSequenceEnum.TermOnly);
        // The term "fruit" is lowercase, yet the single result's BestString is the tag's stored
        // "Fruit".
        Assert.Equal("Fruit", Assert.Single(searchBoss.ResultList).BestString);

        // At distance 1, "appla" is one substitution from both apple and apply, so both are
        // returned; "aple" is one insertion from apple but two edits from apply, so apple alone is
        // returned.
        Assert.Equal(["apple", "apply"], search.LemmaBoss.GetWordListFromNeighbors("appla", 1));
        Assert.Equal(["apple"], search.LemmaBoss.GetWordListFromNeighbors("aple", 1));
    }

    [Fact]
    public void TagWithOneChildIsNoLeaf()
    {
        var model = new LanguageModel("test", Directory.CreateTempSubdirectory().FullName, NullLogger.Instance);
        // Creating "Cat:Fruit" also gives the tag a default parent; that parent holds fruit as a
        // child and so is no leaf, while fruit itself has no children.
        TagCore fruit = model.TagBoss.CreateTagCore("Cat:Fruit");
        Assert.False(fruit.DefaultParent.IsLeaf);
        Assert.True(fruit.IsLeaf);
    }

    [Fact]
    public void SenseAcceptsTetheredLinksLikeTheOtherTokenTypes()
    {
        // Sense is checked alongside the other token types; each type's name serves as the failure
        // message.
        foreach (TokenTypeEnum type in new[] { TokenTypeEnum.Symbol, TokenTypeEnum.Sense, TokenTypeEnum.Parteme, TokenTypeEnum.Lexeme, TokenTypeEnum.Audio, TokenTypeEnum.Video })
            Assert.True(RelationTag.IsRelationCompatibleWithToken(TagRelationEnum.TetheredTo, type), type.ToString());
    }

    [Fact]
    public void AffixKeepsItsSyllableCountThroughBinary()
    {
        var model = new LanguageModel("test", Directory.CreateTempSubdirectory().FullName, NullLogger.Instance);
        var inflector = new Inflector(model.CultureBoss.ActiveLanguage);
        // The affix written as "2-er" should come back with source "er" and target syllable count
        // 2, and the assertion checks both after the round trip.
        inflector.CreateInflection("JJ", "JJR").AddAffix(new Affix("2-er", "", QualifierEnum.Unknown));
        var context = new SerializationContext(StorageMethodEnum.ClassicBinary) { IncludeInflectors = true };
        using var stream = new MemoryStream();
        // Save and load use the same version number 17 and the same context with IncludeInflectors
        // set, and the stream is rewound to 0 between them.
        inflector.SaveToBinary(new BinaryWriter(stream), 17, context);
        stream.Position = 0;
        var loaded = new Inflector(model.CultureBoss.ActiveLanguage);
        loaded.LoadFromBinary(new BinaryReader(stream), 17, context);
        Affix affix = Assert.Single(loaded.InflectionList[0].AffixList);
        Assert.Equal(("er", 2), (affix.SourceString, affix.TargetSyllableCount));
    }
}
