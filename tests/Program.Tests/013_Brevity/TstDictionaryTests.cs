/*
 * Exercises the dictionary's near-neighbor search, removal, prefix match and enumeration on small
 * word sets whose values are the upper-cased words.
 */
using System.Collections;

namespace Program.Tests.Brevity;

public class TstDictionaryTests
{
    private static TstDictionary Words(params string[] words)
    {
        var dictionary = new TstDictionary(true);
        foreach (string word in words)
            dictionary.FindOrAdd(word, word.ToUpperInvariant(), false);
        return dictionary;
    }

    private static string[] Keys(IEnumerable<DictionaryEntry> entries) => entries.Select(entry => (string)entry.Key).ToArray();

    [Fact]
    public void NearNeighborsCountsInsertedDeletedAndReplacedLetters()
    {
        TstDictionary dictionary = Words("cat", "cart", "cut", "at", "dog", "scatter");

        // At distance 1 from cat: at drops the c, cart inserts an r and cut replaces the a. Dog
        // needs three edits and scatter four. Results come in alphabetical order.
        Assert.Equal(["at", "cart", "cat", "cut"], Keys(dictionary.NearNeighbors("cat", 1)));
        Assert.Equal(["cat"], Keys(dictionary.NearNeighbors("cat", 0)));
        Assert.Empty(dictionary.NearNeighbors("xyz", 2));
    }

    [Fact]
    public void RemovedKeyStaysOnlyAsPrefixOfLongerKeys()
    {
        TstDictionary dictionary = Words("app", "apple", "apply", "bee");
        // Adding an existing key with false here leaves its value APPLE, as the assertion below
        // shows.
        dictionary.FindOrAdd("apple", "kept", false);

        dictionary.Remove("app");

        TstDictionaryEntry app = dictionary.Find("app")!;
        Assert.False(app.IsKey);
        Assert.Null(app.Value);
        Assert.Equal("APPLE", dictionary.Find("apple")!.Value);
        Assert.Equal(["apple", "apply"], Keys(dictionary.PrefixMatch("app")));
        var enumerator = dictionary.GetEnumerator();
        var all = new List<string>();
        while (enumerator.MoveNext())
            all.Add((string)enumerator.Current.Key);
        Assert.Equal(["apple", "apply", "bee"], all);
    }
}
